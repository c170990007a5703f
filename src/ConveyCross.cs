/*
 * Runs a crossing conveyor tile with two paths, each from an input to an output, that share a
 * middle zone. FixedUpdate moves items by a speed boosted as the tile fills, limited by
 * CalcDistAhead, and sends items out once they reach the end. UpdatePositions rebuilds per-path
 * zone flags and middle tallies. CalcDistAhead holds an item before the middle while the crossing
 * is busy, and uses the tallies to pick which path goes next. SetConnectionsArray orders the
 * points so index 0 is the sideways-rotated pair.
 */
using System;
using UnityEngine;

public class ConveyCross : MachineBase
{
    [SerializeField] private int pointsInPath = 4;
    [SerializeField] private float preMidPoint;
    [SerializeField] private float postMidPoint;
    [SerializeField] private float minBoost = 2f;
    [SerializeField] private float maxBoost = 6f;

    /// <summary>
    /// Per path: whether any item is before preMidPoint, between the two points, or at or past
    /// postMidPoint.
    /// </summary>
    bool[] itemInPreMid;
    bool[] itemInMid;
    bool[] itemInPostMid;

    float[] lastTimeMoved;
    float[] lastWaitingToSend;
    float[] lastTimeInMid;
    float[] lastTimeSent;
    /// <summary>
    /// Grows by one for each item examined once that path's middle flag is set, so it tracks how
    /// long a path held the middle.
    /// </summary>
    int[] countInMid;

    private float boost;

    protected override void Awake()
    {
        isConveyorBelt = true;
        itemInPreMid = new bool[pathsAvailable];
        itemInMid = new bool[pathsAvailable];
        itemInPostMid = new bool[pathsAvailable];
        lastTimeMoved = new float[pathsAvailable];
        lastWaitingToSend = new float[pathsAvailable];
        lastTimeSent = new float[pathsAvailable];
        lastTimeInMid = new float[pathsAvailable];
        countInMid = new int[pathsAvailable];
        for (int i = 0; i < pathsAvailable; i++)
        {
            itemInPreMid[i] = false;
            itemInMid[i] = false;
            itemInPostMid[i] = false;
            lastTimeMoved[i] = Time.realtimeSinceStartup;
            lastWaitingToSend[i] = 0f;
            lastTimeSent[i] = 0f;
            lastTimeInMid[i] = 0f;
            countInMid[i] = 0;
        }
        boost = minBoost;
        // Fractions of the path, overwriting serialized values. Example: itemsSize 0.25 and cell 1
        // give 0.3125 and 0.9375.
        preMidPoint = Mathf.Clamp(2 * 0.625f * itemsSize/ worldCellSize, 0f, 0.45f);
        postMidPoint = Mathf.Clamp(6 * 0.625f * itemsSize/ worldCellSize, 0.55f, 1f);
        base.Awake();
    }

    protected void FixedUpdate()
    {
        if (debugMe)
        {
            Debug.Log("Debug: " + gameObject.name);
        }
        if (isEmpty || mode != OperatingMode.moving)
        {
            return;
        }
        // Mathf.Lerp clamps the ratio, so boost stays between minBoost and maxBoost.
        boost = Mathf.Lerp(minBoost, maxBoost, ItemsIn.Count / maxItems);
        UpdatePositions();
        for (int i = 0; i < ItemsIn.Count; i++)
        {
            Item item = ItemsIn[i];
            int inPathInd = item.pathToFollowIndex;

            // Only items exactly at the end are sent. The loop breaks after a send because
            // RemoveAt shifts later items down.
            if (item.itemPathPosition == 1.0f)
            {
                if (SendItemIndex(i))
                {
                    itemInPostMid[inPathInd] = false;
                    break;
                }
            }
            else
            {
                // Converts the smaller of speed step and free space to a path fraction; moves of
                // 0.01 or less are skipped.
                float dist2Move = Mathf.Min(boost * speed * GameManager.Instance.globalSpeedMultiplier * Time.deltaTime, CalcDistAhead(item));
                if (dist2Move > 0.01f)
                {
                    MoveItem(i, dist2Move / pathLength);
                    // The zone flags follow each move, so an item behind sees the middle taken this tick.
                    UpdatePositions();
                    lastTimeMoved[inPathInd] = Time.realtimeSinceStartup;
                }
            }
        }
    }

    private void UpdatePositions()
    {
        // Both tallies reset once their sum passes 2000, which keeps them bounded while their
        // difference still decides priority.
        if (countInMid[0] + countInMid[1] > 2000)
        {
            countInMid[0] = countInMid[1] = 0;
        }
        for (int p = 0; p < pathsAvailable; p++)
        {
            itemInPreMid[p] = false;
            itemInMid[p] = false;
            itemInPostMid[p] = false;
        }
        for (int i = 0; i < ItemsIn.Count; i++)
        {
            Item item = ItemsIn[i];
            int inPathInd = item.pathToFollowIndex;
            // The flags are OR-ed, so any single item on the path sets them.
            itemInPreMid[inPathInd] = item.itemPathPosition < preMidPoint || itemInPreMid[inPathInd];
            itemInMid[inPathInd] = (item.itemPathPosition >= preMidPoint && item.itemPathPosition < postMidPoint) || itemInMid[inPathInd];
            itemInPostMid[inPathInd] = item.itemPathPosition >= postMidPoint || itemInPostMid[inPathInd];
            if (itemInMid[inPathInd])
            {
                countInMid[inPathInd]++;
            }
        }
    }

