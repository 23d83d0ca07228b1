/*
 * Picks one card BIN for an order from its payments. Each payment's external custom data is parsed
 * as JSON, and the BIN it holds must be 6 to 8 digits. Payment sums are added up per BIN, and the
 * BIN with the largest total is returned. GetCurrentVersion re-reads an order by its id so that
 * callers work with its latest state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api.Data.Payments;

namespace Plugin.SailPlay.App.Extensions.Order
{
    public static class OrderExtensions
    {
        /// <summary>
        /// A null order is looked up by Guid.Empty, and the result is whatever GetOrderById returns
        /// for that id.
        /// </summary>
        public static Resto.Front.Api.Data.Orders.IOrder GetCurrentVersion(this Resto.Front.Api.Data.Orders.IOrder order)
            => PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);

        /// <summary>
        /// The whole string must be 6 to 8 ASCII digits: "411111" and "41111122" match, while
        /// "41111" and "411111222" do not.
        /// </summary>
        private static readonly Regex BinRegex = new Regex("^[0-9]{6,8}$", RegexOptions.Compiled);

        private static void WriteLog(string message)
        {
        }

        public static string GetBinNumber(this Resto.Front.Api.Data.Orders.IOrder order)
        {
            WriteLog($"Starting collect data for attribute 'payment_bin'");

            // BIN mapped to the summed payment amount, so payments that share a BIN are merged.
            var data = new Dictionary<string, decimal>();
            foreach (var payment in order.Payments)
            {
                if (TryGetValidBin(payment, out var bin))
                {
                    if (!data.ContainsKey(bin))
                        data.Add(bin, 0);
                    // Example: payments of 100 and 50 with BIN 411111 and 200 with BIN 522222 give
                    // 411111→150 and 522222→200.
                    data[bin] += payment.Sum;

                    PluginContext.IikoLogger.Info($"Payment: {payment.Type.Name}, Bin: {bin}, Aggregated sum: {data[bin]}");
                }
            }

            // Returns null when no payment yields a valid BIN. OrderByDescending is stable, so on
            // equal sums the BIN first seen in payment order wins. In the example above the result
            // is 522222.
            return data.Any() ? data.OrderByDescending(x => x.Value).FirstOrDefault().Key : null;
        }

        /// <summary>
        /// Runs the checks in order, and the first one that fails returns false with bin left null.
        /// </summary>
        private static bool TryGetValidBin(IPaymentItem payment, out string bin)
        {
            bin = null;

            // Only external payment items are read, so a null or different AdditionalData type is
            // rejected.
            var ed = payment.AdditionalData as ExternalPaymentItemAdditionalData;
            if (ed == null)
            {
                WriteLog($"AdditionalData for payment {payment.Type.Name} has invalid type");
                return false;
            }

            if (string.IsNullOrWhiteSpace(ed.CustomData))
            {
                WriteLog($"CustomData for payment {payment.Type.Name} is empty");
                return false;
            }

            PluginContext.IikoLogger.Info($"Getting CustomData for payment {payment.Type.Name}: {ed.CustomData}");
            // Valid JSON can still fail to bind to PaymentBinData (for example a JSON array),
            // which is why the deserialization below is also guarded.
            if (!ed.CustomData.IsJson())
            {
                WriteLog($"CustomData for payment {payment.Type.Name} is not JSON");
                return false;
            }

            PaymentBinData paymentBinData;
            try
            {
                paymentBinData = JsonConvert.DeserializeObject<PaymentBinData>(ed.CustomData);
            }
            catch (Exception e)
            {
                PluginContext.IikoLogger.Error("Deserialization error for payment " + payment.Type.Name, e);
                return false;
            }

            // The null-conditional handles the JSON literal null, which deserializes to a null
            // object.
            if(string.IsNullOrWhiteSpace(paymentBinData?.Bin))
            {
                WriteLog($"Bin is empty for payment {payment.Type.Name}");
                return false;
            }

            if (!BinRegex.IsMatch(paymentBinData.Bin))
            {
                WriteLog($"Bin number {paymentBinData.Bin} for payment {payment.Type.Name} is invalid");
                return false;
            }

            bin = paymentBinData.Bin;
            return true;
        }
    }
}
