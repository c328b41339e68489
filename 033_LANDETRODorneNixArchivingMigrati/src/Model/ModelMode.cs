namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.Model
{
    /// <summary>
    /// Which side of the migration an ObservableConnection holds.
    /// </summary>
    public enum ModelMode
    {
        /// <summary>
        /// The store the records are read from.
        /// </summary>
        SourceMode,

        /// <summary>
        /// The store the records are written to.
        /// </summary>
        DestinationMode
    }
}