    protected override void SetPathToFollow()
    {
        pathsToFollowArray[0] = new ItemPathToFollow(inputPoints[0], outputPoints[0], pointsInPath, worldCellSize, itemsSize);
        pathsToFollowArray[1] = new ItemPathToFollow(inputPoints[1], outputPoints[1], pointsInPath, worldCellSize, itemsSize);

        // Both paths use the shorter length to turn distance into path fraction.
        pathLength = Mathf.Min(pathsToFollowArray[0].pathLength, pathsToFollowArray[1].pathLength);
    }

    public override void AddItem(Item itemToAdd)
    {
        base.AddItem(itemToAdd);
        DeterminePathToFollow(itemToAdd);
    }

    public override void AddItemRaw(Item itemToAdd)
    {
        base.AddItemRaw(itemToAdd);
        isEmpty = false;
    }

    public override void DestroyItem(Item item)
    {
        base.DestroyItem(item);
    }

    public void DeterminePathToFollow(Item itemReceived)
    {
        itemReceived.itemPathPosition = 0;
        // The path is chosen by matching the entry grid position to an input; no match throws.
        if (itemReceived.entryPoint == inputPoints[0].gridPosition)
        {
            itemReceived.pathToFollowIndex = 0;
        }
        else if (itemReceived.entryPoint == inputPoints[1].gridPosition)
        {
            itemReceived.pathToFollowIndex = 1;
        }
        else
        {
            throw new InvalidOperationException("Conveyor Cross " + gameObject.name + " item received " + itemReceived.gameObject.name + " has no valid entryPoint");
        }
        isEmpty = false;
    }

    public override bool CanTakeItem(int inputRefIndex)
    {
        // Requires the output at the same index to have an inputPoint.
        if (!canTakeItem || outputPoints[inputRefIndex].inputPoint == null)
        {
            return false;
        }
        UpdatePositions();
        // A new item starts at position 0, so it is refused while that path's before-middle zone
        // holds an item.
        if (itemInPreMid[inputRefIndex])
        {
            return false;
        }
        return true;
    }

    private float CalcDistAhead(Item itemToCheck)
    {
        int p1 = itemToCheck.pathToFollowIndex;
        float position = itemToCheck.itemPathPosition;
        // Before the middle, an item stops just short of preMidPoint if either path's middle or
        // its own after-middle zone is occupied. Example: preMid 0.3125 at 0.2 gives about 0.1125.
        // The 1e-7 keeps it inside the before-middle zone.
        if (position < preMidPoint)
        {
            if (itemInMid[0] || itemInMid[1] || itemInPostMid[p1])
            {
                return Mathf.Max(0f, preMidPoint - position - 0.0000001f) * worldCellSize;
            }
            else if (itemInPreMid[1 - p1] && countInMid[p1] > countInMid[1 - p1])
            {
                return Mathf.Max(0f, preMidPoint - position - 0.0000001f) * worldCellSize;
            }
        }
        else if (position < postMidPoint && itemInPostMid[p1])
        {
            // In the middle, with its own exit zone occupied, the item may advance only to the
            // halfway point.
            return Mathf.Max(0f, 0.5f - position) * worldCellSize;
        }
        else
        {
            return outputPoints[p1].CalcSpace(itemToCheck);
        }
        return outputPoints[p1].CalcSpace(itemToCheck);
    }

    private bool SendItemIndex(int index)
    {
        int p = ItemsIn[index].pathToFollowIndex;
        bool sent = outputPoints[p].SendItem(ItemsIn[index]);
        if (sent)
        {
            lastWaitingToSend[p] = Time.realtimeSinceStartup - lastTimeInMid[p];
            lastTimeSent[p] = Time.realtimeSinceStartup;
            totalItemsOutput++;
            ItemsIn.RemoveAt(index);
            isEmpty = ItemsIn.Count == 0;
        }
        return sent;
    }
    
    protected override void SetConnectionsArray()
    {
        base.SetConnectionsArray();
        InputPoint input1 = null;
        InputPoint input2 = null;
        OutputPoint output1 = null;
        OutputPoint output2 = null;

        for (int i = 0; i < 2; i++)
        {
            float inputYrot = inputPoints[i].transform.localEulerAngles.y;
            float outputYrot = outputPoints[i].transform.localEulerAngles.y;

            // Local y between 45–135° or 225–315° counts as sideways and goes to index 0. Example:
            // 90° is sideways, while 0° or 180° is not.
            if (inputYrot > 45f && inputYrot < 135f || inputYrot > 225f && inputYrot < 315f)
            {
                input1 = inputPoints[i];
            }
            else
            {
                input2 = inputPoints[i];
            }

            if (outputYrot > 45f && outputYrot < 135f || outputYrot > 225f && outputYrot < 315f)
            {
                output1 = outputPoints[i];
            }
            else
            {
                output2 = outputPoints[i];
            }
        }

        if (input1 != null && input2 != null && output1 != null && output2 != null)
        {
            // Only inputs get a reference index; each entry in allConnectPoints is rewritten at
            // the point's grid position.
            input1.connectionReferenceIndex = 0;
            allConnectPoints[input1.gridPosition] = input1;
            inputPoints[0] = input1;
            input2.connectionReferenceIndex = 1;
            allConnectPoints[input2.gridPosition] = input2;
            inputPoints[1] = input2;

            allConnectPoints[output1.gridPosition] = output1;
            outputPoints[0] = output1;
            allConnectPoints[output2.gridPosition] = output2;
            outputPoints[1] = output2;

            return;
        }
        // Reached when both inputs or both outputs fall in the same rotation class.
        throw new Exception("ConveyorCross has incorrect inputs and outputs");
    }
}
