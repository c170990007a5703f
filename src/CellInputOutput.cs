/// <summary>
/// For each side of a grid cell, the type of a connection point there that belongs to a machine
/// outside the cell: top is +z, right +x, bottom -z and left -x.
/// </summary>
public struct CellInputOutput
{
    public ConnectionType top;
    public ConnectionType right;
    public ConnectionType bottom;
    public ConnectionType left;
}
