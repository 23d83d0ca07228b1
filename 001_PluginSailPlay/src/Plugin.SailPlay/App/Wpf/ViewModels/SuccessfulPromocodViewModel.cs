/*
 * Backs a promocode screen that lists products a guest can add. Product visibility and the
 * cashback gift product id come from a SuccessfulPromocodModel, and commands add a product, go
 * back or continue through that model.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using System;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    internal class SuccessfulPromocodViewModel : BaseViewModel
    {
        #region Properties

        public SuccessfulPromocodModel Model => base.Model as SuccessfulPromocodModel;

        public Visibility ProductsVisible
        {
            get => Model?.ProductsVisible ?? Visibility.Hidden;
            set
            {
                Model.ProductsVisible = value;
            }
        }

        /// <summary>
        /// Nullable id: null when no model is present or when the model holds none.
        /// </summary>
        public Guid? CashbackGiftProductId
        {
            get => Model?.CashbackGiftProductId;
            set
            {
                Model.CashbackGiftProductId = value;
            }
        }
        #endregion Properties

        #region Commands
        /// <summary>
        /// The product id arrives as the command parameter, and CanAddProduct checks it before
        /// AddProduct can run.
        /// </summary>
        public RelayCommand<Guid?> AddProductCommand =>
            new RelayCommand<Guid?>(productId =>
            {
                Model?.AddProduct(productId);
            }, productId => Model?.CanAddProduct(productId) ?? false);

        public RelayCommand BackCommand =>
            new RelayCommand(_ =>
            {
                Model?.GoToBackPopUp();
            });

        /// <summary>
        /// Continue is enabled only when a model exists and its CanContinue returns true.
        /// </summary>
        public RelayCommand ToOrderCommand =>
            new RelayCommand(_ =>
            {
                Model?.Next();
            }, _ => Model?.CanContinue() ?? false);
        #endregion Commands

        #region Constructors
        public SuccessfulPromocodViewModel() 
        {
            base.Model = base.Model ?? new SuccessfulPromocodModel();
        }
        #endregion Constructors
    }
}
