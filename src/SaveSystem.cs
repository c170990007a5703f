using System;
using UnityEngine;

public class SaveSystem
{
    #region Construction and destruction
    // This method is going to be called upon loading the game in every single platform.
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        // Resets static state on each play start, since statics can outlive a run in the editor.
        _saveData = new();
        currentSaveFile = null;
    }
    #endregion

    /// <summary>
    /// Returns the fill route file path for the given file name
    /// </summary>
    /// <param name="_fileName">Name of the saved file</param>
    /// <returns>A string containing the full route file path</returns>
    public static string SaveFileName(string _fileName)
    {
        // Appends the .fact extension only when it is missing, so passing a name with or without
        // it gives the same path.
        if(!_fileName.EndsWith(".fact")) _fileName += ".fact";
        return Application.persistentDataPath + "/" + _fileName;
    }

    /// <summary>
    /// Saves the current state of the game with or without a name. This method had extra considerations.
    /// If no name is provided, but a save has been loaded before, it will save over the last save.
    /// If no name is provided, and not previous save was loaded, it will create a new save named after the current date and time.
    /// If no name is provided and a new game has started (no save has been laoded) then it will save the game in a timestamped file.
    /// If a name is provided, and a save has been loaded before, it will be saved under this new name.
    /// </summary>
    /// <param name="_fileName"></param>
    /// <param name="_force"></param>
    public static bool Save(string _fileName = null, bool _force = false)
    {
        // A name shorter than 2 characters counts as no name.
        if (_fileName == null || _fileName.Length < 2)
        {
            if (currentSaveFile == null)
            {
                // The name is built from the local date and time, with invalid filename characters
                // replaced by '-'. Its format depends on the system culture.
                currentSaveFile = DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToShortTimeString();
                foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars())
                {
                    currentSaveFile = currentSaveFile.Replace(invalidChar, '-');
                }
            }

            _fileName = currentSaveFile;
        }
        else
        {
            if (_fileName.EndsWith(".fact"))
            {
                _fileName = _fileName[..(_fileName.Length - 5)];
            }

            // Saving again under the current name always overwrites. A different name overwrites
            // an existing file only with _force, and that name then becomes the current save.
            if (_fileName != currentSaveFile)
            {
                if (System.IO.File.Exists(SaveFileName(_fileName)) && !_force)
                {
                    return false;
                }

                currentSaveFile = _fileName;
            }
        }

        HandleSaveData();
        // The in-memory save data is refreshed from the live objects just before writing, so the
        // file always reflects the current scene.
        System.IO.File.WriteAllText(SaveFileName(currentSaveFile), JsonUtility.ToJson(_saveData, prettyPrint: true));
        return true;
    }
    

    /// <summary>
    /// Loads the selected file if it exists and modifies the game according to the saved data.
    /// </summary>
    /// <param name="_fileName"></param>
    public static bool Load(string _fileName)
    {
        // To play nice with people who click the files the load menu can produce...
        if (_fileName.EndsWith(".fact"))
        {
            _fileName = _fileName[..(_fileName.Length - 5)];
        }

        string file = SaveFileName(_fileName);
        if (!System.IO.File.Exists(file))
        {
            return false;
        }

        // The name is recorded before the file is read. A read or parse failure then still leaves
        // it as the target for later unnamed saves.
        currentSaveFile = _fileName;
        _saveData = JsonUtility.FromJson<SaveData>(System.IO.File.ReadAllText(file));

        HandleLoadData();
        return true;
    }

    [Serializable]
    public struct SaveData {
        public PlayerSaveData PlayerSaveData;
        public SceneSaveData SceneSaveData;
    }

    private static void HandleSaveData()
    {
        // Player data is written first and read first. Both need GameManager.Instance and its
        // components to exist.
        GameManager.Instance.PlayerMovement.Save(ref _saveData.PlayerSaveData);
        GameManager.Instance.BuildSystemBase.Save(ref _saveData.SceneSaveData);
    }

    private static void HandleLoadData()
    {
        GameManager.Instance.PlayerMovement.Load(_saveData.PlayerSaveData);
        GameManager.Instance.BuildSystemBase.Load(_saveData.SceneSaveData);
    }

    #region Fields

    /// <summary>
    /// Generated save data that will be written to/loaded from a file.
    /// </summary>
    private static SaveData _saveData;

    /// <summary>
    /// The currently saved file            
    /// </summary>
    static string currentSaveFile;
    #endregion
}
