using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.Utilities
{
    /// <summary>
    /// An e-mail made from an .eml template. The template is a complete message in UTF-8 text:
    /// header lines (To, From, Subject, ...), an empty line, then the body. Each placeholder
    /// [name] in it is replaced by the value of the key name (matched case-insensitively, as
    /// StringDictionary keeps its keys); a placeholder without a value stays as it is. The result
    /// is a MIME message: the template's headers plus MIME-Version, and, when there are
    /// attachments, a multipart/mixed body whose first part is the template's body and whose other
    /// parts are the attachments in base64.
    /// </summary>
    public class MailMessage
    {
        #region Fields

        private static readonly ILogger _log = LogManager.GetLogger("Utilities.MailMessage");

        private readonly string templateFolder;
        private readonly string pickupFolder;
        private readonly List<Attachment> attachments = new List<Attachment>();
        private string text;

        #endregion

        #region Constructors

        /// <summary>
        /// A message that Queue drops into the pickup folder, where the fax server's mailer sends
        /// it.
        /// </summary>
        /// <param name="templateFolder">The folder of the .eml templates.</param>
        /// <param name="pickupFolder">The mail pickup folder.</param>
        public MailMessage(string templateFolder, string pickupFolder)
        {
            this.templateFolder = templateFolder;
            this.pickupFolder = pickupFolder;
        }

        /// <summary>
        /// A message that is only read back through GetEmail.
        /// </summary>
        /// <param name="templateFolder">The folder of the .eml templates.</param>
        public MailMessage(string templateFolder)
            : this(templateFolder, null)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the template and fills in its placeholders.
        /// </summary>
        /// <param name="template">The template's file name in the template folder, e.g. "notification.eml".</param>
        /// <param name="values">Placeholder name to value.</param>
        public void Prepare(string template, StringDictionary values)
        {
            string content = File.ReadAllText(Path.Combine(templateFolder, template));
            text = Regex.Replace(content, @"\[([^\[\]\r\n]+)\]",
                match => values.ContainsKey(match.Groups[1].Value) ? values[match.Groups[1].Value] : match.Value);
        }

        /// <summary>
        /// Attaches the first size bytes of data under the given file name.
        /// </summary>
        /// <param name="name">The file name shown in the mail.</param>
        /// <param name="data">The content.</param>
        /// <param name="size">How many bytes of data to attach.</param>
        public void AddAttachment(string name, byte[] data, int size)
        {
            attachments.Add(new Attachment { Name = name, Data = data, Size = size });
        }

        /// <summary>
        /// Writes the message as a new .eml file into the pickup folder. It is written under a
        /// temporary name first, so the mailer never sees a partly written file.
        /// </summary>
        /// <returns>True when the message was queued; false when writing failed (the error is logged).</returns>
        public bool Queue()
        {
            try
            {
                string name = Guid.NewGuid().ToString();
                string temporaryPath = Path.Combine(pickupFolder, name + ".tmp");
                File.WriteAllText(temporaryPath, BuildMessage(), new UTF8Encoding(false));
                File.Move(temporaryPath, Path.Combine(pickupFolder, name + ".eml"));
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("MailMessage::Queue: failed to queue the message in [{0}]", pickupFolder), ex);
                return false;
            }
        }

        /// <summary>
        /// Gives the message as a new stream of its UTF-8 bytes, positioned at the start.
        /// </summary>
        /// <param name="email">Receives the stream; the caller disposes it.</param>
        public void GetEmail(ref MemoryStream email)
        {
            email = new MemoryStream(Encoding.UTF8.GetBytes(BuildMessage()));
        }

        /// <summary>
        /// Builds the MIME text, with CRLF line ends. The template's Content-Type and
        /// Content-Transfer-Encoding go with its body (text/plain in UTF-8 when it has none).
        /// </summary>
        private string BuildMessage()
        {
            string message = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            int split = message.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = split < 0 ? message : message.Substring(0, split);
            string body = split < 0 ? string.Empty : message.Substring(split + 4);

            // A line starting with a space or tab continues the field before it.
            List<string> fields = new List<string>();
            foreach (string line in head.Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                if (fields.Count > 0 && (line.StartsWith(" ") || line.StartsWith("\t")))
                {
                    fields[fields.Count - 1] += "\r\n" + line;
                }
                else if (line.Length > 0)
                {
                    fields.Add(line);
                }
            }

            StringBuilder headers = new StringBuilder();
            StringBuilder contentHeaders = new StringBuilder();
            foreach (string field in fields)
            {
                string fieldName = field.Split(':')[0].Trim();
                if (fieldName.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)
                    || fieldName.Equals("Content-Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                {
                    contentHeaders.Append(field).Append("\r\n");
                }
                else if (!fieldName.Equals("MIME-Version", StringComparison.OrdinalIgnoreCase))
                {
                    headers.Append(field).Append("\r\n");
                }
            }
            if (contentHeaders.Length == 0)
            {
                contentHeaders.Append("Content-Type: text/plain; charset=utf-8\r\n");
                contentHeaders.Append("Content-Transfer-Encoding: 8bit\r\n");
            }

            StringBuilder mime = new StringBuilder(headers.ToString());
            mime.Append("MIME-Version: 1.0\r\n");

            if (attachments.Count == 0)
            {
                mime.Append(contentHeaders).Append("\r\n").Append(body);
                return mime.ToString();
            }

            string boundary = "=_Part_" + Guid.NewGuid().ToString("N");
            mime.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            mime.Append("--").Append(boundary).Append("\r\n");
            mime.Append(contentHeaders).Append("\r\n").Append(body).Append("\r\n");
            foreach (Attachment attachment in attachments)
            {
                mime.Append("--").Append(boundary).Append("\r\n");
                mime.Append("Content-Type: application/octet-stream; name=\"").Append(attachment.Name).Append("\"\r\n");
                mime.Append("Content-Transfer-Encoding: base64\r\n");
                mime.Append("Content-Disposition: attachment; filename=\"").Append(attachment.Name).Append("\"\r\n\r\n");
                mime.Append(Convert.ToBase64String(attachment.Data, 0, attachment.Size, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }
            mime.Append("--").Append(boundary).Append("--\r\n");
            return mime.ToString();
        }

        #endregion

        /// <summary>
        /// One file added through AddAttachment.
        /// </summary>
        private class Attachment
        {
            public string Name { get; set; }
            public byte[] Data { get; set; }
            public int Size { get; set; }
        }
    }
}
