namespace LANDETRO.DorneNix.Archiving.Migration.Core.Cache
{
    /// <summary>The data object that stores the current state of cache</summary>
    public class Identifier
    {
        #region Public Properties

        /// <summary>Gets or sets OldID.</summary>
        public string OldID { get; set; }

        /// <summary>Gets or sets ID(GUID).</summary>
        public string ID { get; set; }

        /// <summary>Gets or sets a value indicating whether State of meta data stage.</summary>
        public bool MetaArchived { get; set; }

        /// <summary>Gets or sets a value indicating whether State of data sub stage.</summary>
        public bool DataArchived { get; set; }

        #endregion

        // optional constructor, XMLSerializer requires empty constructor
        #region Constructors and Destructors

        /// <summary>Default constructor.</summary>
        public Identifier()
        {
        }

        /// <summary>Constructor that initializes all the properties</summary>
        /// <param name="id">The ID.</param>
        /// <param name="oldID">The OldID.</param>
        /// <param name="metaArchived">The MetaArchived.</param>
        /// <param name="dataArchived">The DataArchived.</param>
        public Identifier(string id, string oldID, bool metaArchived, bool dataArchived)
        {
            // Note the argument order is id first, then oldID, unlike the property order.
            this.OldID = oldID;
            this.ID = id;
            this.MetaArchived = metaArchived;
            this.DataArchived = dataArchived;
        }

        #endregion
    }
}
