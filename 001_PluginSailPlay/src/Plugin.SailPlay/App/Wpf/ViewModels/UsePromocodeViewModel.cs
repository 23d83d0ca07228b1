/*
 * Backs a promocode entry screen. The entered code and its PromocodeHelper status are stored in a
 * UsePromocodeModel, and commands open the keyboard, remove the code, go back or activate it.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class UsePromocodeViewModel : BaseViewModel
    {
        #region Properties

        public UsePromocodeModel Model => base.Model as UsePromocodeModel;

        public string Promocode 
        { 
            get => Model?.Promocode;
            set
            {
                Model.Promocode = value;
            }
        }

        public PromocodeHelper.PromocodeStatus PromocodeStatus
        {
            // Returns the Default status when no model is present.
            get => Model?.PromocodeStatus ?? PromocodeHelper.PromocodeStatus.Default;
            set
            {
                Model.PromocodeStatus = value;
            }
        }

        #endregion Properties

        #region Commands

        public RelayCommand PromocodeKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowPromocodeKeyboard();
            });

        /// <summary>
        /// Named without the Command suffix, so bindings refer to RemovePromocode directly.
        /// </summary>
        public RelayCommand RemovePromocode =>
            new RelayCommand(_ =>
            {
                Model?.RemovePromocode();
            });

        public RelayCommand BackCommand =>
            new RelayCommand(_ =>
            {
                Model?.GoToBackPopUp();
            });

        /// <summary>
        /// Stays disabled until some promocode text is entered; both null and empty text disable
        /// it.
        /// </summary>
        public RelayCommand ContinueCommand =>
            new RelayCommand(_ =>
            {
                Model?.Activate();
            }, _ => !string.IsNullOrEmpty(Promocode));

        #endregion Commands

        #region Constructors
        /// <summary>
        /// Keeps a model that is already present and otherwise creates a UsePromocodeModel.
        /// </summary>
        public UsePromocodeViewModel()
        {
            base.Model = base.Model ?? new UsePromocodeModel();
        }
        #endregion Constructors
    }
}
