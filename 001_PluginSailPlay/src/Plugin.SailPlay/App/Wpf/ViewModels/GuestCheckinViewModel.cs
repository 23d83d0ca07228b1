/*
 * Collects a guest's phone or card number for check-in. Each value is typed on a keyboard opened
 * through KeyboardHelper and is written straight into the model, after which the continue command
 * rechecks whether it may run. Continuing needs at least one valid value: a phone accepted by
 * PhoneValidator or a card number accepted by CardNumberValidator.
 */
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    internal class GuestCheckinViewModel : BaseViewModel
    {
        #region Properties
        public GuestCheckinModel Model => base.Model as GuestCheckinModel;

        public string Phone
        {
            get => Model?.Phone;
            set
            {
                Model.Phone = value;
            }
        }

        public string CardNumber
        {
            get => Model?.CardNumber;
            set
            {
                Model.CardNumber = value;
            }
        }

        /// <summary>
        /// Both flags fall back to false without a model, so the inputs stay disabled.
        /// </summary>
        public bool IsPhoneEnabled => Model?.IsPhoneEnabled ?? false;

        public bool IsCardNumberEnabled => Model?.IsCardNumberEnabled ?? false;
        #endregion Properties

        #region Commands
        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model?.ClosePopUp();
            });

        public RelayCommand BackCommand =>
            new RelayCommand(_ =>
            {
                Model?.GoToBackPopUp();
            });

        public RelayCommand ShowPhoneKeyboardCommand =>
            new RelayCommand(_ =>
            {
                // The keyboard starts from the current phone, and its result goes back through the
                // Phone setter into the model.
                Phone = KeyboardHelper.ShowKeyboard(Model.ViewManager, Window,
                    CultureHelper.GetCultureString("string_enter_phone_number_title"), Phone, 12);
                // After the phone changes, the continue command is asked to re-evaluate its
                // validators.
                GoToUserInfoCommand.RaiseCanExecuteChanged();
            });

        public RelayCommand ShowCardNumberKeyboardCommand =>
            new RelayCommand(_ =>
            {
                CardNumber = KeyboardHelper.ShowKeyboard(Model.ViewManager, Window,
                    CultureHelper.GetCultureString("string_enter_card_number_title"), CardNumber, 10);
                GoToUserInfoCommand.RaiseCanExecuteChanged();
            });

        /// <summary>
        /// Enabled when either value validates. For example, an empty phone with a valid card
        /// number still lets the guest continue.
        /// </summary>
        public RelayCommand GoToUserInfoCommand =>
            new RelayCommand(_ =>
            {
                Model?.GoToUserInfo();
            }, _ => new PhoneValidator().Validate(Phone).IsValid || new CardNumberValidator().Validate(CardNumber).IsValid);
        #endregion Commands

        public GuestCheckinViewModel()
        {
            // Keeps a model already set on the base; otherwise it creates a GuestCheckinModel.
            base.Model = base.Model ?? new GuestCheckinModel();
        }
    }
}
