namespace LANDETRO.DorneNix.Utilities.Extensions.DataExtensions
{
    /// <summary>
    /// Holds this namespace in the assembly: the archive data layer imports it, and a namespace
    /// without a type does not exist for the compiler. The data reader extensions themselves are
    /// in LANDETRO.DorneNix.Utilities.Extensions.
    /// </summary>
    internal static class DataExtensionsNamespace
    {
    }
}
