using System.Windows;
using Resto.Front.Api.UI;

namespace Plugin.SailPlay.App.Helpers
{
    /// <summary>Ввод текста с экранной клавиатуры iikoFront.</summary>
    public static class KeyboardHelper
    {
        /// <summary>Сворачивает окно, показывает клавиатуру и возвращает введённый текст (при отмене - исходный).</summary>
        public static string ShowKeyboard(IViewManager viewManager, Window window, string title, string text, int maxLength)
        {
            // Window state is read and changed through the Dispatcher, so this can be called off
            // the UI thread.
            var state = window.Dispatcher.Invoke(() => window.WindowState);
            try
            {
                window.Dispatcher.Invoke(() => window.WindowState = WindowState.Minimized);
                // A null result, as on cancel, keeps the original text.
                return viewManager.ShowKeyboard(title, text, false, maxLength, false, false) ?? text;
            }
            finally
            {
                // Runs in finally, so the previous state comes back even if ShowKeyboard throws.
                window.Dispatcher.Invoke(() => window.WindowState = state);
            }
        }
    }
}
