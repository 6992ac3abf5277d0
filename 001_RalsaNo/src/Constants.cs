namespace RalsaNo
{
    /// <summary>
    /// Imported by `using static RalsaNo.Constants;` (MapObjectComponentResourceHarvester.cs),
    /// which takes no member from it.
    /// </summary>
    public static class Constants
    {
    }
}
