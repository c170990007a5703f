/*
 * Finds a route of grid cells between two positions on the factory floor, stepping only along x
 * and z, and leaves it in finalPath. The search is confined to a box around both endpoints. A cell
 * counts as open when FactoryManager reports it free, or reports it a belt while belts are
 * ignored. PFQCheckNewCell expands one step into up to three exits, and pfqTryAdd keeps the
 * cheapest entry for each cell-and-exit pair in pfqCellsChecked. findPathQuickSearch drains a
 * first-in-first-out queue of those entries until one lands on the goal, then walks the stored
 * entries back to the start.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathFinder
{
    // PARAMETERS
    //===============================================
    private Dictionary<Vector3Int, CellProperties> gridOccupancy;
    private Dictionary<Vector3, ConnPointProperties> connsOccupancy;
    private Vector3Int minGridBound;
    private Vector3Int maxGridBound;
    private FactoryManager factoryManager;
    private int maxPfqCellsToCheckSize;
    private bool ignoreBelts;
    /// <summary>
    /// Cost added for leaving a cell sideways instead of straight on. It defaults to 9, and any
    /// positive _turnCost given to findPathQuickSearch replaces it and stays in force for later
    /// searches.
    /// </summary>
    private int turnPenalty;
    private int turnMultiplier;
    //===============================================

    // DEBUG
    //===============================================
    public List<Vector3Int> finalPath = new List<Vector3Int>();
    public List<CellWithConns> finalPathWithConns = new List<CellWithConns>();
    //===============================================

    // INTERNAL
    private List<Vector3Int> cellsToSearch = new List<Vector3Int>();
    private List<Vector3Int> searchedCells = new List<Vector3Int>();
    private Dictionary<Vector3Int, pfCell> cells = new Dictionary<Vector3Int, pfCell> ();
    /// <summary>
    /// Keyed by (cell, exit cell), so one cell can be held several times, once per neighbour it
    /// leads to. A path may then pass the same cell straight or turning, with separate costs. Path
    /// rebuilding reads back through these entries.
    /// </summary>
    private Dictionary<(Vector3Int, Vector3Int), pfqCell> pfqCellsChecked = new Dictionary<(Vector3Int, Vector3Int), pfqCell>();
    /// <summary>
    /// Work queue: entries are taken from the front and appended at the back, so expansion follows
    /// insertion order. Costs only decide which entries pfqTryAdd lets in.
    /// </summary>
    private List<pfqCell> pfqCellsToCheck = new List<pfqCell>();
    /// <summary>
    /// Inclusive x and z bounds of the current search box, set by findPathQuickSearch before any
    /// call to pfqIsValidCell.
    /// </summary>
    private Vector3Int minLimits = Vector3Int.zero;
    private Vector3Int maxLimits = Vector3Int.zero;

    private int minHorizontalDistance = 32;
    private int minVerticalDistance = 18;
    //=============================================

    public PathFinder(FactoryManager _factoryManager, int _turnPenalty = 9, int _turnMultiplier = 4)
    {
        factoryManager = _factoryManager;
        gridOccupancy = _factoryManager.gridOccupancy;
        connsOccupancy = _factoryManager.connsOccupancy;
        minGridBound = _factoryManager.minGridBound;
        maxGridBound = _factoryManager.maxGridBound;
        turnPenalty = _turnPenalty;
        turnMultiplier = _turnMultiplier;
    }

    /// <summary>
    /// The step's axis comes from the coordinate difference between _originCell and _newCell. Up to
    /// three exits from _newCell are tried: straight on at _moveCost, and both perpendicular
    /// neighbours at _moveCost plus _turnCost. Each exit must pass pfqIsValidCell and then
    /// pfqTryAdd, and only accepted entries are returned. Example: origin (3,0,5), new cell
    /// (3,0,6), origin fCost 10, move 1, turn 9 gives exit (3,0,7) at fCost 11, and exits (4,0,6)
    /// and (2,0,6) at fCost 20.
    /// </summary>
    private pfqCell[] PFQCheckNewCell(Vector3Int _originCell, Vector3Int _newCell, Vector3Int _finalDestCell, int _fCostOrigin, int _gCostOrigin, int _moveCost = 1, int _turnCost = 9)
    {
        List<pfqCell> result = new List<pfqCell>();
        int xDifference = _newCell.x - _originCell.x;
        int zDifference = _newCell.z - _originCell.z;

        // No x change means the step ran along z: straight on repeats the same z step, and the
        // turns go to x+1 and then x-1.
        if (xDifference == 0)
        {
            Vector3Int _newConn = _newCell;
            pfqCell temp_pfqCell;

            _newConn.z += zDifference;
            if (pfqIsValidCell(_newConn))
            {
                temp_pfqCell = new pfqCell()
                {
                    pos = _newCell,
                    from = _originCell,
                    to = _newConn,
                    fCost = _fCostOrigin + _moveCost,
                    gCost = Distance(_newConn, _finalDestCell) * _moveCost
                };
                temp_pfqCell.hCost = temp_pfqCell.fCost + temp_pfqCell.gCost;
                if (pfqTryAdd(temp_pfqCell))
                {
                    result.Add(temp_pfqCell);
                }
            }

            _newConn = _newCell;
            _newConn.x += 1;
            if (pfqIsValidCell(_newConn))
            {
                temp_pfqCell = new pfqCell()
                {
                    pos = _newCell,
                    from = _originCell,
                    to = _newConn,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(_newConn, _finalDestCell) * _moveCost
                };
                temp_pfqCell.hCost = temp_pfqCell.fCost + temp_pfqCell.gCost;
                if (pfqTryAdd(temp_pfqCell))
                {
                    result.Add(temp_pfqCell);
                }
            }

            _newConn.x -= 2;
            if (pfqIsValidCell(_newConn))
            {
                temp_pfqCell = new pfqCell()
                {
                    pos = _newCell,
                    from = _originCell,
                    to = _newConn,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(_newConn, _finalDestCell) * _moveCost
                };
                temp_pfqCell.hCost = temp_pfqCell.fCost + temp_pfqCell.gCost;
                if (pfqTryAdd(temp_pfqCell))
                {
                    result.Add(temp_pfqCell);
                }
            }
        }
        else
        {
            // Otherwise the step ran along x: straight on repeats the x step, and the turns go to
            // z+1 and then z-1.
            Vector3Int _newConn = _newCell;
            pfqCell temp_pfqCell;

            _newConn.x += xDifference;
            if (pfqIsValidCell(_newConn))
            {
                temp_pfqCell = new pfqCell()
                {
                    pos = _newCell,
                    from = _originCell,
                    to = _newConn,
                    fCost = _fCostOrigin + _moveCost,
                    gCost = Distance(_newConn, _finalDestCell) * _moveCost
                };
                temp_pfqCell.hCost = temp_pfqCell.fCost + temp_pfqCell.gCost;
                if (pfqTryAdd(temp_pfqCell))
                {
                    result.Add(temp_pfqCell);
                }
            }

            _newConn = _newCell;
            _newConn.z += 1;
            if (pfqIsValidCell(_newConn))
            {
                temp_pfqCell = new pfqCell()
                {
                    pos = _newCell,
                    from = _originCell,
                    to = _newConn,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(_newConn, _finalDestCell) * _moveCost
                };
                temp_pfqCell.hCost = temp_pfqCell.fCost + temp_pfqCell.gCost;
                if (pfqTryAdd(temp_pfqCell))
                {
                    result.Add(temp_pfqCell);
                }
            }

            _newConn.z -= 2;
            if (pfqIsValidCell(_newConn))
            {
                temp_pfqCell = new pfqCell()
                {
                    pos = _newCell,
                    from = _originCell,
                    to = _newConn,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(_newConn, _finalDestCell) * _moveCost
                };
                temp_pfqCell.hCost = temp_pfqCell.fCost + temp_pfqCell.gCost;
                if (pfqTryAdd(temp_pfqCell))
                {
                    result.Add(temp_pfqCell);
                }
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Only x and z are tested against the box; y is ignored. The cell's state is refreshed through
    /// FactoryManager on every call. Because &amp;&amp; binds tighter than ||, a belt passes only
    /// when ignoreBelts is set.
    /// </summary>
    private bool pfqIsValidCell(Vector3Int _cell)
    {
        if (_cell.z >= minLimits.z && _cell.z <= maxLimits.z && _cell.x >= minLimits.x && _cell.x <= maxLimits.x)
        {
            CellProperties cellProperties = factoryManager.RefreshInputOutputAtGridPosition(_cell);
            if (cellProperties.isFree || ignoreBelts && cellProperties.isBelt)
            {
                return true;
            }
        }        
        return false;
    }

    /// <summary>
    /// Returns true when the (pos, to) pair is new, or when the new entry has a strictly lower
    /// fCost and replaces the stored one. An equal or higher cost is rejected, so an exit is queued
    /// again only when it is reached more cheaply.
    /// </summary>
    private bool pfqTryAdd(pfqCell _cellToAdd)
    {
        pfqCell temp_pfqCell;
        if (pfqCellsChecked.TryGetValue((_cellToAdd.pos, _cellToAdd.to), out temp_pfqCell))
        {
            if (temp_pfqCell.fCost > _cellToAdd.fCost)
            {
                pfqCellsChecked[(_cellToAdd.pos, _cellToAdd.to)] = _cellToAdd;
                return true;
            }
            return false;
        }
        pfqCellsChecked.Add((_cellToAdd.pos, _cellToAdd.to), _cellToAdd);
        return true;
    }

    /// <summary>
    /// On return, finalPath is empty if no first step is open, if the queue runs out, or if the
    /// size limit throws. A _turnCost of zero or less keeps the current turnPenalty.
    /// </summary>
    public void findPathQuickSearch(Vector3Int _startPos, Vector3Int _endPos, int _moveCost = 1, int _turnCost = -1, bool _ignoreBelts = false, int _startDirection = 0, int _maxPfqCellsToCheckSize = 1000)
    {
        turnPenalty = _turnCost > 0 ? _turnCost : turnPenalty;

        int cycles = 0;
        int peakCellsToCheckCount = 0;
        bool success = false;
        pfqCell destinationCell = new pfqCell();

        finalPath.Clear();
        finalPathWithConns.Clear();
        pfqCellsToCheck.Clear();
        pfqCellsChecked.Clear();
        ignoreBelts = _ignoreBelts;
        maxPfqCellsToCheckSize = _maxPfqCellsToCheckSize;

        // Box example: start x 10 and end x 14 span 4, which is below 32, so diff is (32 - 4) / 2
        // = 14 and x runs from -4 to 28, each side clamped to the grid bounds. Integer division
        // drops half a cell on odd spans, so a span of 5 widens only to 31.
        minLimits = Vector3Int.Min(_startPos, _endPos);
        maxLimits = Vector3Int.Max(_startPos, _endPos);
        
        if(maxLimits.x - minLimits.x < minHorizontalDistance)
        {
            int diff = (minHorizontalDistance - (maxLimits.x - minLimits.x) ) / 2;
            maxLimits.x = Mathf.Min(maxLimits.x + diff, maxGridBound.x);
            minLimits.x = Mathf.Max(minLimits.x - diff, minGridBound.x);
        }

        if(maxLimits.z - minLimits.z < minVerticalDistance)
        {
            int diff = (minVerticalDistance - (maxLimits.z - minLimits.z) ) / 2;
            maxLimits.z = Mathf.Min(maxLimits.z + diff, maxGridBound.z);
            minLimits.z = Mathf.Max(minLimits.z - diff, minGridBound.z);
        }

        int distanceX = _endPos.x - _startPos.x;
        int distanceZ = _endPos.z - _startPos.z;

        if(_startDirection == 0)
        {
            // With no direction given, the larger axis wins: distance x 5 and z 2 gives -1, which
            // tries an x step first. A tie gives 1.
            _startDirection = Mathf.Abs(distanceX) > Mathf.Abs(distanceZ) ? -1 : 1;
        }

        Vector3Int _originCell = _startPos;
        bool originValid = false;

        if(_startDirection == -1 && distanceX != 0)
        {
            _originCell.x += (distanceX < 0 ? -1 : 1);
            originValid = pfqIsValidCell(_originCell);
        }

        // First steps are tried in this order: the preferred axis toward the goal, then z toward
        // the goal, then z away, then x toward, then x away. When distanceZ is 0, the z-toward step
        // goes to +z.
        if(!originValid)
        {
            _originCell = _startPos;
            _originCell.z += (distanceZ < 0 ? -1 : 1);
            originValid = pfqIsValidCell(_originCell);
        }

        if(!originValid && distanceZ != 0)
        {
            _originCell = _startPos;
            _originCell.z += (distanceZ < 0 ? 1 : -1);
            originValid = pfqIsValidCell(_originCell);
        }

        if(!originValid && distanceX != 0)
        {
            _originCell = _startPos;
            _originCell.x += (distanceX < 0 ? -1 : 1);
            originValid = pfqIsValidCell(_originCell);
        }

        if(!originValid && distanceX != 0)
        {
            _originCell = _startPos;
            _originCell.x += (distanceX < 0 ? 1 : -1);
            originValid = pfqIsValidCell(_originCell);
        }
        
        if(!originValid)
        {
            return;
        }

        pfqCell[] cellsToCheck = PFQCheckNewCell(_startPos, _originCell, _endPos, 0, Distance(_startPos, _endPos) * _moveCost, _moveCost, turnPenalty);
        
        if(cellsToCheck.Length == 0)
        {
            return;
        }

        foreach(pfqCell cellToCheck in cellsToCheck)
        {
            // The goal counts as reached when an entry is created on it, not when that entry is
            // dequeued. If several entries land on it, the last one is kept.
            if(cellToCheck.pos == _endPos)
            {
                success = true;
                destinationCell =  cellToCheck;
            }
            pfqCellsToCheck.Add(cellToCheck);
        }

        
        while(pfqCellsToCheck.Count > 0 && !success)
        {
            cycles++;
            pfqCell _origin = pfqCellsToCheck[0];
            pfqCellsToCheck.RemoveAt(0);

            cellsToCheck = PFQCheckNewCell(_origin.pos, _origin.to, _endPos, _origin.fCost, _origin.gCost, _moveCost, turnPenalty);

            if(cellsToCheck.Length != 0)
            {
                foreach(pfqCell cellToCheck in cellsToCheck)
                {
                    if(cellToCheck.pos == _endPos)
                    {
                        success = true;
                        destinationCell =  cellToCheck;
                    }
                    pfqCellsToCheck.Add(cellToCheck);
                }
            }

            // Caps queue growth. The exception leaves finalPath empty and has to be caught by the
            // caller.
            if(pfqCellsToCheck.Count > maxPfqCellsToCheckSize)
            {
                throw new System.Exception(string.Format("List too big. Max size: {0}; list size: {1}", maxPfqCellsToCheckSize, pfqCellsToCheck.Count));
            }

            if(peakCellsToCheckCount < pfqCellsToCheck.Count)
            {
                peakCellsToCheckCount = pfqCellsToCheck.Count;
            }
        }

        if(success)
        {
            finalPath.Add(destinationCell.pos);
            // Each step looks up the entry whose pos is the previous cell and whose exit is the
            // current one. Example: start S, then A, then goal B gives [B, A, S], with the final
            // add supplying S.
            while(destinationCell.from != _startPos)
            {
                finalPath.Add(destinationCell.from);
                destinationCell = pfqCellsChecked[(destinationCell.from, destinationCell.pos)];
            }
            finalPath.Add(destinationCell.from);            
        }        
    }

    /// <summary>
    /// Manhattan distance over x and z only, so (0,0,0) to (3,5,-4) is 7.
    /// </summary>
    private int Distance(Vector3Int _orig, Vector3Int _dest)
    {        
        return Mathf.Abs(_orig.x - _dest.x) + Mathf.Abs(_orig.z - _dest.z);
    }

    #region structs
    struct pfCell
    {
        public Vector3Int pos;
        public float fCost;
        public float gCost;
        public float hCost;
        public Vector3Int connection;
        public pfCell(Vector3Int _pos)
        {
            pos = _pos;
            fCost = float.MaxValue;
            gCost = float.MaxValue;
            hCost = float.MaxValue;
            connection = Vector3Int.zero;
        }
    }

    /// <summary>
    /// The constructor fills four slots with ConnectionType.none. A default-constructed value has
    /// connTypes null instead.
    /// </summary>
    public struct CellWithConns
    {
        public Vector3Int pos;
        public ConnectionType[] connTypes;
        public CellWithConns(Vector3Int _pos)
        {
            pos = _pos;
            connTypes = new ConnectionType[]
            {
                ConnectionType.none,
                ConnectionType.none,
                ConnectionType.none,
                ConnectionType.none
            };
        }
    }

    /// <summary>
    /// fCost holds the cost accumulated along the path, gCost the distance estimate from the exit
    /// cell to the goal, and hCost their sum.
    /// </summary>
    struct pfqCell
    {
        public Vector3Int pos;
        public Vector3Int from;
        public Vector3Int to;
        public int fCost;
        public int gCost;
        public int hCost;
    }
}
#endregion
