/*
 * Saves and loads both through the save panel's input lines and directly through SaveSystem, with
 * every save written into the test's temporary dataPath as its name plus ".fact". The tests check
 * that a load restores the view and the machines with their links, that the panel lists saves
 * newest first, and how save names, overwrites and failed loads behave.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class SaveLoadTests : GameTest
{
    private string SaveFile(string name)
    {
        return Path.Combine(dataPath, name + ".fact");
    }

    [Fact]
    public void ALoadedSaveBringsBackTheViewAndTheMachines()
    {
        // One rotation before the first cross and three more before the second make a full turn,
        // so the load must bring back 90 for the first and 0 for the rest.
        Run("SelectSlot1", "RotateObj");
        Drag(0, 0, 0, 0);
        Run("RotateObj", "RotateObj", "RotateObj");
        Drag(0, 1, 0, 1);
        Drag(1, 1, 1, 1);
        // The view is recorded only after the pan and zoom have settled over 300 frames.
        Run("MoveKeyboard 1 0", "frames 5", "MoveKeyboard 0 0", "Zoom 1", "frames 1", "Zoom 0", "frames 300");
        Vector3 rig = Scene.rig.transform.position, camera = Scene.camera.transform.localPosition;
        Run("SaveLoadUI", "type first", "click Save");
        Assert.True(File.Exists(SaveFile("first")));

        // Destroying (0, 1), then panning and zooming again, changes the scene so the load has
        // something to undo.
        Run("Exit", "DestructionModeToggle");
        Drag(0, 1, 0, 1);
        Run("Exit");
        Run("MoveKeyboard 0 1", "frames 5", "MoveKeyboard 0 0", "Zoom 1", "frames 1", "Zoom 0");
        Run("SaveLoadUI", "type first", "click Load", "frames 300");

        Assert.True(Vector3.Distance(rig, Scene.rig.transform.position) < 0.001f);
        Assert.True(Vector3.Distance(camera, Scene.camera.transform.localPosition) < 0.001f);
        // Machines are compared as sorted (x, z, yaw) tuples because the find order isn't fixed;
        // the restored pair must connect again too.
        Assert.Equal(new[] { (0, 0, 90), (0, 1, 0), (1, 1, 0) },
            Machines().Select(m => ((int)m.transform.position.x, (int)m.transform.position.z, Mathf.RoundToInt(m.transform.rotation.eulerAngles.y))).OrderBy(m => m));
        Assert.Same(MachineAt(1, 1).inputPoints[0], MachineAt(0, 1).outputPoints[0].inputPoint);
    }

    [Fact]
    public void ThePanelListsSavesNewestFirstWithoutTheirExtension()
    {
        SaveSystem.Save("older");
        SaveSystem.Save("newer");
        // Backdating "older" by an hour makes the listing depend on write time instead of save
        // order; only active entries are read, each through its first child's text.
        File.SetLastWriteTime(SaveFile("older"), DateTime.Now.AddHours(-1));
        Run("SaveLoadUI");
        string[] listed = Scene.saveList.Cast<Transform>().Where(t => t.gameObject.activeSelf)
            .Select(t => t.GetChild(0).GetComponent<TextMeshProUGUI>().text).ToArray();
        Assert.Equal(new[] { "newer", "older" }, listed);
    }

    [Fact]
    public void SaveNamesFollowTheCurrentFileAndRefuseOthersWithoutForce()
    {
        // After "xx", saving as "a" writes to xx.fact again, so only that file exists and it holds
        // UniqueID 1; "xx.fact" names the same file, "yy" is new, and going back to "xx" is
        // refused until forced, leaving two files.
        Assert.True(SaveSystem.Save("xx"));
        Run("SelectSlot1");
        Drag(0, 0, 0, 0);
        Assert.True(SaveSystem.Save("a"));
        Assert.Equal(new[] { "xx.fact" }, Directory.GetFiles(dataPath).Select(Path.GetFileName));
        Assert.Contains("\"UniqueID\": 1", File.ReadAllText(SaveFile("xx")));
        Assert.True(SaveSystem.Save("xx.fact"));
        Assert.True(SaveSystem.Save("yy"));
        Assert.False(SaveSystem.Save("xx"));
        Assert.True(SaveSystem.Save("xx", true));
        Assert.Equal(2, Directory.GetFiles(dataPath).Length);

        // After Init, an empty name saves to a third file.
        SaveSystem.Init();
        Assert.True(SaveSystem.Save(""));
        Assert.Equal(3, Directory.GetFiles(dataPath).Length);

        // A missing save fails and the one machine stays; an empty-name load keeps the panel open,
        // and so does saving as "yy" after "xx" is loaded.
        Assert.False(SaveSystem.Load("missing"));
        Assert.Single(Machines());
        Run("SaveLoadUI", "type ", "click Load");
        Assert.True(Scene.uiManager.isShowingLoadSave);
        Assert.True(SaveSystem.Load("xx.fact"));
        Run("SaveLoadUI", "type yy", "click Save");
        Assert.True(Scene.uiManager.isShowingLoadSave);
    }
}
