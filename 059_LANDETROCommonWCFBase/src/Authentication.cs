namespace LANDETRO.Common.WCF.Base
{
    /// <summary>
    /// How a <see cref="WCFClient{TContract, TInspector}"/> presents the caller's Windows account to
    /// the service.
    /// </summary>
    public enum Authentication
    {
        /// <summary>The service may identify the caller.</summary>
        Windows,

        /// <summary>The service gets no identity of the caller.</summary>
        Anonymous,

        /// <summary>The service may act as the caller.</summary>
        Impersonation
    }
}
