namespace LANDETRO.DorneNix.Settings
{
    /// <summary>
    /// Totals of scheduled and custom reports, carried as a plain data contract.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class ReportsCount
    {
        [System.Runtime.Serialization.DataMember]
        public int Scheduled { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int Custom { get; set; }

        public ReportsCount()
        { }
    }
}
