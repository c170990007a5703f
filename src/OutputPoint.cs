using UnityEngine;

/// <summary>
/// Where a machine sends items out, to the input point connected to it.
/// </summary>
public class OutputPoint : ConnectPointBase
{
    public InputPoint inputPoint;

    public OutputPoint() : base(ConnectionType.output)
    {
    }

    /// <summary>
    /// What is left of the item's path in world units, plus the room the connected input gives.
    /// </summary>
    public override float CalcSpace(Item item)
    {
        float left = (1f - item.itemPathPosition) * parentMachine.pathLength;
        return inputPoint == null ? left : left + inputPoint.CalcSpace(item);
    }

    /// <summary>
    /// Only to a free input at the same grid position that items enter the way they leave here.
    /// </summary>
    public override bool CanConnectTo(ConnectPointBase other)
    {
        return other is InputPoint input && input.outputPoint == null && inputPoint == null &&
               input.gridPosition == gridPosition && Vector3.Dot(input.flowDirection, flowDirection) > 0.99f;
    }

    public override bool ConnectTo(ConnectPointBase other, bool fromOtherConn = false)
    {
        if (!CanConnectTo(other))
        {
            return false;
        }
        if (!fromOtherConn)
        {
            other.ConnectTo(this, true);
        }
        inputPoint = (InputPoint)other;
        return true;
    }

    public override void Disconnect(bool fromOtherConn = false)
    {
        InputPoint other = inputPoint;
        inputPoint = null;
        if (other != null && !fromOtherConn)
        {
            other.Disconnect(true);
        }
    }

    /// <summary>
    /// Hands the item to the connected machine when it takes it there.
    /// </summary>
    public bool SendItem(Item item)
    {
        if (inputPoint == null || !inputPoint.parentMachine.CanTakeItem(inputPoint.connectionReferenceIndex))
        {
            return false;
        }
        item.entryPoint = inputPoint.gridPosition;
        inputPoint.parentMachine.AddItem(item);
        return true;
    }
}
