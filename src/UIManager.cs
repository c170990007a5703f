/*
 * Drives a HUD of three panels (game info, key mappings, load/save), keeping each panel's active
 * state matched to a public bool flag. Opening the load/save panel scans the persistent data
 * folder for .fact files, newest first, and fills a scroll list by reusing or cloning rows. The
 * filename input field then feeds SaveSystem's load or save. Each path that opens or closes that
 * panel reports the new visibility through toggleShowHideLoadSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class UIManager : MonoBehaviour {
    [SerializeField] private GameObject gameInfo;
    [SerializeField] private TextMeshProUGUI infoPositionText;

    [SerializeField] private GameObject keyMappings;

    [SerializeField] private GameObject scrollViewContentObject;
    [SerializeField] private ItemFileName scrollViewItem;
    [SerializeField] private TMP_InputField fileNameOutput;
    [SerializeField] private GameObject loadSave;
    public bool isShowingGameInfo = true;
    public bool isShowingKeyMappings = false;
    public bool isShowingLoadSave = false;

    /// <summary>
    /// Receives the load/save panel's new visibility from OnShowLoadSave, OnHideLoadSave, a started
    /// load and a successful save.
    /// </summary>
    public Action<bool> toggleShowHideLoadSave;

    /// <summary>
    /// Pushes the flags' initial values onto the panels, so flags set in the inspector decide what
    /// is visible at startup.
    /// </summary>
    public void Start() {
        keyMappings.SetActive(isShowingKeyMappings);
        loadSave.SetActive(isShowingLoadSave);
        gameInfo.SetActive(isShowingGameInfo);
    }

    public void OnShowHideGameInfo() {
        isShowingGameInfo = !isShowingGameInfo;
        gameInfo.SetActive(isShowingGameInfo);
    }

    public void OnShowLoadSave() {
        loadSave.SetActive(true);
        List<SaveFile> saveFiles = ReturnFileList();
        int childCount = scrollViewContentObject.transform.childCount;
        int fileCount = saveFiles.Count;
        scrollViewItem.gameObject.SetActive(true);
        // Rows left over from a longer earlier listing are hidden rather than destroyed: with 5
        // existing children and 3 files, children 3 and 4 are hidden.
        for (int i = fileCount; i < childCount; i++) {
            scrollViewContentObject.transform.GetChild(i).gameObject.SetActive(false);
        }

        // Existing children are reused in order, and only the shortfall is cloned from
        // scrollViewItem under the content object: with 2 children and 4 files, rows 2 and 3 are
        // new instances.
        for (int i = 0; i < fileCount; i++) {
            ItemFileName item;
            if (childCount > i) {
                item = scrollViewContentObject.transform.GetChild(i).GetComponent<ItemFileName>();
            } else {
                item = Instantiate(scrollViewItem, scrollViewContentObject.transform);
            }

            item.SetValues(saveFiles[i].fileName, saveFiles[i].lastSave);
            item.gameObject.SetActive(true);
        }

        isShowingLoadSave = true;
        loadSave.SetActive(isShowingLoadSave);
        toggleShowHideLoadSave.Invoke(isShowingLoadSave);
    }

    public void OnHideLoadSave() {
        isShowingLoadSave = false;
        loadSave.SetActive(isShowingLoadSave);
        toggleShowHideLoadSave.Invoke(isShowingLoadSave);
    }

    public void OnLoadBtnClicked() {
        // An empty field does nothing. Otherwise the panel closes and listeners are told before
        // SaveSystem.Load runs.
        if (fileNameOutput.text != "") {
            string fileName = fileNameOutput.text;
            isShowingLoadSave = false;
            loadSave.SetActive(isShowingLoadSave);
            toggleShowHideLoadSave.Invoke(isShowingLoadSave);
            SaveSystem.Load(fileName);
        }
    }

    public void OnSaveBtnClicked() {
        string fileName = fileNameOutput.text;
        // Another save's name is refused without force, and then the panel stays open.
        if (!SaveSystem.Save(fileName, false)) {
            return;
        }
        isShowingLoadSave = false;
        loadSave.SetActive(isShowingLoadSave);
        toggleShowHideLoadSave.Invoke(isShowingLoadSave);
    }

    public void OnUpdateInfoPosition(string text) {
        infoPositionText.text = text;
    }

    public void OnShowKeyMappings() {
        keyMappings.SetActive(true);
        isShowingKeyMappings = true;
    }

    public void OnHideKeyMappings() {
        keyMappings.SetActive(false);
        isShowingKeyMappings = false;
    }

    public void OnToggleKeyMappings() {
        isShowingKeyMappings = !isShowingKeyMappings;
        keyMappings.SetActive(isShowingKeyMappings);
    }

    /// <summary>
    /// The comparer compares b to a, so files are listed newest write time first.
    /// </summary>
    private List<SaveFile> ReturnFileList() {
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles("*.fact");

        Array.Sort(info, (a, b) => {
            return b.LastWriteTime.CompareTo(a.LastWriteTime);
        });

        List<SaveFile> saveFiles = new List<SaveFile>();
        foreach (FileInfo f in info) {
            // Drops the five-character .fact extension, so save.fact is listed as save. The
            // timestamp uses the current culture's short date and time formats.
            string fileName = f.Name.Substring(0, f.Name.Length - 5);
            saveFiles.Add(new SaveFile(fileName,
                f.LastWriteTime.ToShortDateString() + " " + f.LastWriteTime.ToShortTimeString()));
        }

        return saveFiles;
    }

    public class SaveFile {
        public string fileName { get; }
        public string lastSave { get; }

        public SaveFile(string _fileName, string _lastSave) {
            this.fileName = _fileName;
            this.lastSave = _lastSave;
        }
    }
}
