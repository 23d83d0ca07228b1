using System;
using System.Linq;
using ReactiveUI;
using Splat;

namespace Plugin.SailPlay.App.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представление пин-кода
    /// </summary>
    public class PinCodePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конвертирует номер пин-кода в маску для отображения и ввода
        /// </summary>
        /// <param name="value">Пин-код</param>
        /// <returns>Маска</returns>
        public static string FormatPinCodeNumber(string value)
        {
            return string.Join(" ", value.ToArray());
        }

        /// <summary>
        /// Возвращает приоритетность конвертации
        /// </summary>
        /// <param name="fromType">Тип исходного значения</param>
        /// <param name="toType">Тип конвертируемого значения</param>
        /// <returns>Приоритетность конвертации</returns>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(string) && toType == typeof(string))
                return 100;
            else return 0;
        }
        /// <summary>
        /// Конвертация
        /// </summary>
        /// <param name="pin">Исходное значение</param>
        /// <returns>Результат конвертации</returns>
        public string Convert(string pin)
        {
            if (TryConvert(pin, typeof(string), null, out var result))
                return (string)result;
            else return pin;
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
            if (from is string @value)
            {
                result = FormatPinCodeNumber(@value);
                return true;
            }
            else
            {
                result = from;
                return false;
            }
        }
    }
}
