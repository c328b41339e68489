namespace LANDETRO.FM.ML.WSAPI.Base
{
    public interface IEmailNotifications
    {
                bool Init();

        /// <summary>
        /// The single-fax and array overloads name the day count differently; both pass a number of
        /// days.
        /// </summary>
        bool SendWarningNotificationFaxTILExpiring(DBReceivedFax fax,int DeletedAfterXDays);

        bool SendWarningNotificationFaxTILExpiring(DBReceivedFax[] faxes,int moveAwayDays);

        bool SendFaxDeletedNotification(DBReceivedFax fax);

        bool SendFaxDeletedNotification(DBReceivedFax[] faxes, string retentionPath, int moveAwayDays);
        
    }
}
