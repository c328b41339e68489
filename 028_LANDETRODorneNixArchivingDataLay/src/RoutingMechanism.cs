using System;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Powers of two, so values can be combined; for example, CSID and OCR together give 5.
    /// </summary>
    [Flags]
    public enum RoutingMechanism
    {
        /// <summary>
        /// No mechanism matched: the fax went to the default router.
        /// </summary>
        Default = 0,
        CSID = 1,
        DTMF = 2,
        OCR = 4,
        LINE = 8,
        MSN = 16
    }
}
