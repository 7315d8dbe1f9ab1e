/// <summary>
/// Compass directions as bit flags that combine; N | E equals 3.
/// </summary>
[System.Flags]
public enum Direction
{
    None    = 0,
    N       = 1 << 0,
    E       = 1 << 1,
    S       = 1 << 2,
    W       = 1 << 3
    
}
