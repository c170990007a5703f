/// <summary>
/// What a connection point does with items: takes them in, sends them out, or nothing.
/// </summary>
public enum ConnectionType
{
    none,
    input,
    output
}
