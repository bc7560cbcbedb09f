using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace SailPlayPlugin.App.Extensions
{
    /// <summary>
    /// Helpers over IOperationService for finding SailPlay payment types, detaching the order's
    /// guest and showing on-screen messages.
    /// </summary>
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Извлекает тип оплаты SailPlay
        /// </summary>
        public static IPaymentType? GetSailPlayPaymentType(this IOperationService? operationService)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            // The name match ignores case and takes the first match.
            var paymentType = operationService
                .GetPaymentTypes()
                .FirstOrDefault(i => i.Name.Equals("SailPlay", StringComparison.OrdinalIgnoreCase));
            if (paymentType is null)
            {
                // Reached only when no type is named "SailPlay". SingleOrDefault throws if more
                // than one type has this payment system key. The key is read through
                // PluginContext.Operations, not the passed service.
                paymentType = operationService.GetPaymentTypes().SingleOrDefault(item => PluginContext.Operations.GetPaymentSystemKey(item) == "SailPlay Pay");
            }
            return paymentType;
        }

        /// <summary>
        /// Извлекает тип оплаты SailPlay скидки
        /// </summary>
        public static IPaymentType? GetSailPlayDiscountPaymentType(this IOperationService? operationService)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            // Here the payment system key is checked before the names, the reverse of the order
            // used for the SailPlay type.
            var paymentType = operationService
                .GetPaymentTypes()
                .FirstOrDefault(item => PluginContext.Operations.GetPaymentSystemKey(item) == "SailPlay discount");
            if (paymentType is null)
            {
                paymentType = operationService.GetPaymentTypes().FirstOrDefault(i =>
                    i.Name.Equals("SailPlayDiscount", System.StringComparison.OrdinalIgnoreCase) ||
                    i.Name.Equals("Скидка Norvimex Club", System.StringComparison.OrdinalIgnoreCase)
                );
            }

            return paymentType;
        }

        public static void RemoveOrderClient(this IOperationService operationService, IOrder order)
        {
            // Only the first customer id is used. A null CustomerIds or an empty id leaves the
            // order unchanged.
            var guestId = order.CustomerIds?.AsEnumerable().FirstOrDefault();
            if (guestId is not null && guestId != Guid.Empty)
            {
                var client = operationService.TryGetClientById(guestId.Value);
                // A guest missing from the local client database is logged and left on the order.
                if (client is null)
                {
                    Serilog.Log.Information("The guest added to the order was not found in the iiko database.");
                    return;
                }

                // This resolves to the API's own overload that takes credentials, not to this
                // extension.
                operationService.RemoveOrderClient(PluginContext.Credentials, order, client);
            }
        }

        /// <summary>
        /// Отображает сообщение об ошибке на экране
        /// </summary>
        /// <param name="operationService"> Шлюз для получения доступа к открытым запросам, данным, обработчикам событий и т.д. </param>
        /// <param name="message"> Текст сообщения </param>
        /// <param name="timeout"> Время, в течение которого будет отображаться сообщение </param>
        public static void AddErrorMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            // Any failure while displaying is logged and swallowed, so a message never breaks the
            // caller's flow.
            try
            {
                // Errors stay on screen 8 seconds by default, warnings 4 and notifications 2.
                timeout ??= TimeSpan.FromSeconds(8);
                if (operationService == null)
                    return;
                if (string.IsNullOrWhiteSpace(message))
                    return;

                // With three arguments this binds to the API's instance method, so the extension
                // does not call itself.
                operationService.AddErrorMessage(message, nameof(SailPlayPlugin), timeout);
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, exception.Message);
            }
        }

        /// <summary>
        /// Отображает уведомление на экране
        /// </summary>
        /// <param name="operationService"> Шлюз для получения доступа к открытым запросам, данным, обработчикам событий и т.д. </param>
        /// <param name="message"> Текст сообщения </param>
        /// <param name="timeout"> Время, в течение которого будет отображаться сообщение </param>
        public static void AddNotificationMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            try
            {
                timeout ??= TimeSpan.FromSeconds(2);
                if (operationService == null)
                    return;
                if (string.IsNullOrWhiteSpace(message))
                    return;

                operationService.AddNotificationMessage(message, nameof(SailPlayPlugin), timeout);
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, exception.Message);
            }
        }

        /// <summary>
        /// Отображает предупреждение на экране
        /// </summary>
        /// <param name="operationService"> Шлюз для получения доступа к открытым запросам, данным, обработчикам событий и т.д. </param>
        /// <param name="message"> Текст сообщения </param>
        /// <param name="timeout"> Время, в течение которого будет отображаться сообщение </param>
        public static void AddWarningMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
        {
            try
            {
                timeout ??= TimeSpan.FromSeconds(4);
                if (operationService == null)
                    return;
                if (string.IsNullOrWhiteSpace(message))
                    return;

                operationService.AddWarningMessage(message, nameof(SailPlayPlugin), timeout);
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, exception.Message);
            }
        }
    }
}
