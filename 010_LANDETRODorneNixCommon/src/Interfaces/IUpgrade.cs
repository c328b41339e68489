using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.Common.Interfaces
{
    /// <summary>
    /// This interface is used for program to implement to allow upgrade from one version of the database to the next.
    /// </summary>
    public interface IUpgrade
    {
        /// <summary>
        /// The text name of this upgrade.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The test description of the upgrade.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Run the upgrade.
        /// </summary>
        /// <param name="arguments">The arguments specified by the administrator or null power user.</param>
        /// <param name="logger">The logger to use for logging purposes if required.</param>
        /// <returns>True if operation successful or false if some other issue occurred.</returns>
        bool Upgrade(string[] arguments, ILogger logger);
    }
}
