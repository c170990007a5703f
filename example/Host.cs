// The host's part at run time: plays each typed line as the player's input, runs frames, and tells
// what a player would see.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Runs one command line and gives what it prints; throws on a line it does not take.
    /// </summary>
    public static string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        FactoryScene scene = FactoryScene.Current;
        switch (words.FirstOrDefault())
        {
            case "mouse":
                Vector3 from = Input.mousePosition;
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0f);
                Send("MouseMove", new Vector2(Input.mousePosition.x - from.x, Input.mousePosition.y - from.y));
                break;
            case "key":
                KeyCode key = Enum.Parse<KeyCode>(words[1]);
                if (words[2] == "1") Input.heldKeys.Add(key);
                else Input.heldKeys.Remove(key);
                break;
            case "type":
                scene.fileName.text = line.Length > 5 ? line.Substring(5) : "";
                break;
            case "click" when words[1] == "Save":
                scene.uiManager.OnSaveBtnClicked();
                break;
            case "click" when words[1] == "Load":
                scene.uiManager.OnLoadBtnClicked();
                break;
            case "item":
                PutItem(new Vector3Int((int)Number(words[1]), 0, (int)Number(words[2])));
                break;
            case "frames":
                Engine.RunFrames(int.Parse(words[1]));
                break;
            case "show":
                return Show();
            case null:
                break;
            default:
                float[] values = words.Skip(1).Select(Number).ToArray();
                Send(words[0], values.Length == 0 ? 1f : values.Length == 1 ? values[0] : new Vector2(values[0], values[1]));
                break;
        }
        return "";
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    private static void Send(string action, object value)
    {
        if (!FactoryScene.Current.playerInput.SendAction(action, value))
        {
            throw new ArgumentException($"no such command or action: {action}");
        }
    }

    /// <summary>
    /// One new item goes into the machine on the cell through an input that takes one, as an
    /// upstream machine's output would hand it over.
    /// </summary>
    private static void PutItem(Vector3Int cell)
    {
        if (!FactoryScene.Current.factory.gridOccupancy.TryGetValue(cell, out CellProperties properties))
        {
            throw new ArgumentException($"no machine on {cell}");
        }
        MachineBase machine = properties.machine;
        InputPoint input = machine.inputPoints.FirstOrDefault(i => machine.CanTakeItem(i.connectionReferenceIndex))
            ?? throw new ArgumentException($"the machine on {cell} takes no item now");
        Item item = new GameObject("Item", typeof(Item)).GetComponent<Item>();
        item.entryPoint = input.gridPosition;
        machine.AddItem(item);
    }

    private static string Show()
    {
        FactoryScene scene = FactoryScene.Current;
        UIManager ui = scene.uiManager;
        StringBuilder text = new StringBuilder();
        text.AppendLine($"rig {scene.rig.transform.position} yaw {scene.rig.transform.rotation.eulerAngles.y:F1}; " +
                        $"camera {scene.camera.transform.localPosition} tilt {scene.camera.transform.localEulerAngles.x:F1}");
        text.AppendLine($"info: {scene.infoPosition.text}");
        text.AppendLine($"panels: game info {(ui.isShowingGameInfo ? "open" : "closed")}, key mappings " +
                        $"{(ui.isShowingKeyMappings ? "open" : "closed")}, load/save {(ui.isShowingLoadSave ? "open" : "closed")}");
        if (ui.isShowingLoadSave)
        {
            foreach (Transform save in scene.saveList)
            {
                if (save.gameObject.activeSelf)
                {
                    text.AppendLine($"  save {save.GetChild(0).GetComponent<TextMeshProUGUI>().text} ({save.GetChild(1).GetComponent<TextMeshProUGUI>().text})");
                }
            }
        }
        foreach (MachineBase machine in Object.FindObjectsByType<MachineBase>(FindObjectsSortMode.None))
        {
            text.Append($"machine {machine.name} at {Utils.WorldToGridCell(machine.transform.position, scene.buildSystem.worldCellSize)} turned {machine.transform.rotation.eulerAngles.y:F0}");
            text.AppendLine(string.Concat(machine.ItemsIn.Select(item => $"; item on path {item.pathToFollowIndex} at {item.itemPathPosition:F2}")));
        }
        foreach (SelectionCell cell in Object.FindObjectsByType<SelectionCell>(FindObjectsSortMode.None))
        {
            text.Append($"selected {Utils.WorldToGridCell(cell.transform.position, scene.buildSystem.worldCellSize)}");
            foreach (GameObject side in new[] { cell.top, cell.right, cell.bottom, cell.left })
            {
                DirectionalArrow arrow = side.GetComponentInChildren<DirectionalArrow>();
                if (arrow != null)
                {
                    text.Append($"; {side.name} arrow {arrow.direction}");
                }
            }
            text.AppendLine();
        }
        int numbers = Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None).Length;
        if (numbers > 0)
        {
            text.AppendLine($"grid numbers: {numbers}");
        }
        return text.ToString();
    }
}
