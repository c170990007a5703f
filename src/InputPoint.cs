/// <summary>
/// Where a machine takes items in, from the output point connected to it.
/// </summary>
public class InputPoint : ConnectPointBase
{
    public OutputPoint outputPoint;

    public InputPoint() : base(ConnectionType.input)
    {
    }

    /// <summary>
    /// Room for one item at the start of this machine, when the machine takes one here.
    /// </summary>
    public override float CalcSpace(Item item)
    {
        return parentMachine.CanTakeItem(connectionReferenceIndex) ? parentMachine.itemsSize : 0f;
    }

    public override bool CanConnectTo(ConnectPointBase other)
    {
        return other is OutputPoint && other.CanConnectTo(this);
    }

    /// <summary>
    /// The output side checks the link and makes both ends of it.
    /// </summary>
    public override bool ConnectTo(ConnectPointBase other, bool fromOtherConn = false)
    {
        if (fromOtherConn)
        {
            outputPoint = (OutputPoint)other;
            return true;
        }
        return other is OutputPoint && other.ConnectTo(this);
    }

    public override void Disconnect(bool fromOtherConn = false)
    {
        if (fromOtherConn)
        {
            outputPoint = null;
        }
        else
        {
            outputPoint?.Disconnect();
        }
    }
}
