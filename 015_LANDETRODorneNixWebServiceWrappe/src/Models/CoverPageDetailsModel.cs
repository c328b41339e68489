namespace LANDETRO.DorneNix.WebServiceWrapper.Models
{
    /// <summary>
    /// Every field is optional. Empty strings are treated like null when the fax is built.
    /// </summary>
    public class CoverPageDetailsModel
    {
        public string Name { get; set;}
        public string Subject { get; set;}
        public string Content { get; set;}
    }
}
