namespace LANDETRO.Directory.Security
{
    /// <summary>
    /// Role names tested by IsInRole. They must match the stored strings exactly, case included.
    /// </summary>
    public class LANDETRORoles
    {
        /// <summary>
        /// The LANDETRO admin
        /// </summary>
        public const string LANDETROAdmin = "LANDETROAdministrator";
        /// <summary>
        /// The local admin
        /// </summary>
        public const string LocalAdmin = "LocalAdmin";
        /// <summary>
        /// The system
        /// </summary>
        public const string System = "System";
        /// <summary>
        /// The guest
        /// </summary>
        public const string Guest = "Guest";
    }
}
