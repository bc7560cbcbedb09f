/*
 * Adds products to orders in two ways. A selected product can be added as an ordinary one-unit
 * position for the first guest, with the operator notified of success or failure. A gift product
 * can be added with an explicit price, after which its new position is flagged as a gift in
 * external data.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Serilog;
using SailPlayPlugin.App.Helpers;
using System;
using System.Linq;

namespace SailPlayPlugin.App.Extensions.Order
{
	public static class OrderProductsExtensions
	{
		/// <summary>
		/// Failures are reported to the operator and not thrown. The order is then re-read from the
		/// order list by id, and Single throws if no order matches, including when order is null.
		/// </summary>
		public static IOrder AddSailPlayPreferenceProduct(this IOrder order, System.Guid productId, Resto.Front.Api.IOperationService operationService = null)
		{
			try
			{
				if (operationService == null)
					operationService = PluginContext.Operations;

				// The product is always looked up through PluginContext.Operations, even when a
				// different operationService is supplied.
				var product = PluginContext.Operations.GetProductById(productId);

				var guest = order.Guests
					.AsEnumerable()
					.FirstOrDefault();

				var editSession = operationService.CreateEditSession();

				// Adds one unit to the first guest; guest is null if the order has none.
				editSession.AddOrderProductItem(1, product, order, guest);

				editSession.SubmitChanges(operationService);

				PluginContext.Operations.AddNotificationMessage(string.Format(CultureHelper.GetCultureString("string_dish_been_added"), product?.Name));
			}
			catch (EntityNotFoundException ex)
			{
				Log.Warning(
					"When adding a gift item, no product was found with {ProductId}. Error: {ErrorMessage}",
					productId, ex.Message);

				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_add_position"));
			}
			catch (ConstraintViolationException ex)
			{
				Log.Error(ex, ex.Message);

				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_add_position"));
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);

				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_add_position"));
			}

			return PluginContext
					.Operations
					.GetOrders()
					.Single(x => x.Id == order?.Id);
		}

		public static IOrder AddOrderProductGiftItem(this IOrder order, Resto.Front.Api.Data.Assortment.IProduct product,
			decimal amount, decimal? price = default, Resto.Front.Api.IOperationService operationService = null)
		{
			if (order == null)
				throw new ArgumentNullException(nameof(order));

			if (product == null)
				throw new ArgumentNullException(nameof(product));

			// A missing price becomes 0, so the gift position is free unless a price is given.
			price = price ?? 0;
			operationService = operationService ?? PluginContext.Operations;

			// The id is generated up front so the same value identifies the new position and the
			// key of its gift flag.
			var uuid = Guid.NewGuid();
			var guest = order.Guests.AsEnumerable().FirstOrDefault();

			order = order.GetCurrentVersion();
			var editSession = operationService.CreateEditSession();

			editSession.AddOrderProductItem(uuid, amount, product, order, guest, null, OrderItemCourse.COURSE_SERVED_BY_DEFAULT, price);

			editSession.SubmitChanges(operationService);

			// The gift flag is written only after the position has been submitted, through the
			// same operation service.
			order.SetPositionAsGift(uuid, operationService);

			return order;
		}
	}
}
