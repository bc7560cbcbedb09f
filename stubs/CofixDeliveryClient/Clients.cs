// Stand-in for the delivery service client library (CofixDeliveryClient): client reading the delivery service's JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using CofixDeliveryClient.Interfaces;
using Newtonsoft.Json;

namespace CofixDeliveryClient.Clients
{
    /// <summary>Answers from the delivery service's file, shaped { "Deliveries": { "&lt;delivery guid&gt;": &lt;calc id&gt; } }.</summary>
    public class DeliveryClient : IDeliveryClient
    {
        private readonly ICofixClientConfig _config;

        public DeliveryClient(ICofixClientConfig config)
        {
            _config = config;
        }

        public int? GetDeliveryCalcId(Guid deliveryId)
        {
            // A missing file throws: the service cannot be reached.
            var state = JsonConvert.DeserializeObject<DeliveryServiceState>(File.ReadAllText(_config.Server));
            return state?.Deliveries != null && state.Deliveries.TryGetValue(deliveryId, out var calcId) ? calcId : null;
        }

        private class DeliveryServiceState
        {
            public Dictionary<Guid, int?> Deliveries { get; set; }
        }
    }
}
