using UnityEngine;

/// <summary>
/// The scene's shared settings and its player and build system, for code outside the scene's objects.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public float globalSpeedMultiplier = 1f;
    public PlayerMovement PlayerMovement;
    public BuildSystemBase BuildSystemBase;

    private void Awake()
    {
        Instance = this;
    }
}
