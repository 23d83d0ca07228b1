/*
 * Drives guest registration: phone entry, an SMS code with a resend countdown, the card number and
 * the final registration, all held in the model. The view model formats the phone for display and
 * decides when each command is enabled. Sending a code needs the countdown at zero and a phone
 * that validates once the country code is added back. Registering is left to the model's
 * CanRegistration.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Validators;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    internal class GuestRegistrationViewModel : BaseViewModel
    {
        #region Properties
        public GuestRegistrationModel Model => base.Model as GuestRegistrationModel;
        /// <summary>
        /// Reads 0 without a model, which the send check also treats as a finished countdown.
        /// </summary>
        public int NumberSecondsBeforeSending => Model?.NumberSecondsBeforeSending ?? 0;

        /// <summary>
        /// Shows the model's phone without the country code of the configured culture; the send
        /// check adds the code back before validating.
        /// </summary>
        public string Phone => PhoneHelper.GetPhoneWithoutCountryCode(Model?.Phone, CultureHelper.GetConfigCultureKey());

        public string Code => Model?.Code;

        public string CardNumber => Model?.CardNumber;

        public string ResendButtonText => Model?.ResendButtonText;

        #endregion Properties

        #region Commands
        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model?.ClosePopUp();
            });

        public RelayCommand ShowPhoneKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowPhoneKeyboard();
            });
        
        public RelayCommand ShowSmsCodeKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowSmsCodeKeyboard();
            });

        public RelayCommand ShowCardNumberKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowCardNumberKeyboard();
            });

        /// <summary>
        /// Clearing is enabled only while the displayed phone is not empty.
        /// </summary>
        public RelayCommand ClearingInputCommand =>
            new RelayCommand(_ =>
            {
                Model?.ClearingInput();
            }, _ => !string.IsNullOrEmpty(Phone));

        /// <summary>
        /// Back is enabled only while the model's _orderId is not null.
        /// </summary>
        public RelayCommand BackCommand => 
            new RelayCommand(_ =>
            {
                Model?.GoToBack();
            }, _ => Model?._orderId != null);

        public RelayCommand SendCodeButtonCommand =>
            new RelayCommand(_ =>
            {
                Model?.SendSmsCode();
            }, _ =>
            {
                // A running countdown disables sending before the phone is checked at all.
                if (NumberSecondsBeforeSending != 0) return false;

                PhoneValidator validator = new PhoneValidator();

                // Rebuilds the full number from the model's phone before PhoneValidator checks it.
                return validator.Validate(PhoneHelper.GetPhoneWithCountryCode(Model.Phone, CultureKey)).IsValid;
            });
        
        /// <summary>
        /// Without a model, CanExecute falls back to false.
        /// </summary>
        public RelayCommand RegButtonCommand =>
            new RelayCommand(_ =>
            {
                Model?.Registration();
            }, _ => Model?.CanRegistration() ?? false);
        #endregion Commands

        #region Constructors
        public GuestRegistrationViewModel()
        {
            // Keeps a model already set on the base; otherwise it creates a
            // GuestRegistrationModel.
            base.Model = base.Model ?? new GuestRegistrationModel();
        }
        #endregion Constructors
    }
}
