using System;

namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Holds the attributes attached to the data layer's enums.
    /// </summary>
    public static class AttributesProvider
    {
        /// <summary>
        /// Names the embedded resource that belongs to an enum member.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public sealed class EnumAttributes : Attribute
        {
            /// <summary>
            /// The resource name of the member.
            /// </summary>
            public string ResourceName { get; set; }
        }
    }
}
