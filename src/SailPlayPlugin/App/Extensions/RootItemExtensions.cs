/*
 * Flattens order root items into the Product rows that the calculation request expects, with one
 * row per product, modifier, service or compound component. GetProducts inspects each item's
 * runtime type and emits a parent row followed by rows for its modifiers, linking each modifier to
 * its parent through ParentPositionNum. GetCart drops deleted items, runs GetProducts and turns
 * the rows into a dictionary keyed by their Id. Ids for modifiers and components are sums of the
 * ToInt32 values of the owning item and the child, made non-negative with Math.Abs.
 */
using Awesome.Iiko.SailPlayClients.Extensions;
using Awesome.Iiko.SailPlayClients.Models;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SailPlayPlugin.App.Extensions
{
    public static class RootItemExtensions
    {

        public static Dictionary<int, Product> GetCart(this IEnumerable<IOrderRootItem> orderRootItems)
        {
            // Deleted root items are excluded before flattening. The row Id becomes the dictionary
            // key, while the value carries Sku, Quantity, Price, IsModifer and ParentPositionNum;
            // ToDictionary throws ArgumentException if two rows end up with the same Id.
            return GetProducts(orderRootItems
                .Where(item => !item.Deleted))
                .ToDictionary(
                    item => item.Id,
                    item => new Product()
                    { Sku = item.Sku, Quantity = item.Quantity, Price = item.Price, IsModifer = item.IsModifer, ParentPositionNum = item.ParentPositionNum });
        }

        /// <summary>
        /// Each root item maps to its own list of rows; items that are not product, service or
        /// compound items contribute none. ToArray runs the projection immediately, so the order
        /// items are read once per call.
        /// </summary>
        public static IEnumerable<Product> GetProducts(this IEnumerable<IOrderRootItem> orderRootItems)
        {
            return
                orderRootItems.SelectMany(item =>
                {
                    List<Product> result = new List<Product>();

                    if (item is IOrderProductItem parent)
                    {
                        // Sku is the product's Guid as a string, or null when Product is null;
                        // Quantity and Price come from Amount and ResultSum.
                        result.Add(new Product()
                        {
                            Id = parent.Id.ToInt32(),
                            Sku = parent.Product?.Id.ToString(),
                            Quantity = parent.Amount,
                            Price = parent.ResultSum
                        });
                        // Example: a parent whose ToInt32 value is 10 and a modifier at 5 give a
                        // row Id of 15 with ParentPositionNum 10.
                        parent.AssignedModifiers?.ToList().ForEach(modifier =>
                        {
                            result.Add(new Product()
                            {
                                Id = Math.Abs(parent.Id.ToInt32() + modifier.Id.ToInt32()),
                                Sku = modifier.Product?.Id.ToString(),
                                Quantity = modifier.Amount,
                                Price = modifier.ResultSum,
                                IsModifer = true,
                                ParentPositionNum = parent.Id.ToInt32()
                            });
                        });

                    }
                    else
                    {
                        // A service always counts as one unit, with its ResultSum as the price.
                        if (item is IOrderServiceItem service)
                        {
                            result.Add(new Product()
                            {
                                Id = service.Id.ToInt32(),
                                Sku = service.Service?.Id.ToString(),
                                Quantity = 1,
                                Price = service.ResultSum
                            });
                        }
                        else
                        {
                            if (item is IOrderCompoundItem compoundItem)
                            {
                                // Component rows take the compound item's Amount rather than a
                                // component amount, and they point to the compound item. Example:
                                // compound 100 and primary component 7 give Id 107 and
                                // ParentPositionNum 100.
                                if (compoundItem.PrimaryComponent != null)
                                {
                                    result.Add(new Product()
                                    {
                                        Id = Math.Abs(compoundItem.Id.ToInt32() + compoundItem.PrimaryComponent.Id.ToInt32()),
                                        Sku = compoundItem.PrimaryComponent.Product?.Id.ToString(),
                                        Quantity = compoundItem.Amount,
                                        Price = compoundItem.PrimaryComponent.ResultSum,
                                        IsModifer = false,
                                        ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32())
                                    });
                                    // Modifiers of the primary component point to that component's
                                    // row: with compound 100, component 7 and modifier 3, the row
                                    // Id is 103 and ParentPositionNum is 107.
                                    compoundItem.PrimaryComponent.Modifiers?.ToList().ForEach(modifier =>
                                    {
                                        result.Add(new Product()
                                        {
                                            Id = Math.Abs(compoundItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                            Sku = modifier.Product?.Id.ToString(),
                                            Quantity = modifier.Amount,
                                            Price = modifier.ResultSum,
                                            IsModifer = true,
                                            ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32() + compoundItem.PrimaryComponent.Id.ToInt32())
                                        });
                                    });
                                }

                                // Built the same way as the primary component, using the secondary
                                // component's Id and ResultSum.
                                if (compoundItem.SecondaryComponent != null)
                                {
                                    result.Add(new Product()
                                    {
                                        Id = Math.Abs(compoundItem.Id.ToInt32() + compoundItem.SecondaryComponent.Id.ToInt32()),
                                        Sku = compoundItem.SecondaryComponent.Product?.Id.ToString(),
                                        Quantity = compoundItem.Amount,
                                        Price = compoundItem.SecondaryComponent.ResultSum,
                                        IsModifer = false,
                                        ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32())
                                    });
                                    // Modifiers of the secondary component link to the secondary
                                    // component's row Id in the same way.
                                    compoundItem.SecondaryComponent.Modifiers?.ToList().ForEach(modifier =>
                                    {
                                        result.Add(new Product()
                                        {
                                            Id = Math.Abs(compoundItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                            Sku = modifier.Product?.Id.ToString(),
                                            Quantity = modifier.Amount,
                                            Price = modifier.ResultSum,
                                            IsModifer = true,
                                            ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32() + compoundItem.SecondaryComponent.Id.ToInt32())
                                        });
                                    });
                                }

                                // Common modifiers belong to the whole compound item, so their
                                // ParentPositionNum is the compound item's own absolute value, for
                                // example 100.
                                compoundItem.CommonModifiers?.ToList().ForEach(modifier =>
                                {
                                    result.Add(new Product()
                                    {
                                        Id = Math.Abs(compoundItem.Id.ToInt32() + modifier.Id.ToInt32()),
                                        Sku = modifier.Product?.Id.ToString(),
                                        Quantity = modifier.Amount,
                                        Price = modifier.ResultSum,
                                        IsModifer = true,
                                        ParentPositionNum = Math.Abs(compoundItem.Id.ToInt32())
                                    });
                                });
                            }
                        }
                    }
                    return result;
                }
            ).ToArray();
        }
    }
}
