namespace Infrastructure
{
    /// <summary>
    /// Named by the `using Logger = Infrastructure.Logger;` aliases of a few game files (which
    /// keep it apart from UnityEngine's Logger) and take no member from it. Errors are logged
    /// with Utils.LogException.
    /// </summary>
    public static class Logger
    {
    }
}
