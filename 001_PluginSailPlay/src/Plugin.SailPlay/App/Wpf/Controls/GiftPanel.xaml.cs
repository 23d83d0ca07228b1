/*
 * Shows a titled gift offer and passes its product id down to an embedded GiftProductButton. Text
 * and ProductId are dependency properties. Their static change callbacks cast the sender back to
 * GiftPanel and call overridable instance handlers, which push the new values into named XAML
 * elements. A null ProductId becomes Guid.Empty on the button, so the button's own lookup logic
 * decides what is displayed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Controls
{
    /// <summary>
    /// Логика взаимодействия для GiftPanel.xaml
    /// </summary>
    public partial class GiftPanel
    {
        /// <summary>
        /// Инциализация
        /// </summary>
        public GiftPanel()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML tree is already built when the language
            // dictionary is applied to this control.
            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Текст
        /// </summary>
        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Ид товара
        /// </summary>
        public Guid? ProductId
        {
            get => (Guid?) GetValue(ProductIdProperty);
            set => SetValue(ProductIdProperty, value);
        }

        /// <summary>
        /// Команда добавления товара
        /// </summary>
        public ICommand AddProductCommand
        {
            get => (ICommand) GetValue(AddProductCommandProperty);
            set => SetValue(AddProductCommandProperty, value);
        }

        /// <summary>
        /// Текст выводимого сообщения
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(GiftPanel), new PropertyMetadata(OnTextChangedCallBack));

        /// <summary>
        /// id товара
        /// </summary>
        public static readonly DependencyProperty ProductIdProperty = DependencyProperty.Register(
            "ProductId", typeof(Guid?), typeof(GiftPanel), new PropertyMetadata(OnProductIdChangedCallBack));

        /// <summary>
        /// Команда добавления товара
        /// </summary>
        public static readonly DependencyProperty AddProductCommandProperty = DependencyProperty.Register(
            "AddProductCommand", typeof(ICommand), typeof(GiftPanel), new UIPropertyMetadata());

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so assigning the same string
        /// twice updates TitleTextBlock once.
        /// </summary>
        private static void OnTextChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((GiftPanel) sender).OnTextChanged((string) e.NewValue);
        }

        /// <summary>
        /// The property's default is null, so this fires on the first non-null assignment and then
        /// on any later change, including a change back to null.
        /// </summary>
        private static void OnProductIdChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((GiftPanel) sender).OnProductIdChanged((Guid?) e.NewValue);
        }

        /// <summary>
        /// Обработчик изменения значения Text
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnTextChanged(string value)
        {
            TitleTextBlock.Text = value;
        }

        /// <summary>
        /// Обработчик изменения значения Id товара
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnProductIdChanged(Guid? value)
        {
            // The button's property is a non-nullable Guid, so null is mapped to Guid.Empty. If
            // the button already holds Guid.Empty, WPF sees no change and the button keeps its
            // current display.
            if (!value.HasValue)
            {
                GiftProductButton.ProductId = Guid.Empty;
            }
            else
            {
                // ProductId already holds the new value when the callback runs, so this is the
                // same as value.Value.
                GiftProductButton.ProductId = ProductId.Value;
            }
        }
    }
}
