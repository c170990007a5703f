using UnityEngine;

/// <summary>
/// Something a machine carries: the path it follows in that machine, how far along it (0 to 1), and
/// the grid position of the input it came in by.
/// </summary>
public class Item : MonoBehaviour
{
    public int pathToFollowIndex;
    public float itemPathPosition;
    public Vector3 entryPoint;
}
