namespace LANDETRO.DorneNix.WebServiceWrapper.Models
{
    /// <summary>
    /// The numbers are fixed because service results are cast into this enum by number. Values 0 to
    /// 14 and 299 to 500 must not be renumbered.
    /// </summary>
    public enum ErrorCode
    {
        NoAttachment = 299,
        Success = 0,
        Failure = 1,
        UserNotValid = 2,
        DBError = 3,
        FaxImageNotFound = 4,
        NoSender = 5,
        NoRecipients = 6,
        InvalidFax = 7,
        FileDataError = 8,
        NoBodyOrAttachmentFile = 9,
        NoFaxNumber = 10,
        InitError = 11,
        NoSenderEmail = 12,
        NoFaxFound = 13,
        NoSMSBody = 14,
        InvalidRecipients = 300,
        InvalidScheduleDate = 301,
        InvalidCredentials = 401, 
        SystemError = 500
    }
    /// <summary>
    /// Several names share a value, such as DOC and DOCX. These are aliases, so ToString may give
    /// either name.
    /// </summary>
    public enum FaxFileType
    {
        TIFF = 1,
        MHT = 112,
        DOC = 100,
        DOCX = 100,
        PDF = 101,
        RTF = 102,
        XLS = 103,
        XlSX = 103,
        PPT = 104,
        PPTX = 104,
        TXT = 105,
        VSD = 106,
        VSDX = 106,
        GIF = 107,
        JPG = 108,
        JPEG = 108,
    }
    public enum FaxSchedule
    {
        Immediate = 1,
        Scheduled = 2
    }
   
}
