namespace LANDETRO.DorneNix.UploadFax
{
    /// <summary>
    /// Deserialized by XmlSerializer from Settings.xml, so it needs a public parameterless
    /// constructor and settable properties.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Gets or sets the value for Server in type string.
        /// </summary>
        public string Server { get; set; }
    }
}
