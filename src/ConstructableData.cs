/*
 * Defines a ScriptableObject asset holding a list of buildable machine entries, each with name,
 * hot key, grid size, prefab, unique ID and prefab name. CompareMachinesData reports how two
 * entries differ as text.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "ConstructableDataSO", menuName = "Factory/Constructable Data")]
public class ConstructableDataSO : ScriptableObject
{
    [SerializeField]
    public List<ConstructableMachineData> constructableData;
}
[System.Serializable]
public class ConstructableMachineData
{
    public string MachineName;
    public int hotKey;
    public Vector3Int Size = Vector3Int.zero;
    public GameObject ItemPrefab;
    public int UniqueID;
    public string PrefabName;

    /// <summary>
    /// Returns an empty string when all five checked fields match; ItemPrefab is not compared.
    /// Example: Size (1,1,1) vs (2,1,2) gives "A vs A ===&gt; Size changed: (1, 1, 1) vs (2, 1,
    /// 2);".
    /// </summary>
    public static string CompareMachinesData(ConstructableMachineData a, ConstructableMachineData b)
    {
        string error = "";

        if (a.MachineName != b.MachineName)
        {
            error += "MachineNames changed: " + a.MachineName + " vs " + b.MachineName + ";";
        }

        if (a.hotKey != b.hotKey)
        {
            // A hotKey difference is labelled "ID changed".
            error += $"ID changed: {a.hotKey} vs {b.hotKey};";
        }

        if (a.Size != b.Size)
        {
            error += $"Size changed: {a.Size} vs {b.Size};";
        }

        if (a.UniqueID != b.UniqueID)
        {
            error += $"UniquePrefabID changed: {a.UniqueID} vs {b.UniqueID};";
        }

        if (a.PrefabName != b.PrefabName)
        {
            error += "PrefabName changed: " + a.PrefabName + " vs " + b.PrefabName + ";";
        }

        if (error != "")
        {
            error = a.MachineName + " vs " + b.MachineName + " ===> " + error;
        }

        return error;
    }
    /// <summary>
    /// Joins the elements' text forms with ", ".
    /// </summary>
    private static string Expand<T>(T[] arraytoexpand)
    {
        return string.Join(", ", arraytoexpand);
    }
}
