using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;

using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.AS;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Other;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination
{
    /// <summary>
    /// This wraps one XML element of an envelope document. Its archive state is rebuilt into a
    /// child archive_state element each time it is saved.
    /// </summary>
    public class Section
    {
        #region Properties

        public Envelope Parent
        {
            get { return _parent; }
        }

        public DataItem Data { get; set; }

        public Dictionary<EnumDataStoreType, ArchiveState> ArchivedList { get; set; }
        public List<BaseFaxAttachment> ReferencedItems { get; set; }

        #endregion

        #region Variables

        private readonly XElement _element;
        private readonly Envelope _parent;
        #endregion


        #region Constructors / Destructors

        public Section(Envelope parent, XElement element)
        {
            if ((parent == null) || (element == null))
                throw new System.ArgumentNullException();

            ReferencedItems = new List<BaseFaxAttachment>();
            ArchivedList = new Dictionary<EnumDataStoreType, ArchiveState>();

            _parent = parent;
            _element = element;
        }

        #endregion
        #region Member functions

        /// <summary>
        /// 
        /// Called when any change to the archive state has been made, and to save this information.
        /// </summary>
        public void SaveStatusChanges()
        {
            try
            {

                // The old archive_state is removed before the new one is written, so there is
                // never more than one.
                XElement archivedState = _element.Element("archive_state");
                if (null != archivedState)
                {
                    archivedState.Remove();
                }

                // The writer appends under _element and must be disposed before SaveDocument, so
                // that the new element is complete when the document is saved.
                using (XmlWriter w = _element.CreateWriter())
                {

                    w.WriteStartElement("archive_state");

                    foreach (KeyValuePair<EnumDataStoreType, ArchiveState> state in ArchivedList)
                    {
                        w.WriteStartElement(state.Key.ToString());

                        w.WriteStartAttribute("metadata");
                        w.WriteString(state.Value.MetaData ? "true" : "false");
                        w.WriteEndAttribute();

                        w.WriteStartAttribute("data");
                        w.WriteString(state.Value.Data ? "true" : "false");
                        w.WriteEndAttribute();

                        w.WriteEndElement();
                    }

                }

                Parent.SaveDocument();
            }
            catch(Exception e) {
                // Save failures are logged but not thrown. The in-memory state and the file can
                // then differ.
                Logger.Instance.Fatal("Section[{0}]::SaveStatusChanges: failed save state changes, BIG PROBLEM!!", Parent.FileName, e.ToString());
            }
        }


        // evaluate the state of the archive for all datastores, when the meta and 
        // data are set for all destinations, return true.
        /// <summary>
        /// 
        /// Evaluate the meta and data fields of all supported datastore types for this archive item,
        /// only when those items are true will the file be deleted.
        /// 
        /// </summary>
        /// <returns>True when the file can be deleted, false when one of the fields state prevents us from doing so.</returns>
        public bool CanDelete()
        {
            bool canDelete = true;

            // An empty ArchivedList returns true, so a section with no datastore entries counts as
            // deletable.
            foreach (KeyValuePair<EnumDataStoreType, ArchiveState> pair in ArchivedList)
            {

                if (pair.Value.Data == false || pair.Value.MetaData == false)
                {
                    Logger.Instance.InfoFormat("Section[{0}]::CanDelete: cannot be closed as ArchiveState does not satisfy conditions. [DataStore: {1}][MetaData: {2}][Data: {3}]", Parent.FileName, pair.Key, pair.Value.MetaData == true ? "true" : "false", pair.Value.Data == true ? "true" : "false");
                    canDelete = false;
                    break;
                }

            }

            return canDelete;

        }

        #endregion

    }
}
