/*
 * Flags order positions as gifts by storing true under a per-position external data key; a
 * position that was never flagged reads as false.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors.Stubs;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
	public static class OrderGiftDataExtensions
	{
		private const string PositionAsGiftKey = "PositionAsGift:{0}";

		public static bool PositionIsGift(this IOrder order, Guid positionId) =>
			order.GetExternalData<bool?>(string.Format(PositionAsGiftKey, positionId)) ?? false;

		public static IOrder SetPositionAsGift(this IOrder order, Guid positionId, Resto.Front.Api.IOperationService operationService = null) =>
			order.TrySetExternalData(string.Format(PositionAsGiftKey, positionId), true, operationService);
	}
}
