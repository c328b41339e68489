namespace LANDETRO.DorneNix.Settings
{
    /// <summary>
    /// When Type is Custom, DateRange holds the bounds; other types ignore it.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class Scope
    {
        [System.Runtime.Serialization.DataMember]
        public ScopeType Type { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateRange DateRange { get; set; }

        public Scope()
        { }
    }
}
