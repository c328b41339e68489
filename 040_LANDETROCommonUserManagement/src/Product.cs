namespace LANDETRO.Common.UserManagement
{
    /// <summary>
    /// Plain data record; nothing here enforces any Id format or uniqueness.
    /// </summary>
    public class Product
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
