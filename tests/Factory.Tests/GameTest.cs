using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scene as the example does, with the save folder in a new temporary folder.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Directory.CreateTempSubdirectory("factory-tests-").FullName;

    protected GameTest()
    {
        Application.persistentDataPath = dataPath;
        Input.mousePosition = Vector3.zero;
        Input.heldKeys.Clear();
        SceneManager.RegisterScene(0, FactoryScene.Build);
        Engine.StartGame(typeof(GameManager).Assembly);
        Engine.RunFrames(1);
    }

    protected static FactoryScene Scene => FactoryScene.Current;

    public void Dispose()
    {
        Directory.Delete(dataPath, true);
    }

    protected static string Run(params string[] lines)
    {
        return string.Concat(lines.Select(Host.Run));
    }

    /// <summary>
    /// The "mouse" line that puts the pointer where the camera sees the middle of the grid's cell.
    /// </summary>
    protected static string MouseAt(int x, int z)
    {
        Camera camera = Scene.camera;
        Vector3 local = Quaternion.Inverse(camera.transform.rotation) * (new Vector3(x + 0.5f, 0f, z + 0.5f) - camera.transform.position);
        float halfHeight = MathF.Tan(camera.fieldOfView / 2f * Mathf.Deg2Rad);
        float screenX = (local.x / local.z / halfHeight / Camera.pixelWidth * Camera.pixelHeight + 1f) / 2f * Camera.pixelWidth;
        float screenY = (local.y / local.z / halfHeight + 1f) / 2f * Camera.pixelHeight;
        return FormattableString.Invariant($"mouse {screenX} {screenY}");
    }

    /// <summary>
    /// A left-button press on one cell and its release on another, as a player drags.
    /// </summary>
    protected static void Drag(int fromX, int fromZ, int toX, int toZ)
    {
        Run(MouseAt(fromX, fromZ), "MouseActionButton 1", MouseAt(toX, toZ), "MouseActionButton 0");
    }

    protected static MachineBase MachineAt(int x, int z)
    {
        return Scene.factory.gridOccupancy[new Vector3Int(x, 0, z)].machine;
    }

    protected static MachineBase[] Machines()
    {
        return UnityEngine.Object.FindObjectsByType<MachineBase>(FindObjectsSortMode.None);
    }

    /// <summary>
    /// A conveyor cross from the example's template, placed on the grid as a build places it.
    /// </summary>
    protected static ConveyCross Cross(int x, int z, float yaw = 0f)
    {
        Quaternion rotation = Quaternion.Euler(0f, yaw, 0f);
        ConveyCross cross = UnityEngine.Object.Instantiate(Scene.crossTemplate, new Vector3(x, 0f, z), rotation).GetComponent<ConveyCross>();
        Scene.factory.PlaceMachine(cross, Scene.factory.MachineCells(new Vector3Int(x, 0, z), rotation, Vector3Int.zero));
        return cross;
    }
}
