using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UserManagement
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("385F97D8-43B8-48C6-9C19-3374C9511108")]
    [DataContract(Namespace = "LANDETRO.DorneNix.UserManagement")]
    public class FMGroup : FMObject, IFMGroup
    {
        #region Constructors

        /// <summary>
        /// This adds no state of its own. A group is an FMObject that can be told apart by its
        /// runtime type and ObjectType.
        /// </summary>
        public FMGroup()
            : base()
        {
        }

        #endregion Constructors
    }
}
