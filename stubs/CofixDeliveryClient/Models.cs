// Stand-in for the delivery service client library (CofixDeliveryClient): configuration.
using CofixDeliveryClient.Interfaces;

namespace CofixDeliveryClient.Models
{
    /// <summary>Connection settings of the delivery client.</summary>
    public class CofixClientConfig : ICofixClientConfig
    {
        public string Server { get; set; }
    }
}
