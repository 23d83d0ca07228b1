/*
 * Runs the input through the first transformer that accepts it, returning Revert of Convert's
 * output; no match or any thrown exception is logged and yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YandexPay.Sdk.Interfaces;

namespace YandexPay.Sdk.Services
{
    public class TransformerProcessor
    {
        private readonly IEnumerable<IStringTransformer> _transformers;

        public TransformerProcessor(IEnumerable<IStringTransformer> transformers)
        {
            _transformers = transformers;
        }

        public string Process(string input)
        {
            try
            {
                // When several transformers accept the input, only the earliest in sequence order
                // runs.
                var transformer = _transformers.FirstOrDefault(t => t.CanProcess(input));
                if (transformer == null)
                {
                    throw new InvalidOperationException("Unknown QR payload");
                }
                return transformer.Revert(transformer.Convert(input));
            }
            catch (Exception ex)
            {
                // The no-match exception above is caught here too, so callers get String.Empty
                // rather than an exception.
                Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
                return String.Empty;
            }
        }

    }
}
