namespace LANDETRO.DorneNix.Archiving.Migration.Core.Cache
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    using LANDETRO.Common.Logging;
    using LANDETRO.DorneNix.Archiving.DataLayer.Common;
    using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;

    /// <summary>runtime cache manager which is stored in the hard-drive based on the XML format</summary>
    internal class XMLCache : ICache
    {
        #region Fields

        /// <summary>The _logger.</summary>
        private ILogger _logger;

        /// <summary>The _last processed.</summary>
        private Identifier _lastProcessed;

        /// <summary>The _cache path.</summary>
        private readonly string _cachePath;

        /// <summary>If true, the OldID will be used, otherwise ID will be used to compare and cache.</summary>
        private readonly bool _useOldID;

        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="XMLCache"/> class. data layer cache. *
        /// The indexing tags in which the GUID is based on.</summary>
        /// <param name="logger">The instance of the logger interface.</param>
        /// <param name="useOldID">If true, OldID will be used as the cache key, else GUID will be used.</param>
        /// <param name="cachePath">full path of the cache file</param>
        public XMLCache(ILogger logger, bool useOldID, string cachePath)
        {
            this._cachePath = cachePath;
            this._logger = logger;
            this._useOldID = useOldID;

            // A missing file means a fresh run; _lastProcessed stays null and every item is
            // treated as unprocessed.
            if (File.Exists(this._cachePath))
            {
                try
                {
                    // loads the state of migration back from where it stopped.
                    using (var readerStream = File.Open(this._cachePath, FileMode.Open))
                    {
                        this._lastProcessed = DeserializeFromXML<Identifier>(readerStream);
                        if (this._lastProcessed == null)
                        {
                            throw new Exception("Invalid cache item. (failed to parse)");
                        }

                        this._logger.InfoForce(
                                "XMLCache: found valid cache file: [path: {0}][ID: {1}][MetaState: {2}][DataState: {3}]",
                                this._cachePath,
                                this._lastProcessed.ID,
                                this._lastProcessed.MetaArchived,
                                this._lastProcessed.DataArchived);
                    }
                }
                catch (Exception ex)
                {
                    // An unreadable cache is deleted so the run starts again from scratch instead
                    // of failing every time.
                    this._logger.ErrorFormat("XMLCache: failed to open cache, deleting cache. {0}[path: {1}]", ex.Message, this._cachePath);
                    File.Delete(this._cachePath);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>Saves the current object in the XML cache, or creates it if it does not exist.</summary>
        /// <param name="item">
        /// the DataItem instance that was executed upon to get the meta and/or data
        /// retrieved stage.
        /// </param>
        /// <param name="meta">The meta data retrieved state.</param>
        /// <param name="data">The data sub-stage retrieved state</param>
        /// <returns>Returns true if state is persistd into disk</returns>
        public bool Insert(DataItem item, bool meta, bool data)
        {
            if (item == null)
            {
                this._logger.Fatal("XMLCache::Insert: invalid argument supplied.");
                throw new ArgumentException();
            }

            try
            {
                // The whole file is rewritten each time, so it only ever holds the most recent
                // item.
                var temporaryCacheItem = new Identifier(item.ID.ToString(), item.OldID.ToString(), meta, data);
                SerializeToXML<Identifier>(temporaryCacheItem, this._cachePath);
                // The in-memory state is only replaced after the file write succeeds, keeping both
                // in step.
                this._lastProcessed = temporaryCacheItem;
            }
            catch (Exception ex)
            {
                this._logger.ErrorFormat("XMLCache:Insert: failed to create/update cache {0} [path: {1}]", ex.Message, this._cachePath);
                return false;
            }

            return true;
        }

        /// <summary>Updates the current chached item. this function can be called once inside the last accessed Identifier is set.</summary>
        /// <param name="data">The updated data state.</param>
        /// <returns>Returns true if cache persisted ok.</returns>
        public bool UpdateCurrentCached(bool data)
        {
            // Must follow a successful Insert or a loaded cache; there is nothing to update
            // otherwise.
            if (this._lastProcessed == null)
            {
                throw new Exception("BIG ERROR CACHE");
            }

            // The in-memory flag is changed even if the write below fails, so memory and file can
            // then differ.
            this._lastProcessed.DataArchived = data;
            try
            {
                SerializeToXML<Identifier>(this._lastProcessed, this._cachePath);
            }
            catch (Exception ex)
            {
                this._logger.ErrorFormat("XMLCache::UpdateCurrentCached: failed to create/update cache {0} [path: {1}]", ex.Message, this._cachePath);
                return false;
            }

            return true;
        }

        /// <summary>Loads the cached state and compares it with an existing fax, and return the state of said object. if no cache is found all the meta and data
        /// state will be set to false; However if a cache is foud, this will try to verify if the last ID added is less or equal to the
        /// tag in the supplied DataItem instance.</summary>
        /// <param name="item">The DataItem instance against which the cache is to be compared.</param>
        /// <param name="meta">if set to <c>true</c> [meta].</param>
        /// <param name="data">if set to <c>true</c> [data].</param>
        public void LoadCachedState(DataItem item, out bool meta, out bool data)
        {
            if (item == null)
            {
                this._logger.Fatal("XMLCache::LoadCachedState: invalid argument supplied.");
                throw new ArgumentException();
            }

            if (this._lastProcessed == null)
            {
                meta = false;
                data = false;
                this._logger.InfoForce("XMLCache::LoadCachedState: no cached items. ");
                return;
            }

            var cachedID = this._useOldID ? this._lastProcessed.OldID : this._lastProcessed.ID;
            var itemID = this._useOldID ? item.OldID.ToString() : item.ID.ToString();

            if (cachedID == null || itemID == null)
            {
                this._logger.InfoForce("XMLCache::LoadCachedState: invalid id(s).");
                meta = false;
                data = false;
                return;
            }

            // Old numeric IDs compare as numbers, GUIDs as strings.
            var compState = this._useOldID ? double.Parse(itemID).CompareTo(double.Parse(cachedID)) : string.Compare(itemID, cachedID);
            // Items at or below the cached ID reuse its flags, treating everything up to the last
            // saved item as done to the same stage.
            if (compState <= 0)
            {
                data = this._lastProcessed.DataArchived;
                meta = this._lastProcessed.MetaArchived;
                this._logger.InfoForce("XMLCache::LoadCachedState[Cached: {0}][Supplied: {1}]: CACHED [Meta {2}][Data: {3}].", cachedID, itemID, meta, data);
            }
            else
            {
                this._logger.InfoForce("XMLCache::LoadCachedState[Cached: {0}][Supplied: {1}]: Supplied Item ID  not in cached range.", cachedID, itemID);
                meta = false;
                data = false;
            }
        }

        /// <summary>Saves the current object in the XML cache, or creates it if it does not exist. This function processes the last item in the collection.</summary>
        /// <param name="items">The items.</param>
        /// <param name="meta">The meta data retrieved state.</param>
        /// <param name="data">The data sub-stage retrieved state</param>
        /// <returns>Returns true if state is persisted into disk.</returns>
        public bool Insert(DataItem[] items, bool meta, bool data)
        {
            if (items == null || items.Length <= 0)
            {
                this._logger.Fatal("XMLCache::Insert: invalid argument supplied.");
                throw new ArgumentException();
            }

            // Only the last item of the batch is stored, on the assumption the array is ordered
            // with the highest ID last.
            var item = items[items.Length - 1];

            if (item == null)
            {
                this._logger.Fatal("XMLCache:Insert: upper-bound data item is NULL.");
                throw new ArgumentException();
            }

            return this.Insert(item, meta, data);
        }

        /// <summary>Loads the cached state and compares it with an existing fax, by supplying an array of items this program will try to check if an cached item falls in the range
        /// of the array.</summary>
        /// <param name="items">The DataItem collection instance against which the cache is to be compared.</param>
        /// <param name="meta">The state of the meta data.</param>
        /// <param name="data">if set to the state of the data</param>
        public void LoadCachedState(DataItem[] items, out bool meta, out bool data)
        {
            if (items == null || items.Length <= 0)
            {
                this._logger.Fatal("XMLCache::LoadCachedState: invalid argument supplied.");
                throw new ArgumentException();
            }

            // The batch counts as cached when its last item falls at or below the cached ID.
            var item = items[items.Length - 1];

            if (item == null)
            {
                this._logger.Fatal("XMLCache:LoadCachedState: upper-bound data item is NULL.");
                throw new ArgumentException();
            }

            this.LoadCachedState(item, out meta, out data);
        }

        /// <summary>Returns the last ID processed succesfully.</summary>
        /// <returns>Returns the last ID processed succesfully; if data was not archived, 0 will be returned by default.</returns>
        public string GetLastProcessedID()
        {
            if (this._lastProcessed == null)
            {
                return "0";
            }

            // An item whose meta or data stage was not finished yields "0", so a resume starts
            // again from the beginning.
            if (this._lastProcessed.DataArchived && this._lastProcessed.MetaArchived)
            {
                if (!this._useOldID)
                {
                    return this._lastProcessed.ID;
                }
                
                return this._lastProcessed.OldID;
            }

            // return default
            return "0";
        }

        #endregion

        #region Methods

        /// <summary>The serialize to xml.</summary>
        /// <param name="dm">The dm.</param>
        /// <param name="path">The path.</param>
        /// <typeparam name="T">The generic Parameter</typeparam>
        private static void SerializeToXML<T>(T dm, string path)
        {
            XmlSerializer s = new XmlSerializer(typeof(T));
            // StreamWriter truncates and overwrites the file; an interruption mid-write can leave
            // a file the constructor will later discard.
            using (TextWriter w = new StreamWriter(path))
            {
                s.Serialize(w, dm);
                w.Close();
            }
        }

        /// <summary>The deserialize from xml.</summary>
        /// <param name="path">The path.</param>
        /// <typeparam name="T">The generic parameter</typeparam>
        /// <returns>Returns the generic parameter.</returns>
        private static T DeserializeFromXML<T>(Stream path)
        {
            T t;
            XmlSerializer s = new XmlSerializer(typeof(T));
            using (TextReader w = new StreamReader(path))
            {
                // DTDs are prohibited and no resolver is set, so the cache file cannot pull in
                // external entities.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                t = (T)s.Deserialize(XmlReader.Create(w, settings));
                w.Close();
            }

            return t;
        }

        #endregion
    }
}
