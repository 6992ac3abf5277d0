/// <summary>
/// Imported by `using static Constants;` in a few game files, which take no member from it.
/// </summary>
public static class Constants
{
}
