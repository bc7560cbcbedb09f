/*
 * Stores typed values in an order's external data as JSON wrapped in OrderExternalData<T>, and
 * reads them back. TrySetExternalData writes through SetExternalData with up to five immediate
 * retries while the order is in use. On a remoting failure it repeats the write with
 * PluginContext.Operations instead of the supplied service. If the order stays locked, it falls
 * back to writing inside an edit of the current order. GetExternalData looks up the key and
 * unwraps Data.
 */
using Polly;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Models;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
	public static class OrderExternalDataExtensions
	{
		public static IOrder TrySetExternalData<T>(this IOrder order, string key, T data, Resto.Front.Api.IOperationService operationService = null)
		{
			if (order == null)
				return order;

			OrderExternalData<T> externalData = null;

			// Five retries with a zero wait, so a locked order gets up to six back-to-back
			// attempts before EntityAlreadyInUseException escapes to the catch clauses below.
			var waitAndRetry = Policy
				.Handle<EntityAlreadyInUseException>()
				.WaitAndRetry(
					5,
					item => TimeSpan.Zero,
					(ex, timeSpan, retryNumber, context) =>
					{
						Log.Information(
							"Set external data failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.",
							ex.GetType(), ex.Message, timeSpan, retryNumber);
					}
				);

			// Fallback for a locked order: writes using the operation service supplied in the edit
			// callback's arguments. NotSupportedException is only logged and swallowed; any other
			// failure is logged and rethrown. externalData may still be null in these logs.
			void SetToCurrentOrder()
			{
				try
				{
					PluginContext.Operations.TryEditCurrentOrder(arg =>
					{
						externalData = OrderExternalDataExtensions.SetExternalData(order, key, data, arg.Item2);
					});
				}
				catch (NotSupportedException ex)
				{
					Log.Information(
						"External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
						order.Number, order.Id, key, externalData, ex.Message);
				}
				catch (Exception ex)
				{
					Log.Error(ex,
						"External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
						order.Number, order.Id, key, externalData, ex.Message);
					throw;
				}
			}

			try
			{
				waitAndRetry.Execute(() =>
				{
					externalData = OrderExternalDataExtensions.SetExternalData(order, key, data, operationService);
				});
			}
			catch (System.Runtime.Remoting.RemotingException)
			{
				try
				{
					waitAndRetry.Execute(() =>
					{
						externalData = OrderExternalDataExtensions.SetExternalData(order, key, data, PluginContext.Operations);
					});
				}
				catch (EntityAlreadyInUseException)
				{
					SetToCurrentOrder();
				}
			}
			catch (EntityAlreadyInUseException)
			{
				SetToCurrentOrder();
			}
			catch (Exception ex)
			{
				Log.Error(ex,
						"External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
						order.Number, order.Id, key, externalData, ex.Message);
				throw;
			}

			// Returns the caller's order instance; SetExternalData refreshes its own copy to the
			// current version.
			return order;
		}

		private static OrderExternalData<T> SetExternalData<T>(this IOrder order, string key, T data, Resto.Front.Api.IOperationService operationService = null)
		{
			if (order == null)
				return null;

			operationService = operationService ?? PluginContext.Operations;

			// Writes against the latest revision of the order rather than the possibly stale
			// instance passed in.
			order = order.GetCurrentVersion();
			var externalData = new OrderExternalData<T> { Data = data };
			var json = externalData.ToJson();

			var editSession = operationService.CreateEditSession();

			editSession.AddOrderExternalData(key, json, true, order);

			editSession.SubmitChanges(operationService);

			Log.Information(
				"Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}",
				order.Number, order.Id, key, externalData
				);

			return externalData;
		}

		public static T GetExternalData<T>(this IOrder order, string key)
		{
			var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key);
			// A missing key is replaced by an empty JSON object, so the wrapper's Data is left at
			// its default.
			return (data ?? "{}").FromJson<OrderExternalData<T>>().Data;
		}
	}
}
