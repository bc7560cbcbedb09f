namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// A row of the guest's order history, already formatted for display.
    /// </summary>
    public class OrderHistory
    {
        /// <summary>
        /// Row number, starting at 1 with the newest order.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Order date (dd.MM.yyyy).
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Order time (HH:mm).
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// Prettified order number.
        /// </summary>
        public string OrderNum { get; set; }

        /// <summary>
        /// Order sum (F2).
        /// </summary>
        public string OrderPrice { get; set; }
    }
}
