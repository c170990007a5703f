using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The placed machines of a scene, as a save file holds them.
/// </summary>
[Serializable]
public struct SceneSaveData
{
    public List<MachineSaveData> machines;

    [Serializable]
    public struct MachineSaveData
    {
        public int UniqueID;
        public Vector3Int cell;
        public Quaternion rotation;
    }
}
