/// <summary>
/// Three positions Left, Central, Right; default is Left, value zero.
/// </summary>
public enum Line
{
    Left, Central, Right
}
