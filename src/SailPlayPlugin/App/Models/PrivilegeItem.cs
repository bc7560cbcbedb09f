namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// A guest's privilege (a marketing action balance) as shown on the guest info screen.
    /// </summary>
    public class PrivilegeItem
    {
        /// <summary>
        /// Name of the marketing action.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// What is left of the privilege.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Unit of <see cref="Count"/> (receipts, currency, items).
        /// </summary>
        public string CountPrefix { get; set; }
    }
}
