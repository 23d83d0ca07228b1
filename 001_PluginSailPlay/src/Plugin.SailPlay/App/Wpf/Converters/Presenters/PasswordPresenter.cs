using System;
using System.Linq;
using ReactiveUI;
using Splat;

namespace Plugin.SailPlay.App.Wpf.Converters.Presenters
{
    /// <summary>
    /// Представление пароля
    /// </summary>
    public class PasswordPresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конвертирование пароля
        /// </summary>
        /// <param name="value">Пароль</param>
        /// <returns>Маска</returns>
        public static string FormatPassword(string value)
        {
            return new string(value.Select(c => '*').ToArray());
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

            return 0;
        }

        /// <summary>
        /// Конвертация
        /// </summary>
        /// <param name="text">Исходное значение</param>
        /// <returns>Результат конвертации</returns>
        public string Convert(string text)
        {
            if (TryConvert(text, typeof(string), null, out var result))
                return (string)result;
            else return text;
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
                result = FormatPassword(@value);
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
