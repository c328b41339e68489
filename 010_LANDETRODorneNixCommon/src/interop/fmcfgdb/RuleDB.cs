namespace interop.fmcfgdb
{
    /// <summary>
    /// The rule view of the configuration store: rules are grouped by type (e.g. archiveconnections,
    /// lines, general) and written back one at a time.
    /// </summary>
    public interface IGFIRULEDB
    {
        EnumLANDETRORules EnumRules(string bstrParent, string bstrType);
        GFIRULE GetNewRule(string bstrType);
        void Write(GFIRULE pRule, bool bNotify);
        GFIRULE Read(string bstrId);
    }

    /// <summary>
    /// Enumerates rules; Next hands back null once no rule is left.
    /// </summary>
    public interface EnumLANDETRORules
    {
        void Next(uint celt, out GFIRULE rgelt, ref uint pceltFetched);
    }

    /// <summary>
    /// One rule: named values.
    /// </summary>
    public interface IGFIRULE
    {
        object GetValue(string bstrName);
        void SetValue(string bstrName, object vValue);
    }

    /// <summary>
    /// The rule class as the store hands it out.
    /// </summary>
    public interface GFIRULE : IGFIRULE
    {
    }

    /// <summary>
    /// The store's general values view (e.g. IFM_Reg_Key).
    /// </summary>
    public interface IDorneNix
    {
        string GetValue(string bstrName);
    }
}
