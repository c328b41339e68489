 using System;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using System.Xml.Serialization;

namespace LANDETRO.FM.ML.WSAPI.Base
{
    ////////////////////////////////////////////////////////////////////////
    // DBReceivedFax
    // Represents a Faxing job to forward.
    ////////////////////////////////////////////////////////////////////////
    [Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "ReceivedFax")]
    public class DBReceivedFax
    {
        /// <summary>
        /// The ID is left out of the XML so the serialized fax carries only its metadata and image
        /// file name, not the store's key.
        /// </summary>
        [XmlIgnore]
        public long ID
        {
            get;
            set;
        }

        public DateTime ReceivedTime
        {
            get;
            set;
        }

        public int Pages
        {
            get;
            set;
        }

        public DBFaxResolution Resolution
        {
            get;
            set;
        }

        public string RemoteID
        {
            get;
            set;
        }

        public string DTMF
        {
            get;
            set;
        }

        /// <summary>
        /// Recipients serialize as a "Users" element holding one "User" element per name, so
        /// renaming these changes the XML other readers expect.
        /// </summary>
        [XmlArray("Users")]
        [XmlArrayItem(ElementName = "User")]
        public string[] Recipients
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized as "FaxFile", not the property name, so the XML element name stays fixed if
        /// this property is renamed.
        /// </summary>
        [XmlElement(ElementName = "FaxFile")]
        public string ImageFileName
        {
            get;
            set;
        }
    }
    /// <summary>
    /// The numeric values are explicit, so High stays 0 and Low stays 1 wherever the value is
    /// stored as a number.
    /// </summary>
    public enum DBFaxResolution
    {
        High = 0,
        Low = 1
    }
    /// <summary>
    /// Interface containing the methods to manipulate the fax data. 
    /// </summary>
    public interface IDBReceiveFaxes
    {
        bool SaveReceivedFax(DBReceivedFax FaxMetaData);

        bool AddUser(string username);

        bool DeleteUserData(string username, out DBReceivedFax[] deletedfaxes);

        /// <summary>
        /// When usepaging is false, pagesize has no role in the signature beyond being passed
        /// along.
        /// </summary>
        bool GetAllFaxesForUser(string username, out DBReceivedFax[] faxes, bool usepaging, int pagesize);

        bool GetNextFaxForUser(string username, NextFaxSearchCriteria criteria, string value, out DBReceivedFax resultfax);

        bool DeleteFax(string username, long FaxID, bool deleteimage);
        

        /// <summary>
        /// Passing NotificationStatus.All is the only way to get faxes regardless of warning state;
        /// the other values filter to that state.
        /// </summary>
        bool GetFaxesOlderThanDate(DateTime date,NotificationStatus notification, out DBReceivedFax[] faxes);

        bool setFaxesNotificationStatus(DBReceivedFax[] faxes, NotificationStatus status);
    }

    public enum NextFaxSearchCriteria
    {
        /// <summary>
        /// The explicit values let criteria be stored or passed as numbers without shifting when
        /// members are added.
        /// </summary>
        None        =0,
        DTMF        =1,
        RemoteID    =2
    }
    /// <summary>
    /// Enumerator to indicate the Notification status of the fax
    /// </summary>
    /// <remarks>
    /// 1)User can acknowledge a fax, (which sets the NotificationSent value to true). In this case, user will never receive a warning notification.
    /// 2)User can do nothing and wait for the Deletion status, in which case, if the EmailSendNotification is configured to be sent(either to sender or receiver or both, personalize it ... ),
    ///   the user(s) will receive a notification that the fax has been deleted.
    /// 3)User can do nothing and wait for the "WarningPeriod" to expire and then receive an email
    ///   notifying that his/her file will be deleted after certain days,users can then acknowledge it, and won't be deleted.
    /// </remarks>
    public enum NotificationStatus
    {
        NoNotification        = 0, // No Warning Notification sent.
        ExpiringWarningSent   = 1, // Warning Notification Sent.
        /// <summary>
        /// Marks a search value only, not a state a fax is stored with.
        /// </summary>
        All                   = 2  // All, use with NextFaxSearch only.
    }
}
