namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// Envelope of a value kept as JSON in an order's external data.
    /// </summary>
    public class OrderExternalData<T>
    {
        /// <summary>
        /// The kept value.
        /// </summary>
        public T Data { get; set; }
    }
}
