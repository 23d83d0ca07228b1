using System;
using System.Windows;
using ReactiveUI;
using Splat;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер в видимость (Visibility) [True -> Hidden]
    /// </summary>
    public class TrueToHiddenConverter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конвертер в видимость (Visibility) [True -> Hidden]
        /// </summary>
        public TrueToHiddenConverter()
        {
        }

        /// <summary>
        /// Возвращает приоритетность конвертации
        /// </summary>
        /// <param name="fromType">Тип исходного значения</param>
        /// <param name="toType">Тип конвертируемого значения</param>
        /// <returns>Приоритетность конвертации</returns>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Used only for bool-to-Visibility bindings. Other type pairs get affinity 0.
            if (fromType == typeof(bool) && toType == typeof(Visibility))
                return 100;

            return 0;
        }

        /// <summary>
        /// Конвертация
        /// </summary>
        /// <param name="from">Исходное значение</param>
        /// <param name="toType">Тип конвертируемого значения</param>
        /// <param name="conversionHint">Подсказка конвертации</param>
        /// <param name="result">Результат конвертации</param>
        /// <returns>Признак выполнения конвертации</returns>
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is bool @bool)
            {
                // Hidden, not Collapsed, so the element keeps its layout space while invisible.
                result = @bool ? Visibility.Hidden : Visibility.Visible;
                return true;
            }
            else
            {
                // Non-bool input reports failure but still sets the result to Visible.
                result = Visibility.Visible;
                return false;
            }
        }
    }
}
