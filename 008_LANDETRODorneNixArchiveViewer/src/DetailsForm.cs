using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO;

using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.ArchiveViewer
{
    public partial class DetailsForm : Form
    {
        /// <summary>
        /// Shares the "ArchiveViewer" logger name with FaxPreview, so both write to the same log.
        /// </summary>
        protected static ILogger _log = LogManager.GetLogger("ArchiveViewer");
        /// <summary>
        /// Values longer than this many characters are cut and shown with "..." so a row stays
        /// within its fixed-width value label.
        /// </summary>
        private const int max_value_size = 35;

        private FaxDirection m_faxdirection;
        private IArchiveConnection m_dbconnection;
        private string m_ResendPickupFolder;

        /// <summary>
        /// Holds an InboundFaxDetails when m_faxdirection is INBOUND and an OutboundFaxDetails
        /// otherwise; every cast in this form relies on that pairing.
        /// </summary>
        private Object m_fax;

        /// <summary>
        /// The caller must pass a fax object whose type matches faxdirection, or DrawDetails throws
        /// an InvalidCastException while the form is being built.
        /// </summary>
        public DetailsForm(FaxDirection faxdirection, Object fax, IArchiveConnection DBConnection,
            string ResendPickupFolder)
        {
            m_faxdirection = faxdirection;
            m_fax = fax;
            m_dbconnection = DBConnection;
            m_ResendPickupFolder = ResendPickupFolder;
            // Must run before DrawDetails, which fills the table panel and sets the resend button
            // created here.
            InitializeComponent();

            DrawDetails();
        }

        /// <summary>
        /// Rebuilds the details grid from scratch, one label/value row per field; inbound faxes
        /// hide the resend button and outbound faxes disable it when archived on another host.
        /// </summary>
        protected void DrawDetails()
        {
            // Layout is suspended while rows are added so the panel lays out once at the end
            // rather than once per row.
            tableLayoutPanelDetails.SuspendLayout();
            // remove all existing rows
            tableLayoutPanelDetails.RowCount = 0;
            tableLayoutPanelDetails.RowStyles.Clear();

            // Any direction other than INBOUND is treated as outbound, which matches ResendFax
            // only when that direction is OUTGOING.
            if (m_faxdirection == FaxDirection.In)
            {
                InboundFaxDetails Fax = (InboundFaxDetails)m_fax;
                addDetailItem(ArchiveViewerFormStrings.HeaderID, Fax.ID.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderDate, Fax.Date.ToShortDateString() + " " + Fax.Date.ToShortTimeString());
                addDetailItem(ArchiveViewerFormStrings.HeaderRoutedTo, Fax.RoutedTo);
                addDetailItem(ArchiveViewerFormStrings.HeaderRemoteID, Fax.RemoteID);
                addDetailItem(ArchiveViewerFormStrings.HeaderSubject, Fax.Subject);
                addDetailItem(ArchiveViewerFormStrings.HeaderResult, Fax.Result.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderInfo, Fax.Information);
                addDetailItem(ArchiveViewerFormStrings.HeaderDTMFDID, Fax.DTMF_DID);
                addDetailItem(ArchiveViewerFormStrings.HeaderCallDuration, Fax.CallDuraction.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderTotalPages, Fax.PagesTransferred.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderLine, Fax.Line.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderAttachments, Fax.AttachmentsCount.ToString());
                btnResend.Visible = false;
            }
            else
            {
                OutboundFaxDetails Fax = (OutboundFaxDetails)m_fax;
                addDetailItem(ArchiveViewerFormStrings.HeaderID, Fax.ID.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderDate, Fax.Date.ToShortDateString() + " " + Fax.Date.ToShortTimeString());
                addDetailItem(ArchiveViewerFormStrings.HeaderSenderEmail, Fax.SenderEmail);
                addDetailItem(ArchiveViewerFormStrings.HeaderSenderName, Fax.SenderName);
                addDetailItem(ArchiveViewerFormStrings.HeaderRecipientName, Fax.RecipientName);
                addDetailItem(ArchiveViewerFormStrings.HeaderRecipientCompany, Fax.RecipientCompany);
                addDetailItem(ArchiveViewerFormStrings.HeaderRecipientNumber, Fax.RecipientNumber);
                addDetailItem(ArchiveViewerFormStrings.HeaderRemoteID, Fax.RemoteID);
                addDetailItem(ArchiveViewerFormStrings.HeaderSubject, Fax.Subject);
                addDetailItem(ArchiveViewerFormStrings.HeaderBillingCode, Fax.BillingCode);
                // Outbound results show only success or failure; any status other than SUCCESS
                // reads as failure.
                addDetailItem(ArchiveViewerFormStrings.HeaderResult, (Fax.Result == StatusCodeFax.Success
                    ? ArchiveViewerFormStrings.strCmbResultValSuccess : ArchiveViewerFormStrings.strCmbResultValFailure));
                addDetailItem(ArchiveViewerFormStrings.HeaderInfo, Fax.Information);
                addDetailItem(ArchiveViewerFormStrings.HeaderCallDuration, Fax.CallDuraction.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderTotalPages, Fax.TotalPages.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderPagesTransfered, Fax.PagesTransferred.ToString());
                addDetailItem(ArchiveViewerFormStrings.HeaderLine, Fax.Line.ToString());

                // only allow resend if local fax was archived
                if (!string.IsNullOrEmpty(Fax.Host) &&
                    !string.Equals(Fax.Host, System.Net.Dns.GetHostName(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // The button stays visible but disabled; an empty Host counts as local, so
                    // resend is allowed. ResendFax repeats this check because it runs
                    // independently of the button state.
                    btnResend.Enabled = false;
                }
            }

            tableLayoutPanelDetails.ResumeLayout();
            tableLayoutPanelDetails.PerformLayout();
        }
        
        /// <summary>
        /// Appends a row at index RowCount and then increments RowCount, so rows appear in call
        /// order; a null or empty value leaves the value label blank.
        /// </summary>
        private void addDetailItem(string sLabel, string sValue)
        {
            // capture long values
            var fldlabel = getLabel();
            if (!string.IsNullOrEmpty(sLabel)) fldlabel.Text = sLabel + ":";
            var fldValue = getValueLabel();
            if (!string.IsNullOrEmpty(sValue))
            {
                if (sValue.Length > max_value_size)
                {
                    // With max_value_size 35, a 50-character subject shows its first 35 characters
                    // followed by "...", 38 characters in all.
                    fldValue.Text = sValue.Substring(0, max_value_size) + "...";
                }
                else
                {
                    fldValue.Text = sValue;
                }
            }

            tableLayoutPanelDetails.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanelDetails.Controls.Add(fldlabel, 0, tableLayoutPanelDetails.RowCount);
            // The post-increment means the label and the value share the same row index before
            // RowCount advances.
            tableLayoutPanelDetails.Controls.Add(fldValue, 1, tableLayoutPanelDetails.RowCount++);
        }

        protected Label getLabel()
        {
            return new Label()
            {
                BackColor = System.Drawing.Color.Transparent,
                Width = 140,
                TextAlign = ContentAlignment.MiddleRight,
            };
        }

        protected Label getValueLabel()
        {
            return new Label()
            {
                BackColor = System.Drawing.Color.Transparent,
                Width = 230,
                TextAlign = ContentAlignment.MiddleLeft,
            };
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            // Disabled until the continuation re-enables it, so a second click cannot start
            // another preview while the viewer process is still open.
            btnPreview.Enabled = false;

            // Runs on a worker thread because PreviewFax blocks until the external viewer exits.
            Task tPreview = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                return PreviewFax();
            })
            .ContinueWith(antecedent =>
            {
                // The continuation runs off the UI thread, so control access is marshalled back
                // through Invoke; if the form is already closed, Invoke throws on this background
                // thread.
                this.Invoke((MethodInvoker)(() =>
                {
                    // Reading Result rethrows any exception thrown inside PreviewFax.
                    if (!antecedent.Result)
                    {
                        MessageBox.Show(ArchiveViewerFormStrings.strPreviewFailed,
                            ArchiveViewerFormStrings.strPreview, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    btnPreview.Enabled = true;
                }));
            });
        }

        private void btnResend_Click(object sender, EventArgs e)
        {
            // Disabled during submission so repeated clicks do not drop duplicate submission files
            // into the pickup folder.
            btnResend.Enabled = false;

            Task tResend = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                return ResendFax();
            })
            .ContinueWith(antecedent =>
            {
                this.Invoke((MethodInvoker)(() =>
                {
                    if (antecedent.Result)
                    {
                        MessageBox.Show(ArchiveViewerFormStrings.strResendSuccess,
                            ArchiveViewerFormStrings.strResend, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show(ArchiveViewerFormStrings.strResendFailed,
                            ArchiveViewerFormStrings.strResend, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    btnResend.Enabled = true;
                }));
            });
        }

        /// <summary>
        /// Fetches the image into a file path, opens it and deletes that file afterwards unless
        /// PreviewFax reports it must be kept.
        /// </summary>
        protected bool PreviewFax()
        {
            string FaxImage = null;
            if (!m_dbconnection.GetFaxImage(getFaxID(), m_faxdirection,
                out FaxImage))
            {
                return false;
            }

            // Deletion follows the viewer's exit; if no process handle was returned, the file is
            // kept because the viewer may still be reading it.
            bool bDeleteFax;
            bool bRet = FaxPreview.PreviewFax(FaxImage, out bDeleteFax);
            try
            {
                if (bDeleteFax) File.Delete(FaxImage);
            }
            catch (Exception Ex)
            {
                _log.Info("PreviewFax:: Failed to delete preview file: " + Ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// Returns false for inbound faxes, for faxes archived on another host, and when the image
        /// cannot be fetched.
        /// </summary>
        protected bool ResendFax()
        {
            if (m_faxdirection != FaxDirection.Out)
            {
                return false;
            }
            OutboundFaxDetails Fax = (OutboundFaxDetails)m_fax;

            // only allow resend if local fax was archived
            if (!string.IsNullOrEmpty(Fax.Host) &&
                !string.Equals(Fax.Host, System.Net.Dns.GetHostName(), 
                StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            
            string FaxImage = null;
            if (!m_dbconnection.GetFaxImage(Fax.ID, FaxDirection.Out,
                out FaxImage))
            {
                _log.Info("ReSend:: Failed retrieving fax image for outgoing fax: " + Fax.ID);
                return false;
            }

            return FaxPreview.ResendFax(Fax, FaxImage, m_ResendPickupFolder);
        }
        protected string getFaxID()
        {
            if (m_faxdirection == FaxDirection.In)
            {
                InboundFaxDetails Fax = (InboundFaxDetails)m_fax;
                return Fax.ID;
            }

            OutboundFaxDetails Fax2 = (OutboundFaxDetails)m_fax;
            return Fax2.ID;
        }

        private void tableLayoutPanelDetails_CellPaint(object sender, 
            System.Windows.Forms.TableLayoutCellPaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Odd rows get a light grey background to give the grid alternating row bands.
            if (e.Row % 2 != 0)
            {
                // A new brush is created on every paint of an odd cell.
                g.FillRectangle(new SolidBrush(Color.FromArgb(233, 232, 228)), e.CellBounds);
            }
        }
    }
}
