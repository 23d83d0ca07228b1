/*
 * Adds UI helpers on the view manager. One repeats the marketing calculation for an order while
 * the operator agrees after each failure. The other reads keyboard input, falling back to the
 * starting text.
 */
using System;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Extensions
{
    public static class ViewManagerExtensions
    {
        public static void ShowRetryCalcIfError(this IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            try
            {
                if (viewManager is { })
                {
                    // A result counts as failed when it is null or its Status is not default. The
                    // Yes/No popup appears only for failed results, and a retry happens only when
                    // the operator answers yes. Up to 20 retries means at most 21 calculation
                    // calls, and the last result is then kept. Exceptions from the calls are
                    // caught below and logged.
                    Policy.HandleResult<Clients.SailPlay.ResponceContent.CalcResponceContent>(item =>
                            (item == null || item.Status != default) && viewManager.ShowYesNoPopup(CultureHelper.GetCultureString("string_share_calculation_error"), CultureHelper.GetCultureString("string_failed_to_calculate_shares_for_this_order")))
                        .Retry(20, onRetry: (restResponse, retryNumber, context) =>
                        {
                            Log.Information("The request for the calculation of shares was unsuccessful, the user was prompted to repeat.");
                        })
                        .Execute(() => order.MarketingActionCalc(operationService).GetMarketingActionCalcData());
                }
                else
                {
                    Log.Information("To re-request the calc, _viewManager was needed, it was empty, the re-request was skipped.");
                    // Without a view manager the calculation runs once, and its result is not
                    // checked.
                    order.MarketingActionCalc(operationService);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// A null keyboard result is replaced by initialText, so callers never get null back unless
        /// initialText is null.
        /// </summary>
        public static string FromKeyboard(this IViewManager viewManager, string name, string initialText = "", bool isMultiline = true,
            int maxLength = int.MaxValue, bool capitalize = false, bool isPassword = false)
            => viewManager.ShowKeyboard(name, initialText, isMultiline, maxLength, capitalize, isPassword) ?? initialText;
    }
}
