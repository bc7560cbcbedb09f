// Stand-in for the delivery service client library (CofixDeliveryClient): interfaces.
using System;

namespace CofixDeliveryClient.Interfaces
{
    /// <summary>Connection settings of the delivery client; Server is the path of the delivery service's JSON file.</summary>
    public interface ICofixClientConfig
    {
        string Server { get; set; }
    }

    /// <summary>Delivery service calls.</summary>
    public interface IDeliveryClient
    {
        /// <summary>The SailPlay calc id the service holds for a delivery, null when it holds none.</summary>
        int? GetDeliveryCalcId(Guid deliveryId);
    }
}
