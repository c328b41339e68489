namespace LANDETRO.FM.ML.WSAPI.FMDataContract
{
    /// <summary>
    /// Identifies one fax created by SendFax, pairing the recipient with the FaxUID that
    /// GetSendingFaxStatusUpdates and DeleteFax take. The "DorneNix" namespace is part of the wire
    /// contract, so client and server must use the same string or members will not bind.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class FaxJobID : object
    {
        
        private string RecipientField;
        
        private long FaxUIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Recipient
        {
            get
            {
                return this.RecipientField;
            }
            set
            {
                this.RecipientField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FaxUID
        {
            get
            {
                return this.FaxUIDField;
            }
            set
            {
                this.FaxUIDField = value;
            }
        }
    }
    
    /// <summary>
    /// Identifies one SMS job returned by SendSMS. It has the same shape as FaxJobID, but the
    /// member is named UID, so the two types do not serialize the same way and cannot be swapped.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class JobID : object
    {
        
        private string RecipientField;
        
        private long UIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Recipient
        {
            get
            {
                return this.RecipientField;
            }
            set
            {
                this.RecipientField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long UID
        {
            get
            {
                return this.UIDField;
            }
            set
            {
                this.UIDField = value;
            }
        }
    }
    
    /// <summary>
    /// Progress snapshot for one sent fax. CurrentTransmissionPage and TotalPages are plain ints
    /// with no check between them, so a caller working out a percentage must handle TotalPages
    /// being zero.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class FaxSendingStatus : object
    {
        
        private long FaxUIDField;
        
        private string RemoteIDField;
        
        private int CurrentTransmissionPageField;
        
        private int TotalPagesField;
        
        /// <summary>
        /// A new instance defaults to Pending (0), the first enum member, until the server fills in
        /// a status.
        /// </summary>
        private SendingStatus StatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FaxUID
        {
            get
            {
                return this.FaxUIDField;
            }
            set
            {
                this.FaxUIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RemoteID
        {
            get
            {
                return this.RemoteIDField;
            }
            set
            {
                this.RemoteIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CurrentTransmissionPage
        {
            get
            {
                return this.CurrentTransmissionPageField;
            }
            set
            {
                this.CurrentTransmissionPageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TotalPages
        {
            get
            {
                return this.TotalPagesField;
            }
            set
            {
                this.TotalPagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SendingStatus Status
        {
            get
            {
                return this.StatusField;
            }
            set
            {
                this.StatusField = value;
            }
        }
    }
    
    /// <summary>
    /// A named file sent inline as a byte array. The whole file goes into a single message, so
    /// large files are limited by the binding's message size quotas.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class FileData : object
    {
        
        private string FilenameField;
        
        private byte[] DataField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Filename
        {
            get
            {
                return this.FilenameField;
            }
            set
            {
                this.FilenameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Data
        {
            get
            {
                return this.DataField;
            }
            set
            {
                this.DataField = value;
            }
        }
    }
    
    /// <summary>
    /// Credentials sent with every operation. Email and Password are IsRequired, so serializing or
    /// deserializing fails if either member is absent. ApplicationID is optional.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class FMUser : object
    {
        
        private string EmailField;
        
        private string PasswordField;
        
        private string ApplicationIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Email
        {
            get
            {
                return this.EmailField;
            }
            set
            {
                this.EmailField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Password
        {
            get
            {
                return this.PasswordField;
            }
            set
            {
                this.PasswordField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApplicationID
        {
            get
            {
                return this.ApplicationIDField;
            }
            set
            {
                this.ApplicationIDField = value;
            }
        }
    }
    
    /// <summary>
    /// Account details returned by getAuthenticatedUserAccount. Every member is optional, so any of
    /// them may be null after deserialization.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class FMUserDetails : object
    {
        
        private string FullNameField;
        
        private string DepartmentField;
        
        private string EmailField;
        
        private string CompanyField;
        
        private string TelephoneNumberField;
        
        private string FaxNumberField;
        
        private string MobileNumberField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FullName
        {
            get
            {
                return this.FullNameField;
            }
            set
            {
                this.FullNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Department
        {
            get
            {
                return this.DepartmentField;
            }
            set
            {
                this.DepartmentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Email
        {
            get
            {
                return this.EmailField;
            }
            set
            {
                this.EmailField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Company
        {
            get
            {
                return this.CompanyField;
            }
            set
            {
                this.CompanyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TelephoneNumber
        {
            get
            {
                return this.TelephoneNumberField;
            }
            set
            {
                this.TelephoneNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FaxNumber
        {
            get
            {
                return this.FaxNumberField;
            }
            set
            {
                this.FaxNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MobileNumber
        {
            get
            {
                return this.MobileNumberField;
            }
            set
            {
                this.MobileNumberField = value;
            }
        }
    }
    
    /// <summary>
    /// Options for one outgoing fax: body, attachments, scheduling, line choice and presentation.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class MessageDetails : object
    {
        
        private string SubjectField;
        
        private System.DateTime ScheduleField;
        
        private FaxPriority PriorityField;
        
        private string BillingCodeField;
        
        private FaxResolution ResolutionField;
        
        private string CoverpageField;
        
        private string FrontCoverNoteField;
        
        private FaxLineType UseFaxLineField;
        
        private int FaxLineField;
        
        private string HeaderField;
        
        private string TextAPIField;
        
        private FileData MessageBodyFileField;
        
        private System.Collections.Generic.List<FileData> AttachmentsField;
        
        /// <summary>
        /// The constructor runs only when a client creates the object in code.
        /// DataContractSerializer does not call constructors, so on the receiving side an omitted
        /// FaxLine becomes 0, not -1.
        /// </summary>
        public MessageDetails()
        {
            // -1 is the default line number and sets it apart from 0. It goes out with the message
            // unless the caller replaces it.
            this.FaxLineField = -1;
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Subject
        {
            get
            {
                return this.SubjectField;
            }
            set
            {
                this.SubjectField = value;
            }
        }
        
        /// <summary>
        /// Schedule is a non-nullable DateTime, so leaving it unset sends DateTime.MinValue rather
        /// than omitting the member.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Schedule
        {
            get
            {
                return this.ScheduleField;
            }
            set
            {
                this.ScheduleField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FaxPriority Priority
        {
            get
            {
                return this.PriorityField;
            }
            set
            {
                this.PriorityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BillingCode
        {
            get
            {
                return this.BillingCodeField;
            }
            set
            {
                this.BillingCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FaxResolution Resolution
        {
            get
            {
                return this.ResolutionField;
            }
            set
            {
                this.ResolutionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Coverpage
        {
            get
            {
                return this.CoverpageField;
            }
            set
            {
                this.CoverpageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FrontCoverNote
        {
            get
            {
                return this.FrontCoverNoteField;
            }
            set
            {
                this.FrontCoverNoteField = value;
            }
        }
        
        /// <summary>
        /// UseFaxLine defaults to None (0). FaxLine is a separate int that holds the line number to
        /// use.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FaxLineType UseFaxLine
        {
            get
            {
                return this.UseFaxLineField;
            }
            set
            {
                this.UseFaxLineField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FaxLine
        {
            get
            {
                return this.FaxLineField;
            }
            set
            {
                this.FaxLineField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Header
        {
            get
            {
                return this.HeaderField;
            }
            set
            {
                this.HeaderField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TextAPI
        {
            get
            {
                return this.TextAPIField;
            }
            set
            {
                this.TextAPIField = value;
            }
        }
        
        /// <summary>
        /// MessageBodyFile and Attachments are both optional here. NoBodyOrAttachmentFile is the
        /// FMResult member named for a fax that has neither.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FileData MessageBodyFile
        {
            get
            {
                return this.MessageBodyFileField;
            }
            set
            {
                this.MessageBodyFileField = value;
            }
        }
        
        /// <summary>
        /// The list is never created by this class, so it stays null unless the caller assigns one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<FileData> Attachments
        {
            get
            {
                return this.AttachmentsField;
            }
            set
            {
                this.AttachmentsField = value;
            }
        }
    }
    
    /// <summary>
    /// Metadata for one received fax, returned alone by GetNextFax or GetNextFaxByCriteria, or as
    /// an array by CheckForUnreadFaxes.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class ReceivedFaxDetails : object
    {
        
        private string UserField;
        
        private long FaxUIDField;
        
        private System.DateTime WhenReceivedField;
        
        private int NosPagesField;
        
        private FaxResolution ResolutionField;
        
        private string RemoteIDField;
        
        private string DTMF_DIDField;
        
        /// <summary>
        /// User has no DataMember attribute, so it is never serialized. It is null on any instance
        /// that came over the wire.
        /// </summary>
        public string User
        {
            get
            {
                return this.UserField;
            }
            set
            {
                this.UserField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FaxUID
        {
            get
            {
                return this.FaxUIDField;
            }
            set
            {
                this.FaxUIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime WhenReceived
        {
            get
            {
                return this.WhenReceivedField;
            }
            set
            {
                this.WhenReceivedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NosPages
        {
            get
            {
                return this.NosPagesField;
            }
            set
            {
                this.NosPagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FaxResolution Resolution
        {
            get
            {
                return this.ResolutionField;
            }
            set
            {
                this.ResolutionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RemoteID
        {
            get
            {
                return this.RemoteIDField;
            }
            set
            {
                this.RemoteIDField = value;
            }
        }
        
        /// <summary>
        /// DTMF_DID is the value matched when GetNextFaxByCriteria is called with
        /// SearchCriteria.DTMF. RemoteID is matched for SearchCriteria.RemoteID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DTMF_DID
        {
            get
            {
                return this.DTMF_DIDField;
            }
            set
            {
                this.DTMF_DIDField = value;
            }
        }
    }
    
    /// <summary>
    /// Content and line selection for one outgoing SMS.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class SMSMessageDetails : object
    {
        
        private string MessageContentField;
        
        private string LineField;
        
        private bool DemandLineField;
        
        public SMSMessageDetails()
        {
            // Sets the field explicitly to its default. Deserialized instances get false as well,
            // because the constructor is skipped and a bool defaults to false.
            this.DemandLineField = false;
        }
        
        /// <summary>
        /// Required on the wire. Even so, the server has a separate NoSMSBody result, so a present
        /// but empty value can still be rejected.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string MessageContent
        {
            get
            {
                return this.MessageContentField;
            }
            set
            {
                this.MessageContentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Line
        {
            get
            {
                return this.LineField;
            }
            set
            {
                this.LineField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool DemandLine
        {
            get
            {
                return this.DemandLineField;
            }
            set
            {
                this.DemandLineField = value;
            }
        }
    }
    
    /// <summary>
    /// Sender or recipient entry used by SendFax and SendSMS. Only Email is IsRequired, so every
    /// recipient must carry an Email member even when only FaxNumber or SMSNumber is used.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public class UserDetails : object
    {
        
        private string FirstNameField;
        
        private string LastNameField;
        
        private string CompanyField;
        
        private string DepartmentField;
        
        private string PhoneNumberField;
        
        private string FaxNumberField;
        
        private string SMSNumberField;
        
        private string EmailField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName
        {
            get
            {
                return this.FirstNameField;
            }
            set
            {
                this.FirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName
        {
            get
            {
                return this.LastNameField;
            }
            set
            {
                this.LastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Company
        {
            get
            {
                return this.CompanyField;
            }
            set
            {
                this.CompanyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Department
        {
            get
            {
                return this.DepartmentField;
            }
            set
            {
                this.DepartmentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PhoneNumber
        {
            get
            {
                return this.PhoneNumberField;
            }
            set
            {
                this.PhoneNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FaxNumber
        {
            get
            {
                return this.FaxNumberField;
            }
            set
            {
                this.FaxNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SMSNumber
        {
            get
            {
                return this.SMSNumberField;
            }
            set
            {
                this.SMSNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Email
        {
            get
            {
                return this.EmailField;
            }
            set
            {
                this.EmailField = value;
            }
        }
    }
    
    /// <summary>
    /// Enum values travel by member name, not by number. Renaming a member breaks existing clients,
    /// and an unknown name fails deserialization.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public enum FaxLineType
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FaxLine = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DemandLine = 2,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public enum FaxPriority
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Low = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        High = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VeryHigh = 4,
    }
    
    /// <summary>
    /// High is 1 and Normal is 2, so the numeric order does not follow the quality order. Compare
    /// by member, not by value.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public enum FaxResolution
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotSet = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        High = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 2,
    }
    
    /// <summary>
    /// Every operation returns one of these instead of throwing for business failures. Out
    /// parameters should be read only when the result is Success.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public enum FMResult
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failure = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserNotValid = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DBError = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FaxImageNotFound = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSender = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoRecipients = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidFax = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FileDataError = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoBodyOrAttachmentFile = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoFaxNumber = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InitError = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSenderEmail = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoFaxFound = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSMSBody = 14,
    }
    
    /// <summary>
    /// Selects which ReceivedFaxDetails field the criteriavalue in GetNextFaxByCriteria is matched
    /// against.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public enum SearchCriteria
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoteID = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DTMF = 1,
    }
    
    /// <summary>
    /// Covers both progress states and terminal error reasons, so a poller must treat Sent, Done,
    /// Failed, Cancelled and the error members as final rather than waiting on Done alone.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="DorneNix")]
    public enum SendingStatus
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pending = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sent = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Queued = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sending = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Done = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Requeued = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConvertingAttachment = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Preparing = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotDorneNixUser = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoRecipients = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidFaxNumber = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidDemandLine = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidBillingCode = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CoverPageError = 15,
    }
}
