namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
	/// <summary>
	/// Lists each store table, one for every record and attachment kind.
	/// </summary>
	public enum EnumSourceTables
	{
		FaxIn,
		FaxIn_Attachment,
		FaxOut,
		FaxOut_Attachment,
		SmsIn,
		SmsOut
	}
}
