/*
 * Turns player input into camera, building and UI actions. Each handler forwards to the camera
 * rig, the build system or the UI manager, and most of them do nothing while isShowingUI is set.
 * ESC, help and the save/load menu raise and lower that flag; the menu reports back through
 * OnToggleSaveLoadUIShow. Mouse movement raycasts onto the floor layer to track the hovered grid
 * cell, which the action button later passes on as the selection start. Save and Load copy the
 * camera rig's pose to and from PlayerSaveData.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PlayerInput))]
public class PlayerMovement : MonoBehaviour
{
    [Header("Input Controls")]
    [SerializeField] private Camera playerCamera;
    [SerializeField] private CameraController cameraRig;

    [Header("Other Components")]
    [SerializeField] private BuildSystemBase buildSystem;
    [SerializeField] private UIManager uiManager;

    /// <summary>
    /// Factor applied to keyboard movement while sprint is held.
    /// </summary>
    [Header("Movement")]    
    [SerializeField] private float sprintMultiplier = 3f;
    
    [Header("Monitoring/Debugging")]
    [SerializeField] private bool isSprinting;
    /// <summary>
    /// Toggled by OnHoldLooking; while set, mouse drags no longer move the camera.
    /// </summary>
    [SerializeField] private bool isMoveLookingFrozen;

    private Grid grid;
    public LayerMask buildingGridLayerMask;
    private Rigidbody rb;
    private bool mouseOnGridLayer;

    /// <summary>
    /// World position of the hovered cell from Grid.CellToWorld. It keeps its last value after the
    /// mouse leaves the floor.
    /// </summary>
    public Vector3 mouseWorldGridPosition;
    /// <summary>
    /// Last hovered cell; change events fire only when a new hit differs from it.
    /// </summary>
    private Vector3Int mouseGridPosition;

    public bool isHoldingMouseMoveBtn = false;
    public bool isHoldingMouseLookBtn = false;
    public bool isHoldingMouseActionBtn = false;

    /// <summary>
    /// Most handlers return early while this is set. OnExit, OnHelp and OnToggleSaveLoadUIShow are
    /// what clear it.
    /// </summary>
    private bool isShowingUI;
    private bool isShowingKeyMappings;

    // DEBUG
    //=====================================
    GameObject numbersGrid;
    bool isShowingNumbersGrid = false;
    //=====================================

    public void Start()
    {
        // Missing references fall back to the main camera and to the first BuildSystemBase in the
        // scene. uiManager has no fallback and must be assigned.
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (buildSystem == null)
        {
            buildSystem = FindFirstObjectByType<BuildSystemBase>();
        }
        grid = buildSystem.grid;

        uiManager.toggleShowHideLoadSave += OnToggleSaveLoadUIShow;

        buildingGridLayerMask = buildSystem.floorLayerMask;

        Cursor.lockState = CursorLockMode.Confined;

        // Needs a Rigidbody on this object. Rotation is frozen so physics never turns it.
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
    }
    
    public void FixedUpdate()
    {
        // Each physics step moves this object to the camera, so the body follows the camera rig
        // rather than steering it.
        transform.position = playerCamera.transform.position;
    }

    public void SetMouseGridPosition()
    {
        Vector3 mouseScreenPosition = Input.mousePosition;
        // The ray starts at the near clip plane and is cast up to 1000 units against the floor
        // mask only.
        mouseScreenPosition.z = playerCamera.nearClipPlane;
        if (Physics.Raycast(playerCamera.ScreenPointToRay(mouseScreenPosition), out RaycastHit hit, 1000f, buildingGridLayerMask))
        {
            // This runs on every hit, so the build system receives OnMouseEnteredGrid on each
            // mouse move over the floor, not only on entry.
            SetMouseOnGridLayer(true);
            Vector3Int gridPosition = grid.WorldToCell(hit.point);
            mouseWorldGridPosition = grid.CellToWorld(gridPosition);
            if(gridPosition != mouseGridPosition)
            {
                buildSystem.OnChangeMouseGridPosition(mouseWorldGridPosition);            
                mouseGridPosition = gridPosition;
                // Shown coordinates are world position divided by cell size, rounded: with a cell
                // size of 2, world x 10 reads as 5.
                uiManager.OnUpdateInfoPosition($"{Mathf.RoundToInt(mouseWorldGridPosition.x / grid.cellSize.x)}, {Mathf.RoundToInt(mouseWorldGridPosition.z / grid.cellSize.z)}");
            }            
        }
        else {
            SetMouseOnGridLayer(false);
            // No cell is stored off the floor, so coming back onto the same cell updates again.
            mouseGridPosition = new Vector3Int(int.MinValue, 0, int.MinValue);
            uiManager.OnUpdateInfoPosition("-");
        }
    }

    public void SetMouseOnGridLayer(bool value)
    {
        mouseOnGridLayer = value;
        if(value)
        {
            buildSystem.OnMouseEnteredGrid();
        }
        else
        {
            buildSystem.OnMouseLeaveGrid();
        }
    }

    #region Input Actions
    public void OnActivateDebug(InputValue value)
    {
        if(value.isPressed)
        {
            buildSystem.ToggleDebug();
        }
    }
    public void OnMoveKeyboard(InputValue value)
    {
        if(isShowingUI)
            return;
        Vector2 moveValue = value.Get<Vector2>();
        // Sprinting scales the vector: (1, 0) becomes (3, 0) with the default multiplier.
        moveValue *= (isSprinting ? sprintMultiplier : 1);

        cameraRig.OnMove(moveValue);
    }

    public void OnRotateHorizontalKeyboard(InputValue value)
    {
        if(isShowingUI)
            return;
        cameraRig.OnRotate(value.Get<float>());
    }

    public void OnRotateVerticalKeyboard(InputValue value)
    {
        if(isShowingUI)
            return;
        cameraRig.OnTiltCamera(value.Get<float>());
    }

    public void OnShowGameInfo(InputValue value)
    {
        uiManager.OnShowHideGameInfo();
    }

    public void OnZoom(InputValue value)
    {
        if(isShowingUI)
            return;
        // Scroll input is negated before it reaches the rig.
        cameraRig.OnZoom(-value.Get<float>());
    }

    public void OnSprint(InputValue value)
    {
        // LEFT SHIFT: Sprint
        isSprinting = value.isPressed;
    }

    public void OnShowGrid(InputValue value)
    {
        if(isShowingUI)
            return;
        if (isShowingNumbersGrid)
        {
             numbersGrid.SetActive(false);
             isShowingNumbersGrid = false;
        }
        else {
            // The number grid is built once, from the build system's bounds at that moment, and
            // afterwards only shown or hidden.
            if (numbersGrid == null)
            {
                numbersGrid = Utils.DrawGridNumbers(
                    buildSystem.minGridBound.x, buildSystem.maxGridBound.x,
                    buildSystem.minGridBound.z, buildSystem.maxGridBound.z,
                    buildSystem.worldCellSize, 3);
            }
            numbersGrid.SetActive(true);
            isShowingNumbersGrid = true;
        }
    }

    public void OnHoldLooking(InputValue value)
    {
        // 0: Freeze Looking
        if(isShowingUI)
            return;
        // Flips the flag on every call, whatever the input value.
        if (isMoveLookingFrozen)
        {
            isMoveLookingFrozen = false;
        }
        else
        {
            isMoveLookingFrozen = true;
        }
    }

    public void OnResetPlayerPosition(InputValue value)
    {
        // R: Reset player position and orientation
        if(isShowingUI)
            return;
        cameraRig.OnResetOriginalPosition();
    }

    public void OnConstructModeToggle()
    {
        // 1: Construction on/off
        if(isShowingUI)
            return;
        buildSystem.OnConstructModeToggle();
    }

    public void OnExit()
    {
        // ESC
        if(isShowingUI)
        {
            // ESC first closes both the save/load and key-mapping panels. It reaches the build
            // system only when no UI is open.
            isShowingUI = false;
            isShowingKeyMappings = false;
            uiManager.OnHideLoadSave();
            uiManager.OnHideKeyMappings();
        }
        else{
            buildSystem.OnExit();
        }
    }

    public void OnMouseMoveButton(InputValue value)
    {
        // (Right Mouse Button) DO NOT OVERRIDE
        if(isShowingUI)
            return;
        isHoldingMouseMoveBtn = value.isPressed;
        cameraRig.OnMoveMouseButton(value.isPressed);
    }

    public void OnMouseActionButton(InputValue value)
    {
        // (Left Mouse Button) DO NOT OVERRIDE
        if(isShowingUI)
            return;
        isHoldingMouseActionBtn = value.isPressed;        
        // Selection starts or stops only while the build system is active. The start uses the cell
        // last stored by SetMouseGridPosition.
        if (buildSystem.active)
        {
            if(isHoldingMouseActionBtn)
            {
                buildSystem.OnStartHoldingSelection(mouseWorldGridPosition);                
            }
            else
            {
                buildSystem.OnStopHoldingSelection();
            }
        }
    }

    public void OnMouseLookButton(InputValue value)
    {
        if(isShowingUI)
            return;
        cameraRig.OnLookMouseButton(value.isPressed);
        isHoldingMouseLookBtn = value.isPressed;
    }

    public void OnMouseMove(InputValue value)
    {
        // Doesn't override
        if(isShowingUI)
            return;
        // The hovered cell is refreshed on every move. The camera moves only while a mouse button
        // is held and looking is not frozen.
        SetMouseGridPosition();
        if ((isHoldingMouseLookBtn || isHoldingMouseMoveBtn || isHoldingMouseActionBtn) && !isMoveLookingFrozen)
        {
            Vector2 moveValue = value.Get<Vector2>();
            cameraRig.OnMouseMove(moveValue);
        }
    }

    public void OnRotateObj()
    {
        // Rotate building
        if(isShowingUI)
            return;
        if(buildSystem.active)
        {              
            // Left shift, read directly from the legacy Input class, reverses the rotation
            // direction.
            if(Input.GetKey(KeyCode.LeftShift))
            {
                buildSystem.OnRotatePlacement(-1);
            }
            else
            {
                buildSystem.OnRotatePlacement(1);
            }            
        }
    }

    public void OnDestructionModeToggle()
    {
        if(isShowingUI)
            return;
        buildSystem.OnDestructionModeToggle();
    }

    public void OnModifierOverlap(InputValue value)
    {
        // LEFT SHIFT
        // Used to make several building overlap a direction
        if(isShowingUI)
            return;
        // The same shift press acts as both the conveyor overlap flag and the camera modifier.
        buildSystem.OnOverlapConveyors(value.isPressed);
        cameraRig.OnModifierShift(value.isPressed);
    }

    public void OnModifierVerticalRotate(InputValue value)
    {
        if(isShowingUI)
            return;
        cameraRig.OnModifierControl(value.isPressed);
    }
    #endregion Input Actions

    public void OnSaveLoadUI()
    {
        isShowingUI = true;
        uiManager.OnShowLoadSave();
    }

    public void OnToggleSaveLoadUIShow(bool _state)
    {
        if(_state)
        {
            uiManager.OnHideKeyMappings();
            isShowingKeyMappings = false;
            isShowingUI = true;
        }
        else{
            // Hiding save/load leaves the UI flag raised only if the key mappings are still shown.
            isShowingUI = isShowingKeyMappings;
        }
    }

    public void OnHelp()
    {
        // Help toggles the key-mappings panel.
        if(isShowingKeyMappings)
        {
            isShowingKeyMappings = false;
            isShowingUI = false;
            uiManager.OnHideKeyMappings();
        }
        else if(isShowingUI)
        {
            // Help does nothing while another panel is open.
            return;
        }
        else
        {
            uiManager.OnShowKeyMappings();
            isShowingKeyMappings = true;
            isShowingUI = true;
        }
    }

    public void OnQuitGame()
    {        
        // Loads the scene at build index 0.
        SceneManager.LoadScene(0);
    }

    public void OnSelectSlot0()
    {
        // Slot selection is not blocked by isShowingUI; each handler passes its own digit.
        buildSystem.OnSelectItem(0);       
    }

    public void OnSelectSlot1()
    {
        buildSystem.OnSelectItem(1);       
    }

    public void OnSelectSlot2()
    {
        buildSystem.OnSelectItem(2);       
    }

    public void OnSelectSlot3()
    {
        buildSystem.OnSelectItem(3);       
    }

    public void OnSelectSlot4()
    {
        buildSystem.OnSelectItem(4);       
    }

    public void OnSelectSlot5()
    {
        buildSystem.OnSelectItem(5);       
    }

    public void OnSelectSlot6()
    {
        buildSystem.OnSelectItem(6);       
    }

    public void OnSelectSlot7()
    {
        buildSystem.OnSelectItem(7);       
    }

    public void OnSelectSlot8()
    {
        buildSystem.OnSelectItem(8);       
    }

    public void OnSelectSlot9()
    {
        buildSystem.OnSelectItem(9);          
    }

    public void Save(ref PlayerSaveData data)
    {
        // Rig and camera pose go into the save data as four separate values, and Load hands the
        // same four back in the same order.
        cameraRig.GetPositionRotation(out Vector3 rigPosition, out Quaternion rigRotation, out Vector3 camPosition, out Vector3 camRotation);
        data.RigPosition = rigPosition;
        data.RigRotation = rigRotation;
        data.CamPosition = camPosition;
        data.CamRotation = camRotation;
    }


    public void Load(PlayerSaveData data)
    {
        cameraRig.SetPositionRotation(data.RigPosition, data.RigRotation, data.CamPosition, data.CamRotation);
    }
}
