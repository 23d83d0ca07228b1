/*
 * Displays a coloured notification bar with a title and optional body text. Type, Title and Text
 * are dependency properties, and each change goes through a static callback to an overridable
 * handler. The handlers update named XAML elements and the control's own Visibility. Type picks
 * the MainGrid background and can hide the bar. Title shows or hides the bar depending on whether
 * it is blank. Text only toggles the body block and the title alignment. Because both Type and
 * Title write Visibility, the result depends on which one was set last.
 */
using System.Windows;
using System.Windows.Media;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Controls
{
    /// <summary>
    /// Логика взаимодействия для NotificationBar.xaml
    /// </summary>
    public partial class NotificationBar
    {
        /// <summary>
        /// Тип оповещения (определяет шаблон)
        /// </summary>
        public enum NotificationType
        {
            None, //скрывает панель
            /// <summary>
            /// Each of these three values gives MainGrid its own background in OnTypeChanged.
            /// </summary>
            Error,
            Warning,
            Information
        }

        /// <summary>
        /// Инциализация
        /// </summary>
        public NotificationBar()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
            // The property defaults are null for the strings and None for Type. The two empty
            // strings therefore do trigger their callbacks, which start the bar hidden with a
            // centred title. Assigning None matches the default and triggers nothing.
            Title = string.Empty;
            Text = string.Empty;
            Type = NotificationType.None;
        }

        /// <summary>
        /// Тип оповещения (определяет шаблон)
        /// </summary>
        public NotificationType Type
        {
            get => (NotificationType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        /// <summary>
        /// Заголовок панели
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Текст оповещения
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Тип оповещения (определяет шаблон)
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(NotificationType), typeof(NotificationBar),
                new PropertyMetadata(OnTypeChangedCallBack));

        /// <summary>
        /// Заголовок панели
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(NotificationBar),
                new PropertyMetadata(OnTitleChangedCallBack));

        /// <summary>
        /// Текст оповещения
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NotificationBar),
                new PropertyMetadata(OnTextChangedCallBack));

        /// <summary>
        /// Обработчик назначения DependencyProperty при создании экземпляра класса
        /// </summary>
        /// <param name="sender">Dependency objevct</param>
        /// <param name="e">Аргументы изменения DependencyProperty</param>
        private static void OnTypeChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((NotificationBar)sender).OnTypeChanged((NotificationType)e.NewValue);
        }

        private static void OnTitleChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((NotificationBar)sender).OnTitleChanged((string)e.NewValue);
        }

        private static void OnTextChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((NotificationBar)sender).OnTextChanged((string)e.NewValue);
        }

        /// <summary>
        /// Обработчик изменения типа оповещения
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnTypeChanged(NotificationType value)
        {
            // Shows the bar only for a real type with a non-blank title. Error with the title
            // "Saved" becomes visible, while Error with a blank title leaves Visibility as it was.
            if (value != NotificationType.None && !string.IsNullOrWhiteSpace(Title))
                Visibility = Visibility.Visible;

            // Each case builds a fresh brush by parsing its hex string.
            switch (value)
            {
                case NotificationType.Error:
                    {
                        MainGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#ED5837");
                        break;
                    }
                case NotificationType.Warning:
                    {
                        MainGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFA800");

                        break;
                    }
                case NotificationType.Information:
                    {
                        MainGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#70B96C");
                        break;
                    }
                case NotificationType.None:
                    {
                        // None hides the bar but leaves the previous background in place, so a
                        // later non-blank Title shows the bar again in the last colour used.
                        Visibility = Visibility.Hidden;
                        break;
                    }
            }

        }

        /// <summary>
        /// Обработчик изменения заголовка
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnTitleChanged(string value)
        {
            // Blank covers null, empty and whitespace-only titles. A non-blank title makes the bar
            // visible whatever the Type is, even None.
            if (string.IsNullOrWhiteSpace(value))
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                TitleTextBlock.Text = value;
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Обработчик изменения текста
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnTextChanged(string value)
        {
            TextTextBlock.Text = value;
            // With no body text the title is centred, and once text is present the title switches
            // to left alignment. Whitespace-only text counts as no text, although it is still
            // written to the block.
            if (string.IsNullOrWhiteSpace(value))
            {
                TextTextBlock.Visibility = Visibility.Hidden;
                TitleTextBlock.TextAlignment = TextAlignment.Center;
            }
            else
            {
                TextTextBlock.Visibility = Visibility.Visible;
                TitleTextBlock.TextAlignment = TextAlignment.Left;
            }
        }
    }
}
