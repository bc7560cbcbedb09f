using System;

namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// An iiko product offered to the guest (favourite, recommended or bonus dish).
    /// </summary>
    public class Product
    {
        /// <summary>
        /// iiko product id as a string (the parameter of the add product command).
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Product name; null for an empty placeholder.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Builds the model from the iiko product with the given id.
        /// </summary>
        /// <exception cref="Resto.Front.Api.Exceptions.EntityNotFoundException">There is no such product.</exception>
        public static Product Parse(Guid productId)
        {
            // Goes through the plugin's service kernel, so PluginContext.Initialize must have run
            // first; before it, or after Dispose, this throws.
            var product = PluginContext.Operations.GetProductById(productId);

            // Id is taken from the loaded product, so it matches productId.
            return new Product
            {
                Id = product.Id.ToString(),
                Name = product.Name
            };
        }
    }
}
