namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
	/// <summary>
	/// Selects which kind of schema script is run.
	/// </summary>
	public enum EnumScriptExecutionType
	{
		CreateSchema,
		CheckSchema,
		UpgradeSchema
	}
}
