// Stand-in for the maker's archiver web service (MArc), not the real thing: its fax archive assistant.
// It knows one account (the user name and password its host was started with). A handshake with that account
// gets a new token; chunks are kept under <store>/.parts/<upload id>/<part>, and an upload handed over with
// UploadEmails is joined (decoded when the handshake asked for encoding) into <store>/<upload id>.eml.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using MArc.Utilities;
using MArc.Web.Services.Base;

namespace MArc.StandIn
{
    /// <summary>
    /// Stores the e-mails uploaded to it as .eml files in its store folder.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class FaxArchiveAssistant : IFaxArchiveAssistant
    {
        private readonly object sync = new object();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly string storeFolder;
        private readonly string userName;
        private readonly string password;
        private readonly int chunkSize;
        private readonly bool encode;

        /// <summary>
        /// A service for one account.
        /// </summary>
        /// <param name="storeFolder">Where the e-mails are stored.</param>
        /// <param name="userName">The account's user name.</param>
        /// <param name="password">The account's password.</param>
        /// <param name="chunkSize">The chunk size given to clients, in bytes.</param>
        /// <param name="encode">Whether clients are to send the messages encoded.</param>
        public FaxArchiveAssistant(string storeFolder, string userName, string password, int chunkSize, bool encode)
        {
            this.storeFolder = storeFolder;
            this.userName = userName;
            this.password = password;
            this.chunkSize = chunkSize;
            this.encode = encode;
            Directory.CreateDirectory(Path.Combine(storeFolder, ".parts"));
        }

        /// <summary>
        /// Gives a new token for the account's credentials; other credentials get a fault.
        /// </summary>
        public FaxArchiveAssistantInitData PerformHandShaking(Credentials credentials)
        {
            if (credentials == null || credentials.Username != userName || credentials.Password != password)
            {
                Console.WriteLine("Handshake refused for [{0}]", credentials == null ? null : credentials.Username);
                throw new FaultException("Invalid user name or password.");
            }

            string token = Guid.NewGuid().ToString("N");
            lock (sync)
            {
                tokens.Add(token);
            }
            Console.WriteLine("Handshake for [{0}]: token {1}", credentials.Username, token);
            return new FaxArchiveAssistantInitData { TokenID = token, BytesThresholdForChunking = chunkSize, EncodeMessages = encode };
        }

        /// <summary>
        /// Keeps the chunk under its upload id; the first chunk (no id) starts a new upload.
        /// </summary>
        public ReturnResult UploadEmailChunk(byte[] content, int part, ref string guid, Tokenized token)
        {
            if (!IsValid(token))
            {
                return Result(ReturnCode.AccessDenied, "Invalid token.");
            }

            Guid id;
            if (guid == null)
            {
                id = Guid.NewGuid();
                Directory.CreateDirectory(PartsFolder(id));
                guid = id.ToString("N");
            }
            else if (!Guid.TryParse(guid, out id) || !Directory.Exists(PartsFolder(id)))
            {
                return Result(ReturnCode.InvalidUpload, "Unknown upload " + guid);
            }

            try
            {
                File.WriteAllBytes(Path.Combine(PartsFolder(id), part.ToString()), content ?? new byte[0]);
            }
            catch (Exception ex)
            {
                return Result(ReturnCode.Error, ex.Message);
            }
            Console.WriteLine("Upload {0}: part {1}, {2} bytes", guid, part, content == null ? 0 : content.Length);
            return Result(ReturnCode.OK, string.Empty);
        }

        /// <summary>
        /// Joins each upload named by reference into an .eml file; an upload with missing chunks is not taken.
        /// </summary>
        public NotUploadedEmail[] UploadEmails(EmailData[] emails, Tokenized token)
        {
            List<NotUploadedEmail> notUploaded = new List<NotUploadedEmail>();
            foreach (EmailData email in emails ?? new EmailData[0])
            {
                EmailDataByRefernce reference = email as EmailDataByRefernce;
                string msgId = reference == null ? null : reference.Guid;
                ReturnResult result = IsValid(token)
                    ? Store(reference)
                    : Result(ReturnCode.AccessDenied, "Invalid token.");
                if (result.ReturnCode != ReturnCode.OK)
                {
                    Console.WriteLine("Upload {0} not taken: {1}", msgId, result.ReturnMsg);
                    notUploaded.Add(new NotUploadedEmail { MsgId = msgId, ReturnCode = result.ReturnCode, ReturnMsg = result.ReturnMsg });
                }
            }
            return notUploaded.ToArray();
        }

        /// <summary>
        /// Joins the chunks of the upload into &lt;store&gt;/&lt;upload id&gt;.eml and drops the chunks.
        /// </summary>
        private ReturnResult Store(EmailDataByRefernce reference)
        {
            Guid id;
            if (reference == null || reference.Guid == null || !Guid.TryParse(reference.Guid, out id) || !Directory.Exists(PartsFolder(id)))
            {
                return Result(ReturnCode.InvalidUpload, "Unknown upload.");
            }

            try
            {
                MemoryStream joined = new MemoryStream();
                for (int part = 0; part < reference.TotalParts; part++)
                {
                    string partFile = Path.Combine(PartsFolder(id), part.ToString());
                    if (!File.Exists(partFile))
                    {
                        return Result(ReturnCode.InvalidUpload, string.Format("Part {0} of {1} is missing.", part, reference.TotalParts));
                    }
                    byte[] data = File.ReadAllBytes(partFile);
                    joined.Write(data, 0, data.Length);
                }

                byte[] message = encode ? ENStream.Decode(joined.ToArray()) : joined.ToArray();
                string file = Path.Combine(storeFolder, id.ToString("N") + ".eml");
                File.WriteAllBytes(file, message);
                Directory.Delete(PartsFolder(id), true);
                Console.WriteLine("Stored {0} ({1} bytes)", file, message.Length);
                return Result(ReturnCode.OK, string.Empty);
            }
            catch (Exception ex)
            {
                return Result(ReturnCode.Error, ex.Message);
            }
        }

        private bool IsValid(Tokenized token)
        {
            lock (sync)
            {
                return token != null && token.TokenID != null && tokens.Contains(token.TokenID)
                    && token.Username == userName && token.Password == password;
            }
        }

        private string PartsFolder(Guid id)
        {
            return Path.Combine(storeFolder, ".parts", id.ToString("N"));
        }

        private static ReturnResult Result(ReturnCode code, string message)
        {
            return new ReturnResult { ReturnCode = code, ReturnMsg = message };
        }
    }
}
