using ReactiveUI;
using Splat;
using System;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Converters
{
    /// <summary>
    /// Конвертер в состояние окна (WindowState) [True -> Minimized, остальное Maximized]
    /// </summary>
    public class TrueToMinimizedConverter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Конвертер в состояние окна (WindowState) [True -> Minimized, остальное Maximized]
        /// </summary>
        public TrueToMinimizedConverter()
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
            if (fromType == typeof(bool) && toType == typeof(WindowState))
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
                result = @bool ? WindowState.Minimized : WindowState.Maximized;
                return true;
            }
            else
            {
                result = WindowState.Maximized;
                return false;
            }
        }
    }
}
