/*
 * Two-way contract between strings and objects, with a test of whether an input is accepted.
 */
namespace YandexPay.Sdk.Interfaces
{
    public interface IStringTransformer
    {
        bool CanProcess(string input);
        object Convert(string input);
        string Revert(object value);
    }
}
