/// <summary>
/// What stands on one grid cell.
/// </summary>
public class CellProperties
{
    public bool isFree = true;
    public bool isBelt;
    public MachineBase machine;
    public CellInputOutput cellInputOutput;
}
