using System;
using System.Collections.Generic;
using System.ServiceModel;
using LANDETRO.Common.WCF.Base;
using System.Collections.Specialized;
using System.Runtime.Serialization;


namespace LANDETRO.DorneNix.Plugins.Mailer.Base
{
    [ServiceContract]
    public interface IMailer : IServiceBaseCommon, IDisposable
    {

        [FaultContract(typeof(Exception))]
        [OperationContract]
        bool SendEmail(string templateName, StringDictionary tags, List<Attachment> attachments=null);

    }


    /// <summary>
    /// Both members must stay data members, or they drop out of serialization and arrive unset at
    /// the service.
    /// </summary>
    [DataContract]
    public class Attachment
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }

}
