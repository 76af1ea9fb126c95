/// <summary>
/// Three kinds of play; by declaration order Free is 0, Time 1 and Map 2.
/// </summary>
public enum PlayTypes
{
    Free,
    Time,
    Map
}
