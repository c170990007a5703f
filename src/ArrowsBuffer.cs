using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of the directional arrows that selected cells show.
/// </summary>
public class ArrowsBuffer : MonoBehaviour
{
    public static ArrowsBuffer Instance;
    [SerializeField] private DirectionalArrow arrowTemplate;
    private List<DirectionalArrow> arrows = new List<DirectionalArrow>();

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// A free arrow, or a new one from the template when none is free.
    /// </summary>
    public DirectionalArrow getArrow()
    {
        DirectionalArrow arrow = arrows.Find(a => !a.gameObject.activeSelf);
        if (arrow == null)
        {
            arrow = Instantiate(arrowTemplate, transform);
            arrows.Add(arrow);
        }
        return arrow;
    }

    /// <summary>
    /// Every arrow handed out comes back hidden under the pool.
    /// </summary>
    public void ReturnArrows()
    {
        foreach (DirectionalArrow arrow in arrows)
        {
            arrow.gameObject.SetActive(false);
            arrow.transform.SetParent(transform, false);
        }
    }
}
