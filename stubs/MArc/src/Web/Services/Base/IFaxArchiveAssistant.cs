// Stand-in for the maker's archiver web service (MArc), not the real thing: the contract of its fax archive
// assistant, which the archiver connection of the fax server calls at <url>/_services/FaxArchiveAssistant.svc.
using System.ServiceModel;

namespace MArc.Web.Services.Base
{
    /// <summary>
    /// Takes e-mails into the archive. A client shakes hands first, then uploads each message in chunks
    /// (UploadEmailChunk) and hands the uploaded message over by reference (UploadEmails).
    /// </summary>
    [ServiceContract]
    public interface IFaxArchiveAssistant
    {
        /// <summary>
        /// Checks the credentials and opens a session.
        /// </summary>
        /// <param name="credentials">The archive account.</param>
        /// <returns>The session token and the upload settings (chunk size, encoding).</returns>
        /// <exception cref="FaultException">The credentials are wrong.</exception>
        [OperationContract]
        FaxArchiveAssistantInitData PerformHandShaking(Credentials credentials);

        /// <summary>
        /// Stores one chunk of an e-mail.
        /// </summary>
        /// <param name="content">The chunk's bytes.</param>
        /// <param name="part">The chunk's number, from 0.</param>
        /// <param name="guid">The upload's id: null for the first chunk, which receives a new id; the same id for
        /// the chunks after it.</param>
        /// <param name="token">The credentials with the handshake's token.</param>
        /// <returns>ReturnCode.OK when the chunk was stored.</returns>
        [OperationContract]
        ReturnResult UploadEmailChunk(byte[] content, int part, ref string guid, Tokenized token);

        /// <summary>
        /// Takes the given e-mails into the archive.
        /// </summary>
        /// <param name="emails">The e-mails; an EmailDataByRefernce names an upload made with UploadEmailChunk.</param>
        /// <param name="token">The credentials with the handshake's token.</param>
        /// <returns>The e-mails that were not taken, empty when all were.</returns>
        [OperationContract]
        NotUploadedEmail[] UploadEmails(EmailData[] emails, Tokenized token);
    }
}
