using System;
using System.Runtime.InteropServices;
namespace LANDETRO.DorneNix.AddressBook
{
    /// <summary>
    /// Changing this Guid or the interface Guid breaks COM clients registered against them.
    /// </summary>
    [Guid("481085B5-1A4E-4017-8574-CEBB1F69970D")]
    [ComVisible(true)]
    public class PublicFolder : IPublicFolder
    {
        public PublicFolder()
        {
            this.Id = "";
            this.DisplayName = "";
            // -1 marks a count not yet filled in, distinct from a folder with zero children.
            this.ChildrenCount = -1;
            this.IsContactFolder = false;
        }
        #region Properties

        public string Id { get; set; }
        public string DisplayName { get; set; }
        public int ChildrenCount { get; set; }
        public bool IsContactFolder { get; set; }
        #endregion
    }
    [Guid("9FB56342-6EB0-44B7-9C97-110311C99D0E")]
    [ComVisible(true)]
    public interface IPublicFolder
    {
        string Id { get; set; }
        string DisplayName { get; set; }
        int ChildrenCount { get; set; }
        bool IsContactFolder { get; set; }
    }
}
