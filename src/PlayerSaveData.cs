using System;
using UnityEngine;

/// <summary>
/// The camera view as a save file holds it: the rig's pose and the camera's local pose.
/// </summary>
[Serializable]
public struct PlayerSaveData
{
    public Vector3 RigPosition;
    public Quaternion RigRotation;
    public Vector3 CamPosition;
    public Vector3 CamRotation;
}
