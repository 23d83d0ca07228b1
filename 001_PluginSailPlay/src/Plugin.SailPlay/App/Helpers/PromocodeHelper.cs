/*
 * Queries the SailPlay promocode client and turns its answers into statuses, operator messages and
 * parsed service text. CheckPromocode and TryGetServiceMessage run the same chain of checks: no
 * response, no data, a non-default status, a number missing from the result, a code that cannot be
 * applied. GetPromoCodeServiceMessage and GetPromoCodeButtons skip that chain and read the first
 * promocode's service message. GetMessage and GetButtons pull the "Message {...}" and "BUTTON
 * {...}" blocks out of that text. Each public lookup makes its own request, so asking for both the
 * message and the buttons queries twice.
 */
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Resto.Front.Api.Data.Orders;
using RestSharp;

namespace Plugin.SailPlay.App.Helpers
{
    public static class PromocodeHelper
    {
        /// <summary>
        /// Of these, CheckPromocode returns only Applied, NotFound, NotAvailable or TimeOut.
        /// </summary>
        public enum PromocodeStatus
        {
            Applied,
            NotFound,
            NotAvailable,
            Default,
            Disabled,
            TimeOut,
            MtsPassNotAvailable,
            MtsCashBackNotFound,
            MtsCashBackNotAvailable,
            MtsPassInactive
        }

        public static PromocodeStatus CheckPromocode(string promocodeString, string phone = null)
        {
            var response = PluginContext.PromocodeClient.SearchPromocode(promocodeString, new KeyValuePair<Clients.SailPlay.Params.UserIdParam, object>(Clients.SailPlay.Params.UserIdParam.PhoneNumber, phone));
            // A zero status code means no HTTP status arrived, for example after a network
            // failure. It is reported as TimeOut with no operator message.
            if (response.StatusCode == 0)
            {
                return PromocodeStatus.TimeOut;
            }

            // Missing data gives NotFound silently. A non-default response status, checked next,
            // also shows an operator error.
            if (response.Data is null)
            {
                return PromocodeStatus.NotFound;
            }

            PromocodesResponceContent responceData = response.Data;

            if (responceData is null || responceData.Status != ResponceStatus.Default)
            {
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_was_not_found"));
                return PromocodeStatus.NotFound;
            }

            // The response can list several promocodes. Only one whose number equals the input
            // ignoring case counts, e.g. "SALE10" matches "sale10".
            Promocode foundPromocode = responceData.Promocodes.FirstOrDefault(item => item.Number.Equals(promocodeString, System.StringComparison.OrdinalIgnoreCase));

            if (foundPromocode == null)
            {
                return PromocodeStatus.NotFound;
            }

            if (!foundPromocode.CanBeApplied)
            {
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_not_available_for_use"));
                return PromocodeStatus.NotAvailable;
            }

            return PromocodeStatus.Applied;
        }

        /// <summary>
        /// Repeats CheckPromocode's checks but returns text: null for any failure, an empty string
        /// for a usable code with no service message, and otherwise the first non-empty service
        /// message, unparsed.
        /// </summary>
        public static string TryGetServiceMessage(string promocodeString, string phone = null)
        {
            var response = PluginContext.PromocodeClient.SearchPromocode(promocodeString, new KeyValuePair<Clients.SailPlay.Params.UserIdParam, object>(Clients.SailPlay.Params.UserIdParam.PhoneNumber, phone));
            if (response.StatusCode == 0)
            {
                return null;
            }

            if (response.Data is null)
            {
                return null;
            }

            PromocodesResponceContent responceData = response.Data;

            if (responceData is null || responceData.Status != ResponceStatus.Default)
            {
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_was_not_found"));
                return null;
            }

            Promocode foundPromocode = responceData.Promocodes.FirstOrDefault(item => item.Number.Equals(promocodeString, System.StringComparison.OrdinalIgnoreCase));

            if (foundPromocode == null)
            {
                return null;
            }

            if (!foundPromocode.CanBeApplied)
            {
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_not_available_for_use"));
                return null;
            }

            string serviceMsg = foundPromocode.PossibleMarketingAction
                .FirstOrDefault(p => !string.IsNullOrEmpty(p.ServiceMsg))
                ?.ServiceMsg;

            return string.IsNullOrEmpty(serviceMsg) ? string.Empty : serviceMsg;
        }

        
        // mtspremium
        public static string CheckPromocodeMtsPremium(IOrder order)
        {
            // Sends the order's cart and device attributes for calculation instead of a code.
            // Returns an empty string when no data came back, and null when no marketing action
            // carries a service message.
            var orderAttributes = order.GetOrderAttributes();

            var response = PluginContext.PromocodeClient.SearchPromocodeMtsPremium(new Dictionary<Clients.SailPlay.Params.CalcParam, object>()
            {
                { Clients.SailPlay.Params.CalcParam.Cart, order.Items.GetCart(order) },
                { Clients.SailPlay.Params.CalcParam.OrderType, "1" },
                { Clients.SailPlay.Params.CalcParam.Device, orderAttributes }
            });

            if (response.Data == null)
            {
                return string.Empty;
            }

            MarketingAction promocodeResult = response.Data.PossibleMarketingActions.FirstOrDefault(p => !string.IsNullOrEmpty(p.ServiceMsg));

            return promocodeResult?.ServiceMsg;
        }


