/*
 * Reruns the promotion calculation for an order and asks the cashier whether to try again while it
 * fails. With a view manager present, a Polly retry policy executes MarketingActionCalc and
 * inspects the stored result. A missing or unsuccessful result minimizes the given window and
 * shows a yes/no popup; only a yes maximizes the window and triggers another attempt, up to 20
 * retries. Without a view manager the calculation runs once with no prompt. Any exception,
 * including those rethrown by MarketingActionCalc, is logged and not passed to the caller.
 */
using System;
using System.Windows;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;

namespace SailPlayPlugin.App.Extensions
{
    public static class ViewManagerExtensions
    {
        public static void ShowRetryCalcIfError(this IViewManager viewManager, IOperationService operationService, IOrder order, Window window)
        {
            try
            {
                if (viewManager != null)
                {
                    Policy
                    .HandleResult<Awesome.Iiko.SailPlayClients.ResponceContent.CalcResponceContent>(item =>
                    {
                        if (item != null && item.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Success)
                            return false;
                        // Window state changes go through the window's Dispatcher so they run on
                        // its UI thread.
                        window.Dispatcher.Invoke(() => window.WindowState = WindowState.Minimized);
                        var retry = viewManager.ShowYesNoPopup(CultureHelper.GetCultureString("string_promotion_calculation_error"), CultureHelper.GetCultureString("string_failed_to_calculate_promotions_for_this_order"));
                        if (retry)
                            window.Dispatcher.Invoke(() => window.WindowState = WindowState.Maximized);
                        return retry;
                    })
                    .Retry(20, (restResponse, retryNumber, context) =>
                    {
                        Serilog.Log.Information("The request for the calculation of shares was unsuccessful, the user was prompted to repeat.");
                    })
                    .Execute(() =>
                    {
                        return OrderCalcDataExtensions.MarketingActionCalc(order, operationService).GetMarketingActionCalcData();
                    });
                }
                else
                {
                    Serilog.Log.Information("To re-request the calc, _viewManager was needed, it was empty, the re-request was skipped.");
                    OrderCalcDataExtensions.MarketingActionCalc(order, operationService);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, ex.Message);
            }
        }
    }
}
