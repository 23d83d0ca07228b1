using System.Windows;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Controls
{
    /// <summary>
    /// Логика взаимодействия для LoadPanel.xaml
    /// </summary>
    public partial class LoadPanel
    {
        /// <summary>
        /// Инциализация
        /// </summary>
        public LoadPanel()
        {
            // Called after InitializeComponent so that the language dictionary is applied to the
            // tree already loaded from XAML.
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Текст выводимого сообщения
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Текст выводимого сообщения
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(LoadPanel), new PropertyMetadata(OnTextChangedCallBack));

        /// <summary>
        /// Обработчик назначения DependencyProperty при создании экземпляра класса
        /// </summary>
        /// <param name="sender">Dependency objevct</param>
        /// <param name="e">Аргументы изменения DependencyProperty</param>
        private static void OnTextChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((LoadPanel)sender).OnTextChanged((string)e.NewValue);
        }

        /// <summary>
        /// Обработчик изменения значения Text
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnTextChanged(string value)
        {
            // Null is passed through to the text block unchanged. Only one-way sync from Text to
            // the block.
            message.Text = value;
        }
    }
}
