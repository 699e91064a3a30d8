namespace GarlaVia
{
    /// <summary>
    /// Abstraction for the platform
    /// </summary>
    public interface IPlatform
    {
        string Name { get; }
        /// <summary>
        /// This lookup takes a resource name, while GetLocalizedString takes a plain name; callers
        /// must pick the matching one.
        /// </summary>
        string GetLocalizedStringName(string resourceName);
        string GetLocalizedString(string name);
    }
}
