using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using LANDETRO.DorneNix.Reporting;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Reporting.Mailer
{
	 /// <summary>
	 /// Report class
	 /// </summary>
	 public class Report
	 {
		  private const string FaxUsageEmailTemplateName			 = "rpt_fax_usage.eml";
		  private const string SMSUsageEmailTemplateName			 = "rpt_sms_usage.eml";
		  private const string FaxStatusEmailTemplateName		    = "rpt_faxstatus_usage.eml";
		  private const string NotificationEmailTemplateName	    = "notification.eml";


		  private const string
				EmailTemplate_EmailTo		   = "To",
				EmailTemplate_Subject		   = "Subject",
				EmailTemplate_ReportName		= "ReportName",
				EmailTemplate_DateRange		   = "DateRange",
				EmailTemplate_HostName		   = "HostName",
				EmailTemplate_Status 		   = "Status",
				EmailTemplate_Direction		   = "Direction",
				EmailTemplate_FaxLine 		   = "FaxLine",
				EmailTemplate_UserEmailAddress = "UserEmailAddress",
				EmailTemplate_BillingCode 	   = "BillingCode",
				EmailTemplate_CopyrightYear    = "date_yyyy",
				EmailTemplate_DateTime          = "date_time",
				EmailTemplate_Description       = "description_multi",
				EmailTemplate_HelpLink          = "HELPLINK";

		  private bool					disposed;

		  private string templateFolder,
                       pickupFolder;

		  /// <summary>
		  /// </summary>
		  /// <param name="pickupFolder">Pickup folder</param>
		  public Report(string tempPath, string templateFolder, string pickupFolder)
		  {
				this.pickupFolder = pickupFolder;

				// check if the language sub-folder exists
				string localizedTemplateFolder = Path.Combine(
					 templateFolder,
					 Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

				if (Directory.Exists(localizedTemplateFolder))
				{
					 this.templateFolder = localizedTemplateFolder;
				}
				else
				{
					 // With no folder for that language, the base template folder is used.
					 this.templateFolder = templateFolder;
				}
		  }

		  /// <summary>
		  /// Generates and send a report by email
		  /// </summary>
		  public void SendUsageEmail(string emailTo, string reportName, ReportType reportType, DateRange periodDates, IList<ReportFilter> reportFilters, byte[] attachment, ReportExportFormat exportFormat)
		  {
				// DateFrom and DateTo must both have values, or Value throws; dates use the
				// current culture's short format, for example "01/02/2024-01/08/2024".
				string date    		= string.Format("{0}-{1}", periodDates.DateFrom.Value.ToShortDateString(), periodDates.DateTo.Value.ToShortDateString()),
					subject		 		= string.Format("{0} {1}: {2}", "[LANDETRO DorneNix]", reportName, date),
					attachmentName 	= Settings.Helper.GetAttachmentName(exportFormat, reportName),
					emlTemplateName= string.Empty;

				// create list of selected filtering options
            StringDictionary emailDictionary = new StringDictionary
            {
                {EmailTemplate_EmailTo, emailTo},
                {EmailTemplate_Subject, subject},
                {EmailTemplate_ReportName, LANDETRO.DorneNix.Reporting.Mailer.Helper.GetResourceString("_RptName" + reportType)},
                {EmailTemplate_DateRange, date},
                {EmailTemplate_CopyrightYear, DateTime.UtcNow.Year.ToString()}
            };



				// extract reports filter from collection
				ReportFilter hostNameFilter		= reportFilters.Where(x => (x.FilterType == (int) ReportFilterTypes.HostName)).FirstOrDefault(),
					billingCodeFilter 	   = reportFilters.Where(x => x.FilterType == (int) ReportFilterTypes.BillingCode).FirstOrDefault(),
					userFilter				   = reportFilters.Where(x => x.FilterType == (int) ReportFilterTypes.User).FirstOrDefault(),
					statusFilter			   = reportFilters.Where(x => x.FilterType == (int) ReportFilterTypes.Status).FirstOrDefault(),
					lineFilter				   = reportFilters.Where(x => x.FilterType == (int) ReportFilterTypes.Line).FirstOrDefault(),
					directionFilter		   = reportFilters.Where(x => x.FilterType == (int) ReportFilterTypes.Direction).FirstOrDefault(),
					smsHostFilter			   = reportFilters.Where(x => (x.FilterType == (int) ReportFilterTypes.SmsHostName)).FirstOrDefault(),
					smsStatusFilter		   = reportFilters.Where(x => x.FilterType == (int) ReportFilterTypes.SmsStatus).FirstOrDefault();


				DirectionType direction;
				// Fax usage, line usage, archive and graphical line reports all share one
				// template; the order of these checks decides which template a type matching
				// several groups gets.
				if (this.IsFaxOrGraphicalLineUsage(reportType))
				{
					 emlTemplateName = FaxUsageEmailTemplateName;

					 // set parameters
					 emailDictionary.Add(EmailTemplate_HostName, hostNameFilter == null ? Strings.NotSelected : hostNameFilter.FilterValue);
					 // The status filter value must parse as an int, or int.Parse throws and no
					 // mail is queued; the enum name it casts to completes the resource key, e.g.
					 // "_FaxStatus" + "Success".
					 emailDictionary.Add(EmailTemplate_Status, statusFilter == null ? Strings.NotSelected : LANDETRO.DorneNix.Reporting.Mailer.Helper.GetResourceString("_FaxStatus" + (StatusCodeFax)int.Parse(statusFilter.FilterValue)));
					 emailDictionary.Add(EmailTemplate_FaxLine, lineFilter == null ? Strings.NotSelected : lineFilter.FilterValue);
					 emailDictionary.Add(EmailTemplate_UserEmailAddress, userFilter == null ? Strings.NotSelected : userFilter.FilterValue);
					 emailDictionary.Add(EmailTemplate_BillingCode, billingCodeFilter == null ? Strings.NotSelected : billingCodeFilter.FilterValue);
				}
				else if (Settings.Helper.IsSMSUsage(reportType))
				{
					 emlTemplateName = SMSUsageEmailTemplateName;

					 // set parameters
					 emailDictionary.Add(EmailTemplate_HostName, smsHostFilter == null ? Strings.NotSelected : smsHostFilter.FilterValue);
					 // The SMS status value must also parse as an int; an enum value with no
					 // matching resource key gives a null status text.
					 emailDictionary.Add(EmailTemplate_Status, smsStatusFilter == null ? Strings.NotSelected : LANDETRO.DorneNix.Reporting.Mailer.Helper.GetResourceString("_SMSStatus" + (StatusCodeSMS)int.Parse(smsStatusFilter.FilterValue)));
				}
				else if (Settings.Helper.IsFaxStatus(reportType))
				{
					 emlTemplateName = FaxStatusEmailTemplateName;

					 // Direction stays Undefined when no direction filter is chosen, so
					 // GetBillingCode then falls through to the billing code filter or the
					 // not-selected text.
					 direction = directionFilter != null ? (DirectionType)int.Parse(directionFilter.FilterValue) : DirectionType.None;

					 // set parameters
					 emailDictionary.Add(EmailTemplate_HostName, hostNameFilter == null ? Strings.NotSelected : hostNameFilter.FilterValue);
					 // Inbound faxes carry no billing code, so the billing code is shown as not
					 // applicable for that direction even when a filter is set.
					 emailDictionary.Add(EmailTemplate_BillingCode, this.GetBillingCode(billingCodeFilter, direction));
					 emailDictionary.Add(EmailTemplate_UserEmailAddress, userFilter == null ? Strings.NotSelected : userFilter.FilterValue);
					 emailDictionary.Add(EmailTemplate_FaxLine, lineFilter == null ? Strings.NotSelected : lineFilter.FilterValue);
					 emailDictionary.Add(EmailTemplate_Direction, directionFilter == null ? Strings.NotSelected : LANDETRO.DorneNix.Reporting.Mailer.Helper.GetResourceString("_Direction" + direction));
				}


				// send report
				 MailMessage message = new MailMessage(this.templateFolder, this.pickupFolder);

					 // prepare email
					 message.Prepare(emlTemplateName, emailDictionary);

                // set attachment
                message.AddAttachment(attachmentName, attachment, attachment.Length);

					 // Queueing writes the message to the pickup folder; nothing is sent from this
					 // method directly.
					 message.Queue();
		  }

		  /// <summary>
		  /// True for every report type that uses the fax usage template.
		  /// </summary>
		  private bool IsFaxOrGraphicalLineUsage(ReportType reportType)
		  {
				if (LANDETRO.DorneNix.Settings.Helper.IsFaxUsage(reportType))
				{
					 return true;
				}
				else if (LANDETRO.DorneNix.Settings.Helper.IsFaxLineUsage(reportType))
				{
					 return true;
				}
				else if (LANDETRO.DorneNix.Settings.Helper.IsFaxArchive(reportType))
				{
					 return true;
				}
				else if (LANDETRO.DorneNix.Settings.Helper.IsDetailedFaxLine(reportType))
				{
					 return true;
				}
				else if (LANDETRO.DorneNix.Settings.Helper.IsGraphicalLineUsage(reportType))
				{
					 return true;
				}

				return false;
		  }

		  /// <summary>
		  /// Return error notification to the specified email address
		  /// </summary>
		  /// <param name="emailTo">Recipient</param>
		  /// <param name="reportType">Report type</param>
		  public void SendEmailError(string emailTo, ReportType reportType)
		  {
				// The report name is looked up the same way as for usage mails, so it follows the
				// current UI culture.
				string reportName = LANDETRO.DorneNix.Reporting.Mailer.Helper.GetResourceString("_RptName" + reportType);
				string description = string.Format(Strings.ScheduledReportError, reportName),
					subject     = string.Format("{0}: {1}", "[LANDETRO DorneNix]", "Report scheduler error");

				StringDictionary emailDictionary = new StringDictionary
				                                   	{
				                                   		{EmailTemplate_EmailTo, emailTo},
				                                   		{EmailTemplate_Subject, subject},
				                                   		{EmailTemplate_DateTime, DateTime.Now.ToShortDateTimeString()},
				                                   		{EmailTemplate_Description, description},
				                                   		{EmailTemplate_HelpLink, "http://go.vendor.example/?pageid=FMerror&errorcode=250"},
				                                   		{
				                                   			EmailTemplate_CopyrightYear,
				                                   			DateTime.UtcNow.Year.
				                                   				ToString()
				                                   			},
				                                   	};

				MailMessage message = new MailMessage(this.templateFolder, this.pickupFolder);

				// prepare email
				message.Prepare(NotificationEmailTemplateName, emailDictionary);

				message.Queue();
		  }

		  public void Dispose()
		  {
				this.CleanUp(true);
				// The finalizer is skipped once Dispose has run.
				GC.SuppressFinalize(this);
		  }

		  /// <summary>
		  /// Inbound direction takes precedence over any billing code filter.
		  /// </summary>
		  private string GetBillingCode(ReportFilter billingCodeFilter, DirectionType direction)
		  {
				if (direction == DirectionType.Inbound)
				{
					 return Strings.NotApplicable;
				}
				else if (billingCodeFilter != null)
				{
					 return billingCodeFilter.FilterValue;
				}

				return Strings.NotSelected;
		  }

		  /// <summary>
		  /// Resource cleanup
		  /// </summary>
		  /// <param name="disposing">When true, it will clean up resources, otherwise it won't</param>
		  private void CleanUp(bool disposing)
		  {
				// The flag only makes repeat calls do nothing; no resources are released here.
				if (!this.disposed)
				{
					 this.disposed = true;
				}
		  }

		  ~Report()
		  {
				CleanUp(false);
		  }
	 }
}
