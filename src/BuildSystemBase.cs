using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's building on the factory grid. Construct mode places the selected machine on the
/// route found from the held cell to the pointer's; destruction mode removes the machines in the
/// rectangle between them. Each selected cell shows a SelectionCell with its neighbours' arrows.
/// </summary>
public class BuildSystemBase : MonoBehaviour
{
    public Grid grid;
    public LayerMask floorLayerMask;
    public float worldCellSize = 1f;
    [SerializeField] private FactoryManager factoryManager;
    [SerializeField] private ConstructableDataSO constructableDataSO;
    [SerializeField] private SelectionCell selectionCellTemplate;

    public bool active;
    private bool isConstructMode;
    private bool isDestructionMode;
    private bool isHolding;
    private bool isOverlapping;
    private bool isDebugging;
    private ConstructableMachineData selectedMachine;
    private int placementRotation;
    private Vector3Int holdStartCell;
    private Vector3Int pointerCell;
    private PathFinder pathFinder;
    private GameObject selectionRoot;
    private List<Vector3Int> selection = new List<Vector3Int>();
    private Dictionary<MachineBase, ConstructableMachineData> placedMachines = new Dictionary<MachineBase, ConstructableMachineData>();

    public Vector3Int minGridBound
    {
        get { return factoryManager.minGridBound; }
    }

    public Vector3Int maxGridBound
    {
        get { return factoryManager.maxGridBound; }
    }

    private void Awake()
    {
        pathFinder = new PathFinder(factoryManager);
        selectionRoot = new GameObject("Selection");
    }

    public void OnConstructModeToggle()
    {
        SetMode(!isConstructMode, false);
    }

    public void OnDestructionModeToggle()
    {
        SetMode(false, !isDestructionMode);
    }

    private void SetMode(bool construct, bool destruction)
    {
        isConstructMode = construct;
        isDestructionMode = destruction;
        active = construct || destruction;
        isHolding = false;
        UpdateSelection();
    }

    public void OnSelectItem(int slot)
    {
        ConstructableMachineData data = constructableDataSO.constructableData.Find(d => d.hotKey == slot);
        if (data != null)
        {
            selectedMachine = data;
            SetMode(true, false);
        }
    }

    public void OnRotatePlacement(int direction)
    {
        placementRotation = (placementRotation + 90 * direction + 360) % 360;
    }

    public void OnChangeMouseGridPosition(Vector3 worldPosition)
    {
        pointerCell = Utils.WorldToGridCell(worldPosition, worldCellSize);
        UpdateSelection();
    }

    public void OnMouseEnteredGrid()
    {
        selectionRoot.SetActive(true);
    }

    public void OnMouseLeaveGrid()
    {
        selectionRoot.SetActive(false);
    }

    public void OnStartHoldingSelection(Vector3 worldPosition)
    {
        holdStartCell = Utils.WorldToGridCell(worldPosition, worldCellSize);
        isHolding = true;
        UpdateSelection();
    }

    /// <summary>
    /// Builds the selected machine on every free cell of the selection, or removes every machine on
    /// it in destruction mode.
    /// </summary>
    public void OnStopHoldingSelection()
    {
        if (!isHolding)
        {
            return;
        }
        isHolding = false;
        foreach (Vector3Int cell in selection)
        {
            if (isConstructMode && selectedMachine != null)
            {
                Build(selectedMachine, cell, Quaternion.Euler(0f, placementRotation, 0f));
            }
            else if (isDestructionMode && factoryManager.gridOccupancy.TryGetValue(cell, out CellProperties cellProperties))
            {
                Remove(cellProperties.machine);
            }
        }
        UpdateSelection();
    }

    public void OnOverlapConveyors(bool isPressed)
    {
        isOverlapping = isPressed;
        if (isHolding)
        {
            UpdateSelection();
        }
    }

