/// <summary>
/// Imported by `using static SystemUtils;` in a few game files, which take no member from it.
/// </summary>
public static class SystemUtils
{
}
