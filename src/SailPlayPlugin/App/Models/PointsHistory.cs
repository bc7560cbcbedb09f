using System;

namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// A row of the guest's bonus points history.
    /// </summary>
    public class PointsHistory
    {
        /// <summary>
        /// Position of the row, newest first.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// When the action happened.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Prettified order number.
        /// </summary>
        public string OrderNum { get; set; }

        /// <summary>
        /// Name of the action given by SailPlay.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// SailPlay action kind (purchase, purchase_debited, gift_purchase, extra, registration...).
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Points the action added (negative when points were spent).
        /// </summary>
        public int DeltaPoints { get; set; }

        /// <summary>
        /// Title shown for the row.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Description shown for the row.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Points balance right after the action.
        /// </summary>
        public int? CurrentPointBalance { get; set; }
    }
}
