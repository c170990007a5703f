/*
 * Grid machines that hold and move items. On Awake a machine wraps the children that
 * Utils.GetGameObjectChildren returns for "input" and "output" as connection points, registers
 * them by grid position, and then has the subclass build its paths. Items arrive through AddItem
 * and are kept in ItemsIn. MoveItem advances them along the path their pathToFollowIndex selects,
 * and DestroyItem removes them. Subclasses supply CanTakeItem and SetPathToFollow, which fills
 * pathsToFollowArray (sized to pathsAvailable) before MoveItem reads it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A machine on the factory grid that carries items from its input points to its output points along
/// its paths. Its connection points are its children named "input..." and "output...".
/// </summary>
public abstract class MachineBase : MonoBehaviour
{
    [SerializeField] protected int pathsAvailable = 1;
    public float itemsSize = 0.2f;
    public float worldCellSize = 1f;
    [SerializeField] protected float speed = 1f;
    [SerializeField] protected int maxItems = 4;

    public bool isConveyorBelt;
    public bool debugMe;
    public bool isEmpty = true;
    public OperatingMode mode = OperatingMode.moving;
    public List<Item> ItemsIn = new List<Item>();
    public float pathLength;
    protected ItemPathToFollow[] pathsToFollowArray;
    public InputPoint[] inputPoints;
    public OutputPoint[] outputPoints;
    public bool canTakeItem = true;
    public int totalItemsOutput;
    public Dictionary<Vector3, ConnectPointBase> allConnectPoints = new Dictionary<Vector3, ConnectPointBase>();

    protected virtual void Awake()
    {
        // This runs before the paths are built, so SetPathToFollow can already use inputPoints and
        // outputPoints.
        SetConnectionsArray();
        pathsToFollowArray = new ItemPathToFollow[pathsAvailable];
        SetPathToFollow();
    }

    protected virtual void SetConnectionsArray()
    {
        GameObject[] inputs = Utils.GetGameObjectChildren(gameObject, "input");
        GameObject[] outputs = Utils.GetGameObjectChildren(gameObject, "output");
        inputPoints = new InputPoint[inputs.Length];
        outputPoints = new OutputPoint[outputs.Length];
        for (int i = 0; i < inputs.Length; i++)
        {
            inputPoints[i] = new InputPoint { transform = inputs[i].transform, parentMachine = this };
            // Only inputs are numbered, by their place in inputPoints.
            inputPoints[i].SetConnIndex(i);
            // The keys are grid positions, so a later point at the same position replaces an
            // earlier one, and outputs are added after inputs.
            allConnectPoints[inputPoints[i].gridPosition] = inputPoints[i];
        }
        for (int i = 0; i < outputs.Length; i++)
        {
            outputPoints[i] = new OutputPoint { transform = outputs[i].transform, parentMachine = this };
            allConnectPoints[outputPoints[i].gridPosition] = outputPoints[i];
        }
    }

    protected abstract void SetPathToFollow();

    public abstract bool CanTakeItem(int inputRefIndex);

    public virtual void AddItemRaw(Item itemToAdd)
    {
        ItemsIn.Add(itemToAdd);
    }

    public virtual void AddItem(Item itemToAdd)
    {
        AddItemRaw(itemToAdd);
        // worldPositionStays is true, so the item keeps its world pose when it moves under this
        // machine.
        itemToAdd.transform.SetParent(transform, true);
    }

    public virtual void DestroyItem(Item item)
    {
        ItemsIn.Remove(item);
        Destroy(item.gameObject);
        isEmpty = ItemsIn.Count == 0;
    }

    /// <summary>
    /// Moves the item on by a fraction of its path, stopping at exactly 1 at the path's end.
    /// </summary>
    public void MoveItem(int index, float fraction)
    {
        Item item = ItemsIn[index];
        // The clamp stops the position from passing 1: from 0.9, a step of 0.25 gives 1 rather
        // than 1.15, and GetPoint(1) then returns the path's last point.
        item.itemPathPosition = Mathf.Min(1f, item.itemPathPosition + fraction);
        item.transform.position = pathsToFollowArray[item.pathToFollowIndex].GetPoint(item.itemPathPosition);
    }
}
