namespace LANDETRO.DorneNix.Utilities
{
    /// <summary>
    /// The details of a data layer's connection, as its subclass read them from the connection
    /// string.
    /// </summary>
    public class DatabaseConnection
    {
        /// <summary>
        /// The data source (server or database file).
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// The user name.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password { get; set; }
    }
}
