namespace LANDETRO.Common.UserManagement
{
    public class ObjectPermissions
    {
        public string ProductId { get; set; }

        public string ObjectId { get; set; }

        /// <summary>
        /// Permission masks are 64-bit longs, so each can hold up to 64 flags.
        /// </summary>
        public long AllowedPermissions { get; set; }

        public long DeniedPermissions { get; set; }

        /// <summary>
        /// Private setters: only code inside this class can assign these two masks.
        /// </summary>
        public long EffectivePermissions { get; private set; }

        public long InheritedPermissions { get; private set; }
    }
}
