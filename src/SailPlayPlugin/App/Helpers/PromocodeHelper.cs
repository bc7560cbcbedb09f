using System;
using Awesome.Iiko.SailPlayClients.Enums;
using SailPlayPlugin.App.Extensions;
using Serilog;

namespace SailPlayPlugin.App.Helpers
{
    /// <summary>
    /// Checks promo codes with SailPlay.
    /// </summary>
    public static class PromocodeHelper
    {
        /// <summary>
        /// Asks SailPlay whether the promo code can be used (by the guest with this phone when it is not null).
        /// When it cannot, the reason is shown to the cashier.
        /// </summary>
        public static bool CheckPromocode(string promocode, string phone)
        {
            try
            {
                var response = PluginContext.PromocodeClient.CheckPromocode(promocode, phone);
                var data = response.Data;

                // Only an Ok status accepts the code. A missing body or any other status counts as
                // a refusal.
                if (data != null && data.Status == ResponceStatus.Ok)
                {
                    return true;
                }

                // The server's message is used when a body exists. Otherwise the client's
                // transport error text is shown.
                var reason = data != null ? data.Message : response.ErrorMessage;
                Log.Information("Promo code {Promocode} refused for {Phone}: {Reason}", promocode, phone, reason);
                PluginContext.Operations.AddErrorMessage(
                    string.Format("string_promocode_cannot_be_applied".GetCultureString(), reason));

                return false;
            }
            catch (Exception exception)
            {
                // Exceptions are also shown to the cashier and treated as a refusal, so callers
                // only ever see true or false.
                Log.Error(exception, "Failed to check promo code {Promocode}: {ErrorMessage}", promocode, exception.Message);
                PluginContext.Operations.AddErrorMessage(
                    string.Format("string_promocode_cannot_be_applied".GetCultureString(), exception.Message));

                return false;
            }
        }
    }
}