        /// <summary>
        /// Takes the first promocode in the response without matching its number or checking status
        /// or applicability. Returns null when there is no response or no service message, and an
        /// empty string when the message has no Message block.
        /// </summary>
        public static string GetPromoCodeServiceMessage(string promocodeString, string phone = null)
        {
            var response = PluginContext.PromocodeClient.SearchPromocode(promocodeString, new KeyValuePair<Clients.SailPlay.Params.UserIdParam, object>(Clients.SailPlay.Params.UserIdParam.PhoneNumber, phone));

            if (response != null && response.StatusCode != 0)
            {
                var serviceMessage = response.Data?.Promocodes.FirstOrDefault()?.PossibleMarketingAction
                    .FirstOrDefault(p => !string.IsNullOrEmpty(p.ServiceMsg))
                    ?.ServiceMsg;

                if (!string.IsNullOrEmpty(serviceMessage))
                {
                    return GetMessage(serviceMessage);
                }
            }

            return null;
        }
        

        /// <summary>
        /// Runs the same lookup as GetPromoCodeServiceMessage but returns the BUTTON block's
        /// labels; null when nothing is found.
        /// </summary>
        public static List<string> GetPromoCodeButtons(string promocodeString, string phone = null)
        {
            var response = PluginContext.PromocodeClient.SearchPromocode(promocodeString, new KeyValuePair<Clients.SailPlay.Params.UserIdParam, object>(Clients.SailPlay.Params.UserIdParam.PhoneNumber, phone));

            if (response != null && response.StatusCode != 0)
            {
                var serviceMessage = response.Data?.Promocodes.FirstOrDefault()?.PossibleMarketingAction
                    .FirstOrDefault(p => !string.IsNullOrEmpty(p.ServiceMsg))
                    ?.ServiceMsg;

                if (!string.IsNullOrEmpty(serviceMessage))
                {
                    return GetButtons(serviceMessage);
                }
            }

            return null;
        }

        /// <summary>
        /// Example: "Message {Hi} BUTTON {Yes, No}" gives ["Yes", "No"], since the text between
        /// "BUTTON {" and the next '}' is split on commas and trimmed. Markers are case-sensitive,
        /// blocks do not nest, and "BUTTON {}" yields one empty label.
        /// </summary>
        public static List<string> GetButtons(string serviceMsg)
        {
            int startButton = serviceMsg.IndexOf("BUTTON {");
            if (startButton == -1)
            {
                return null;
            }

            // The search starts at the marker, so a '}' that closes an earlier block is never
            // taken as this block's end.
            int endButton = serviceMsg.IndexOf('}', startButton);
            if (endButton == -1)
            {
                return null;
            }

            return serviceMsg.Substring(startButton + "BUTTON {".Length, endButton - startButton - "BUTTON {".Length)
                .Split(',')
                .Select(s => s.Trim())
                .ToList();
        }

        /// <summary>
        /// Example: "Message {Hi} BUTTON {Yes}" gives "Hi". Inner spaces are kept, so "Message { Hi
        /// }" gives " Hi ". A missing marker or closing brace gives an empty string, not null.
        /// </summary>
        public static string GetMessage(string serviceMsg)
        {
            int startMessage = serviceMsg.IndexOf("Message {");
            if (startMessage == -1)
            {
                return string.Empty;
            }

            int endMessage = serviceMsg.IndexOf('}', startMessage);
            if (endMessage == -1)
            {
                return string.Empty;
            }

            return serviceMsg.Substring(startMessage + "Message {".Length, endMessage - startMessage - "Message {".Length);
        }
    }
}
