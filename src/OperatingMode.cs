/// <summary>
/// What a machine is doing; items move only while it is moving.
/// </summary>
public enum OperatingMode
{
    moving
}
