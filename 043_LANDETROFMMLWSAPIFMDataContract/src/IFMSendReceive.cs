namespace LANDETRO.FM.ML.WSAPI.FMDataContract
{
    using System;
    using System.ServiceModel;
    
    
    /// <summary>
    /// The known type lets List&lt;string&gt; values be carried where the declared contract type
    /// does not name it.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="DorneNix")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Collections.Generic.List<string>))]
    public interface IFMSendReceive
    {
        
        /// <summary>
        /// Returns one FaxJobID per created fax. Keep the FaxUID values, because status polling and
        /// deletion take a FaxUID.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/SendFax", ReplyAction="DorneNix/IFMSendReceive/SendFaxResponse")]
        FMResult SendFax(FMUser user, UserDetails senderdetails, System.Collections.Generic.List<UserDetails> recipients, MessageDetails messagedetails, out FaxJobID[] faxjobids);
        
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/GetSendingFaxStatusUpdates", ReplyAction="DorneNix/IFMSendReceive/GetSendingFaxStatusUpdatesResponse")]
        FMResult GetSendingFaxStatusUpdates(FMUser user, long FaxUID, out FaxSendingStatus FaxStatus);
        
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/CheckForUnreadFaxes", ReplyAction="DorneNix/IFMSendReceive/CheckForUnreadFaxesResponse")]
        FMResult CheckForUnreadFaxes(FMUser user, out ReceivedFaxDetails[] receivedfaxes);
        
        /// <summary>
        /// Returns the metadata and the image together as two out parameters. NoFaxFound is the
        /// FMResult member for when nothing is waiting.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/GetNextFax", ReplyAction="DorneNix/IFMSendReceive/GetNextFaxResponse")]
        FMResult GetNextFax(FMUser user, out ReceivedFaxDetails faxdetails, out FileData fax);
        
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/GetNextFaxByCriteria", ReplyAction="DorneNix/IFMSendReceive/GetNextFaxByCriteriaResponse")]
        FMResult GetNextFaxByCriteria(FMUser user, SearchCriteria criteria, string criteriavalue, out ReceivedFaxDetails faxdetails, out FileData fax);
        
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/DeleteFax", ReplyAction="DorneNix/IFMSendReceive/DeleteFaxResponse")]
        FMResult DeleteFax(FMUser user, long FaxUID);
        
        /// <summary>
        /// The Action strings must match the server exactly, including the lowercase "get" in this
        /// operation's name.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSendReceive/getAuthenticatedUserAccount", ReplyAction="DorneNix/IFMSendReceive/getAuthenticatedUserAccountResponse")]
        FMResult getAuthenticatedUserAccount(FMUser user, out FMUserDetails details);
    }
}
