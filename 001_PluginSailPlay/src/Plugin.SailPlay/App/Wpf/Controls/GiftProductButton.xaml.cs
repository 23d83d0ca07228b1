/*
 * Shows one product's name and price as a button whose command parameter is the product id, or a
 * not-found state when the lookup fails. Setting ProductId runs a static callback that forwards to
 * an overridable handler. That handler looks the product up through PluginContext.Operations and
 * also shows a stop-list marker when selling the product is restricted.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Plugin.SailPlay.App.Helpers;

namespace Plugin.SailPlay.App.Wpf.Controls
{
    /// <summary>
    /// Логика взаимодействия для GiftProductButton.xaml
    /// </summary>
    public partial class GiftProductButton
    {
        /// <summary>
        /// Инциализация
        /// </summary>
        public GiftProductButton()
        {
            InitializeComponent();
            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Ид товара
        /// </summary>
        public Guid ProductId
        {
            get => (Guid)GetValue(ProductIdProperty);
            set => SetValue(ProductIdProperty, value);
        }

        /// <summary>
        /// Команда добавления товара
        /// </summary>
        public ICommand AddProductCommand
        {
            get => (ICommand)GetValue(AddProductCommandProperty);
            set => SetValue(AddProductCommandProperty, value);
        }

        /// <summary>
        /// id товара
        /// </summary>
        public static readonly DependencyProperty ProductIdProperty = DependencyProperty.Register(
            "ProductId", typeof(Guid), typeof(GiftProductButton), new PropertyMetadata(OnProductIdChangedCallBack));

        /// <summary>
        /// Команда добавления товара
        /// </summary>
        public static readonly DependencyProperty AddProductCommandProperty = DependencyProperty.Register(
            "AddProductCommand", typeof(ICommand), typeof(GiftProductButton), new UIPropertyMetadata());

        /// <summary>
        /// Guid's default is Guid.Empty, so assigning Guid.Empty to a fresh button never reaches
        /// this callback, and the XAML-defined initial state stays.
        /// </summary>
        private static void OnProductIdChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((GiftProductButton)sender).OnProductIdChanged((Guid)e.NewValue);
        }

        /// <summary>
        /// Обработчик изменения значения Id товара
        /// </summary>
        /// <param name="value">Новое значение</param>
        protected virtual void OnProductIdChanged(Guid value)
        {
            try
            {
                // The product view is shown before the lookup, and the catch block reverses these
                // two settings if anything below throws.
                NoPanel.Visibility = Visibility.Hidden;
                ProductButton.Visibility = Visibility.Visible;
                var product = PluginContext.Operations.GetProductById(value);
                ProductNameTextBlock.Text = product.Name;
                // The format "0.#" keeps at most one decimal place and drops a trailing zero, so
                // 12.46 prints as "12.5" and 12.0 prints as "12".
                ProductPriceTextBlock.Text = product.Price.ToString("0.#");
                ProductButton.CommandParameter = ProductId;
                // A product without a Scale passes a null size to the stop-list check.
                if (PluginContext.Operations.IsStopListProductSellingRestricted(product,
                        product.Scale?.DefaultSize))
                {
                    StopListTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    StopListTextBlock.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                // Any exception from the lookup, from the stop-list check, or from reading a
                // missing product lands here and shows a localized not-found name with a price of
                // 0.
                ProductNameTextBlock.Text = CultureHelper.GetCultureString("string_product_not_found");
                ProductPriceTextBlock.Text = "0";
                NoPanel.Visibility = Visibility.Visible;
                ProductButton.Visibility = Visibility.Hidden;
            }
        }
    }
}
