/*
 * Pass-through transformer for strings beginning with "p.on" or "s.on": Convert returns the input
 * unchanged, and Revert returns a string value or throws for anything else.
 */
using System;
using YandexPay.Sdk.Interfaces;

namespace Plugin.SailPlay.App.Converters.Transforms;

public class StringTransformer : IStringTransformer
{
    public bool CanProcess(string input)
    {
        // The prefix match is case-sensitive.
        return input.StartsWith("p.on") || input.StartsWith("s.on");
    }

    public object Convert(string input)
    {
        return input;
    }

    public string Revert(object value)
    {        
        if (value is string result)
        {
            return result;
        }
        else
        {
            throw new ArgumentException($"Cannot convert {value.GetType().Name} to a string");
        }
    }

    public Type TargetType => typeof(string);
}
