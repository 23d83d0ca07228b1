/*
 * Drives a new-card registration form. Phone, SMS code and card number are bound through to a
 * NewCardModel, and commands open on-screen keyboards, send the code and register the card. The
 * phone is stored in the model with its country code and shown without it, based on culture keys.
 * Sending is gated by a countdown and a phone check, and registration by the model's own check.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using System.Windows;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Validators;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    internal class NewCardViewModel : BaseViewModel
    {
        #region Properties
        public NewCardModel Model => base.Model as NewCardModel;
        public int NumberSecondsBeforeSending
        {
            get
            {
                // Falls back to 0 when no model is present.
                return Model?.NumberSecondsBeforeSending ?? 0;
            }
            set
            {
                Model.NumberSecondsBeforeSending = value;
            }
        }

        /// <summary>
        /// The getter strips the country code using the configured culture key, while the setter
        /// prepends the code for CultureKey. A value round-trips only if both keys name the same
        /// country.
        /// </summary>
        public string Phone 
        {
            get => PhoneHelper.GetPhoneWithoutCountryCode(Model?.Phone, CultureHelper.GetConfigCultureKey());
            set
            {
                Model.Phone = PhoneHelper.GetCodeCountry(CultureKey) + value;
            }
        }

        public string Code
        {
            get => Model?.Code;
            set
            {
                Model.Code = value;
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

        public string ResendButtonText
        {
            get => Model?.ResendButtonText;
            set
            {
                Model.ResendButtonText = value;
            }
        }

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

        public RelayCommand ClearingInputCommand =>
            new RelayCommand(_ =>
            {
                // Enabled only when the displayed phone, after the country code is stripped, is
                // non-empty.
                Model?.ClearingInput();
            }, _ => !string.IsNullOrEmpty(Phone));

        public RelayCommand BackCommand => 
            new RelayCommand(_ =>
            {
                // Back is available only when the model holds a non-null _orderId.
                Model?.GoToBack();
            }, _ => Model?._orderId != null);

        public RelayCommand SendCodeButtonCommand =>
            new RelayCommand(_ =>
            {
                Model?.SendSmsCode();
            }, _ =>
            {
                // Any countdown left (for example 30) disables sending; only at 0 is the phone
                // checked.
                if (NumberSecondsBeforeSending != 0) return false;

                PhoneValidator validator = new PhoneValidator();

                // Validates the model's stored phone after normalising it with the country code
                // for CultureKey.
                return validator.Validate(PhoneHelper.GetPhoneWithCountryCode(Model.Phone, CultureKey)).IsValid;
            });
        
        public RelayCommand RegButtonCommand =>
            new RelayCommand(_ =>
            {
                Model?.NewCardRegistration();
            }, _ => Model?.CanNewCardRegistration() ?? false);
        #endregion Commands

        #region Constructors
        public NewCardViewModel()
        {
            // Keeps a model that is already present and otherwise creates a fresh NewCardModel.
            base.Model = base.Model ?? new NewCardModel();
        }
        #endregion Constructors
    }
}
