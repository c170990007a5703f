using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The factory grid: which machine stands on each cell, and which connection points stand at each
/// grid position. A machine stands at its cell's centre; its connection points on the cell's edges
/// meet its neighbours' there.
/// </summary>
public class FactoryManager : MonoBehaviour
{
    public Vector3Int minGridBound;
    public Vector3Int maxGridBound;
    public Dictionary<Vector3Int, CellProperties> gridOccupancy = new Dictionary<Vector3Int, CellProperties>();
    public Dictionary<Vector3, ConnPointProperties> connsOccupancy = new Dictionary<Vector3, ConnPointProperties>();

    /// <summary>
    /// The cell's properties, a free cell where nothing stands, with the connection points of the
    /// machines around it refreshed into its CellInputOutput.
    /// </summary>
    public CellProperties RefreshInputOutputAtGridPosition(Vector3Int cell)
    {
        if (!gridOccupancy.TryGetValue(cell, out CellProperties properties))
        {
            properties = new CellProperties();
        }
        properties.cellInputOutput.top = OutsideConnection(properties, new Vector3(cell.x, 0f, cell.z + 0.5f));
        properties.cellInputOutput.right = OutsideConnection(properties, new Vector3(cell.x + 0.5f, 0f, cell.z));
        properties.cellInputOutput.bottom = OutsideConnection(properties, new Vector3(cell.x, 0f, cell.z - 0.5f));
        properties.cellInputOutput.left = OutsideConnection(properties, new Vector3(cell.x - 0.5f, 0f, cell.z));
        return properties;
    }

    private ConnectionType OutsideConnection(CellProperties properties, Vector3 edge)
    {
        if (connsOccupancy.TryGetValue(edge, out ConnPointProperties conns))
        {
            foreach (ConnectPointBase point in conns.connectPoints)
            {
                if (point.parentMachine != properties.machine)
                {
                    return point.myType;
                }
            }
        }
        return ConnectionType.none;
    }

    public bool IsInsideGrid(Vector3Int cell)
    {
        return cell.x >= minGridBound.x && cell.x <= maxGridBound.x && cell.z >= minGridBound.z && cell.z <= maxGridBound.z;
    }

    /// <summary>
    /// The cells that a machine of this size takes from this cell, turned with it.
    /// </summary>
    public List<Vector3Int> MachineCells(Vector3Int cell, Quaternion rotation, Vector3Int size)
    {
        List<Vector3Int> cells = new List<Vector3Int>();
        for (int x = 0; x < Mathf.Max(1, size.x); x++)
        {
            for (int z = 0; z < Mathf.Max(1, size.z); z++)
            {
                Vector3 offset = rotation * new Vector3(x, 0f, z);
                cells.Add(new Vector3Int(cell.x + Mathf.RoundToInt(offset.x), cell.y, cell.z + Mathf.RoundToInt(offset.z)));
            }
        }
        return cells;
    }

    /// <summary>
    /// The machine takes the cells, and each of its connection points connects to a matching point
    /// already standing at its grid position.
    /// </summary>
    public void PlaceMachine(MachineBase machine, List<Vector3Int> cells)
    {
        foreach (Vector3Int cell in cells)
        {
            gridOccupancy[cell] = new CellProperties { isFree = false, isBelt = machine.isConveyorBelt, machine = machine };
        }
        foreach (ConnectPointBase point in machine.allConnectPoints.Values)
        {
            if (!connsOccupancy.TryGetValue(point.gridPosition, out ConnPointProperties conns))
            {
                conns = connsOccupancy[point.gridPosition] = new ConnPointProperties();
            }
            foreach (ConnectPointBase other in conns.connectPoints)
            {
                point.ConnectTo(other);
            }
            conns.connectPoints.Add(point);
        }
    }

    /// <summary>
    /// Frees the machine's cells, disconnects and unregisters its points, destroys its items and
    /// then the machine.
    /// </summary>
    public void RemoveMachine(MachineBase machine)
    {
        foreach (Vector3Int cell in gridOccupancy.Where(c => c.Value.machine == machine).Select(c => c.Key).ToList())
        {
            gridOccupancy.Remove(cell);
        }
        foreach (ConnectPointBase point in machine.allConnectPoints.Values)
        {
            point.Disconnect();
            connsOccupancy[point.gridPosition].connectPoints.Remove(point);
        }
        foreach (Item item in machine.ItemsIn.ToArray())
        {
            machine.DestroyItem(item);
        }
        Destroy(machine.gameObject);
    }
}
