using System.Collections.Generic;

/// <summary>
/// The connection points standing at one grid position, in half-cell steps.
/// </summary>
public class ConnPointProperties
{
    public List<ConnectPointBase> connectPoints = new List<ConnectPointBase>();
}