    /// <summary>
    /// Drops a held selection, or with none leaves the mode.
    /// </summary>
    public void OnExit()
    {
        if (isHolding)
        {
            isHolding = false;
            UpdateSelection();
        }
        else
        {
            SetMode(false, false);
        }
    }

    public void ToggleDebug()
    {
        isDebugging = !isDebugging;
        foreach (MachineBase machine in placedMachines.Keys)
        {
            machine.debugMe = isDebugging;
        }
    }

    public void Save(ref SceneSaveData data)
    {
        data.machines = placedMachines.Select(placed => new SceneSaveData.MachineSaveData
        {
            UniqueID = placed.Value.UniqueID,
            cell = Utils.WorldToGridCell(placed.Key.transform.position, worldCellSize),
            rotation = placed.Key.transform.rotation
        }).ToList();
    }

    /// <summary>
    /// Removes every placed machine, then builds the saved ones again, so they connect again.
    /// </summary>
    public void Load(SceneSaveData data)
    {
        foreach (MachineBase machine in placedMachines.Keys.ToList())
        {
            Remove(machine);
        }
        foreach (SceneSaveData.MachineSaveData saved in data.machines)
        {
            Build(constructableDataSO.constructableData.Find(d => d.UniqueID == saved.UniqueID), saved.cell, saved.rotation);
        }
    }

    private void Build(ConstructableMachineData data, Vector3Int cell, Quaternion rotation)
    {
        List<Vector3Int> cells = factoryManager.MachineCells(cell, rotation, data.Size);
        if (!cells.TrueForAll(c => factoryManager.IsInsideGrid(c) && !factoryManager.gridOccupancy.ContainsKey(c)))
        {
            return;
        }
        MachineBase machine = Instantiate(data.ItemPrefab, Utils.GridCellToWorld(cell, worldCellSize), rotation).GetComponent<MachineBase>();
        machine.debugMe = isDebugging;
        factoryManager.PlaceMachine(machine, cells);
        placedMachines[machine] = data;
    }

    private void Remove(MachineBase machine)
    {
        placedMachines.Remove(machine);
        factoryManager.RemoveMachine(machine);
    }

    /// <summary>
    /// Shows a SelectionCell on each selected cell inside the grid, after taking the old ones and
    /// their arrows away.
    /// </summary>
    private void UpdateSelection()
    {
        selection = active ? SelectedCells().Where(factoryManager.IsInsideGrid).ToList() : new List<Vector3Int>();
        ArrowsBuffer.Instance.ReturnArrows();
        foreach (Transform selectionCell in selectionRoot.transform)
        {
            Destroy(selectionCell.gameObject);
        }
        foreach (Vector3Int cell in selection)
        {
            SelectionCell selectionCell = Instantiate(selectionCellTemplate, selectionRoot.transform);
            selectionCell.transform.position = Utils.GridCellToWorld(cell, worldCellSize);
            selectionCell.SetIndicators(factoryManager.RefreshInputOutputAtGridPosition(cell).cellInputOutput);
        }
    }

    private List<Vector3Int> SelectedCells()
    {
        if (!isHolding || holdStartCell == pointerCell)
        {
            return new List<Vector3Int> { pointerCell };
        }
        if (isDestructionMode)
        {
            Vector3Int min = Vector3Int.Min(holdStartCell, pointerCell);
            Vector3Int max = Vector3Int.Max(holdStartCell, pointerCell);
            List<Vector3Int> rectangle = new List<Vector3Int>();
            for (int x = min.x; x <= max.x; x++)
            {
                for (int z = min.z; z <= max.z; z++)
                {
                    rectangle.Add(new Vector3Int(x, 0, z));
                }
            }
            return rectangle;
        }
        try
        {
            pathFinder.findPathQuickSearch(holdStartCell, pointerCell, _ignoreBelts: isOverlapping);
        }
        catch (Exception)
        {
            // The search gave up: its open list grew past its limit.
            return new List<Vector3Int>();
        }
        return Enumerable.Reverse(pathFinder.finalPath).ToList();
    }
}
