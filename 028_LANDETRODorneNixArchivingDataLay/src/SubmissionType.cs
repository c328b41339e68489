namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
	/// <summary>
	/// Numbering starts at 1, and each later member is one higher than the one before it.
	/// </summary>
	public enum SubmissionType
	{
		Invalid = -1,
		SMTP = 1,
		TEXTAPI,
		WSAPI,
		HPF,
		SAP,
		XMLAPI,
		WSCLIENT,
		CLIENT,
		NP2Q,
		ARCHIVEVIEWER,
		WEBCLIENT,
		MOBILE_IOS,
		MOBILE_ANDR,
		MOBILE_WIN
	}
}
