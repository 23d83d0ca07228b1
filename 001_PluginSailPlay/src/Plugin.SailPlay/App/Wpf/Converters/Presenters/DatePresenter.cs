using System;
using ReactiveUI;
using Splat;

namespace Plugin.SailPlay.App.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представление даты
    /// </summary>
    public class DatePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конвертирование даты
        /// </summary>
        /// <param name="value">Дата</param>
        /// <returns>Маска</returns>
        public static string FormatDate(string value)
        {
            // Null is treated as empty. It then fails to parse and yields the placeholder instead
            // of throwing.
            value = value ?? string.Empty;
            
            // TryParse uses the current culture, so the same input can parse differently per
            // machine. The dots in "dd.MM.yyyy" are literal, not culture separators.
            if (DateTime.TryParse(value, out var date))
                return date.ToString("dd.MM.yyyy");
            else return "__.__.____";
        }

        /// <summary>
        /// Возвращает приоритетность конвертации
        /// </summary>
        /// <param name="fromType">Тип исходного значения</param>
        /// <param name="toType">Тип конвертируемого значения</param>
        /// <returns>Приоритетность конвертации</returns>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Only string-to-string bindings select this converter. Affinity 0 tells ReactiveUI
            // not to use it.
            if (fromType == typeof(string) && toType == typeof(string))
                return 100;

            return 0;
        }
        /// <summary>
        /// Конвертация
        /// </summary>
        /// <param name="date">Исходное значение</param>
        /// <returns>Результат конвертации</returns>
        public string Convert(string date)
        {
            // A null date is not a string, so TryConvert fails and null is returned.
            // FormatDate(null) would give the placeholder instead.
            if (TryConvert(date, typeof(string), null, out var result))
                return (string)result;
            return date;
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
            // Every string succeeds, including unparseable ones, which become "__.__.____". Only
            // non-string input reports failure.
            if (from is string @value)
            {
                result = FormatDate(@value);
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
