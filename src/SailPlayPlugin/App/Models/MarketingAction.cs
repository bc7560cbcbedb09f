namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// A personal marketing action of the guest.
    /// </summary>
    public class MarketingAction
    {
        /// <summary>
        /// Name of the action; null for an empty placeholder.
        /// </summary>
        public string Description { get; set; }
    }
}
