/*
 * Contract for two views: a payment confirmation view, and a scan view that returns a string.
 */
namespace YandexPay.Sdk.Services
{
    public interface IYPayViewService
    {
        void ShowPaymentConfirmView();
        string ShowScanRequestHandlingView();
    }
}
