/// <summary>
/// Three export modes, numbered 0 to 2. Player passes Sealed through its Export attribute.
/// </summary>
public enum Export
{
    Auto = 0,
    Static = 1,
    Sealed = 2
}
