namespace ZalriTra.Kamui.Sayaka.Models
{
    /// <summary>
    /// The error state of a resource. No value is named yet.
    /// </summary>
    public enum ResourceError
    {
    }
}
