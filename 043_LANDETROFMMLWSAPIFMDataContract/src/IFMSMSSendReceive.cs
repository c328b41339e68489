namespace LANDETRO.FM.ML.WSAPI.FMDataContract
{
    using System;
    using System.ServiceModel;
    
    
    /// <summary>
    /// SMS counterpart of IFMSendReceive. It uses the same FMUser and UserDetails contracts.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="DorneNix")]
    public interface IFMSMSSendReceive
    {
        
        /// <summary>
        /// Returns one JobID per created job through the jobids out parameter. That array is
        /// meaningful only when the result is Success.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="DorneNix/IFMSMSSendReceive/SendSMS", ReplyAction="DorneNix/IFMSMSSendReceive/SendSMSResponse")]
        FMResult SendSMS(FMUser user, UserDetails senderdetails, System.Collections.Generic.List<UserDetails> recipients, SMSMessageDetails messagedetails, out JobID[] jobids);
    }
}
