namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Numbered from 1, fastest first.
    /// </summary>
    public enum FaxSpeed
    {
        SFP_BPS14400 = 1,
        SFP_BPS12000 = 2,
        SFP_BPS9600 = 3,
        SFP_BPS7200 = 4,
        SFP_BPS4800 = 5,
        SFP_BPS2400 = 6
    }
}
