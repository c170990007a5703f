using TMPro;
using UnityEngine;

/// <summary>
/// One save in the load/save panel's list: its name and when it was last saved.
/// </summary>
public class ItemFileName : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI fileNameText;
    [SerializeField] private TextMeshProUGUI lastSaveText;

    public void SetValues(string fileName, string lastSave)
    {
        fileNameText.text = fileName;
        lastSaveText.text = lastSave;
    }
}
