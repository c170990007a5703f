/*
 * Abstract base for a machine's connection point. It wraps a Transform for position, rotation and
 * flow direction, and links back to its owning MachineBase. Subclasses supply space checks,
 * connecting and disconnecting. Grid position, bounds and cell size read parentMachine, so it must
 * be set before they are used.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ConnectPointBase
{
    public ConnectionType myType;
    public Transform transform;
    public MachineBase parentMachine;
    public List<Item> conveyorItemsIn;
    public int connectionReferenceIndex;
    public GameObject staticArrow;
    public int myCode;
    protected ConnectPointBase(ConnectionType _myType)
    {
        myType = _myType;
        // Identity code taken from the hash at construction; SetConnIndex hands it back to its
        // caller.
        myCode = this.GetHashCode();
    }
    public Vector3 position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }
    public int SetConnIndex(int ind)
    {
        connectionReferenceIndex = ind;
        return myCode;
    }
    public Vector3 gridPosition
    {
        get
        {
            // Snaps to half cells, and the result is in cell units with y set to 0. Example: cell
            // 2, x = 4.6 gives round(4.6) = 5, then 2.5.
            return new Vector3(
                Mathf.RoundToInt(position.x * 2 / worldCellSize) / 2.0f,
                0,
                Mathf.RoundToInt(position.z * 2 / worldCellSize) / 2.0f);
        }
    }
    public Quaternion rotation
    {
        get { return transform.rotation; }
        set { transform.rotation = value; }
    }
    public Vector3 flowDirection
    {
        get { return transform.forward; }
    }
    public Bounds connectionBounds
    {
        // A cube half a cell wide, centred on the point.
        get { return new Bounds(position, Vector3.one * (worldCellSize * 0.5f)); }
    }
    public float worldCellSize
    {
        get { return parentMachine.worldCellSize; }
    }

    public abstract float CalcSpace(Item item);
    public abstract bool CanConnectTo(ConnectPointBase other);
    public abstract bool ConnectTo(ConnectPointBase other, bool fromOtherConn = false);
    public abstract void Disconnect(bool fromOtherConn = false);

    public virtual void SetStaticArrow(GameObject gameObject)
    {
        staticArrow = gameObject;
        staticArrow.transform.position = position;
        staticArrow.transform.rotation = rotation;
        // Passing true keeps the world pose, so the arrow stays at the point after reparenting.
        staticArrow.transform.SetParent(parentMachine.transform, true);
    }

    public virtual void ClearStaticArrow()
    {
        if (staticArrow != null)
        {
            // Destroy takes effect later in the frame, so hiding first removes it from view at
            // once.
            staticArrow.SetActive(false);
            GameObject.Destroy(staticArrow);
        }
    }
}
