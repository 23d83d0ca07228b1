/*
 * Recognises quick check-in barcode strings by prefix, parses them into a QuickCheckin through
 * QuickCheckinHelper, and maps a QuickCheckin back to a string. Convert repeats the prefix checks
 * of CanProcess.
 */
using System;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Services;
using YandexPay.Sdk.Interfaces;

namespace Plugin.SailPlay.App.Converters.Transforms;

public class QuickCheckinTransformer : IStringTransformer
{
    public bool CanProcess(string input)
    {
        return input.StartsWith("s_p:") || input.StartsWith("s-p:") || input.StartsWith("ы_зЖ");
    }

    public object Convert(string input)
    {
        // Latin-prefixed text is used as is. The Cyrillic-prefixed form first goes through
        // ConvertRuToEn. Null or any other prefix throws ArgumentOutOfRangeException.
        var text = input switch 
        {
            var t when t is not null && (t.StartsWith("s_p:") || t.StartsWith("s-p:")) => t,
            var t when t is not null && t.StartsWith("ы_зЖ") => KeyboardLayoutConverter.ConvertRuToEn(t),
            _ => throw new ArgumentOutOfRangeException(nameof(input), input, null)
        };
        
        Resto.Front.Api.PluginContext.Log.Info($"[QuickCheckinTransformer] - {text}");
        
        return QuickCheckinHelper.ConvertFromBarcode(text);
    }
    
    public string Revert(object value)
    {
        if (value is QuickCheckin quickCheckin)
        {
            // Returns the guest's YandexPaymentToken, not the scanned text.
            return quickCheckin.GuestInfo.YandexPaymentToken;
        }

        throw new ArgumentException($"Cannot convert {value.GetType().Name} to a string");
    }

    public Type TargetType => typeof(QuickCheckin);
}
