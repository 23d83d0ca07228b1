/*
 * Drives the page that registers a new guest: the phone, SMS code and card number are typed on
 * on-screen keyboards, and registration is allowed only once the phone validates and the SMS
 * helper accepts the code. Registration looks up the phone first. It then creates an account by
 * phone, creates one by phone with a card, or creates a card account and merges it into the
 * existing phone account; a registered phone without a valid card is refused. On success with an
 * order, the user data is written to the order as check-in data and the guest profile view opens.
 * The SMS helper's countdown flows into NumberSecondsBeforeSending, which rewrites the resend
 * button text.
 */
using Clients.SailPlay.Enums;
using Clients.SailPlay.Params;
using FluentValidation;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.SailPlay.App.Wpf.Models
{
	/// <summary>
	/// Стандартная модель
	/// </summary>
	/// <remarks>Страница регистрации нового гостя</remarks>
	internal class GuestRegistrationModel : BaseModel
	{
		/// <summary>
		///  ID чека
		/// </summary>
		public readonly Guid? _orderId = null;

		/// <summary>
		/// Менеджер вида заказа
		/// </summary>
		readonly IViewManager _viewManager;

		/// <summary>
		/// Callback код обработки ошибок
		/// </summary>
		readonly Action<Exception> _onError;

		/// <summary>
		/// Вспомогательный класс для работы с контекстом Sms-кода Sail&Pay
		/// </summary>
		readonly SailPlaySmsHelper _smsHelper;

		/// <summary>
		/// Сервис для работы с чеком
		/// </summary>
		readonly IOperationService _operationService;

		/// <summary>
		/// Колличество секунд которое нужно подождать перед отправкой Sms-кода на номер
		/// </summary>
		private int _numberSecondsBeforeSending;

		/// <summary>
		/// Номер телефона
		/// </summary>
		private string _phone;

		/// <summary>
		/// Код из Sms сообщения
		/// </summary>
		private string _code;

		/// <summary>
		/// Номер карты гостя
		/// </summary>
		private string _cardNumber;

		/// <summary>
		/// Текст для кнопки повторной отправки Sms-кода 
		/// </summary>
		private string _resendButtonText;

		/// <summary>
		/// Текст по умолчанию для кнопки повторной отправки Sms-кода
		/// </summary>
		static string SendSmsButtonDefaultText => CultureHelper.GetCultureString("string_send_sms_code");
		#region Public

		/// <summary>
		/// Колличество секунд которое нужно подождать перед отправкой Sms-кода на номер
		/// </summary>
		public int NumberSecondsBeforeSending
		{
			get
			{
				return _numberSecondsBeforeSending;
			}
			set
			{
				_numberSecondsBeforeSending = value;

				// A positive countdown shows the formatted seconds text, so 30 renders the seconds
				// string with 30; zero or a negative value restores the default send-code text.
				if (_numberSecondsBeforeSending > 0)
					ResendButtonText = string.Format(CultureHelper.GetCultureString("string_seconds"), _numberSecondsBeforeSending);
				else
					ResendButtonText = SendSmsButtonDefaultText;

				OnPropertyChanged(nameof(NumberSecondsBeforeSending));
			}
		}

		/// <summary>
		/// Номер телефона
		/// </summary>
		public string Phone
		{
			get
			{
				return _phone;
			}
			set
			{
				_phone = value;
				// Changing the phone resets the countdown and clears any code entered for the
				// previous number, so the code must be entered again for the new one.
				NumberSecondsBeforeSending = default;
				Code = string.Empty;

				OnPropertyChanged(nameof(Phone));
			}
		}

		/// <summary>
		/// Код из Sms сообщения
		/// </summary>
		public string Code
		{
			get
			{
				return _code;
			}
			set
			{
				_code = value;
				OnPropertyChanged(nameof(Code));
			}
		}

		/// <summary>
		/// Номер карты гостя
		/// </summary>
		public string CardNumber
		{
			get
			{
				return _cardNumber;
			}
			set
			{
				_cardNumber = value;
				OnPropertyChanged(nameof(CardNumber));
			}
		}

		/// <summary>
		/// Текст для кнопки повторной отправки Sms-кода 
		/// </summary>
		public string ResendButtonText
		{
			get
			{
				return _resendButtonText;
			}
			set
			{
				_resendButtonText = value;

				OnPropertyChanged(nameof(ResendButtonText));
			}
		}
		#endregion

		public GuestRegistrationModel() { }

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="orderId">ID чека</param>
		/// <param name="viewManager">Менеджер вида заказа</param>
		/// <param name="onError">Callback код обработки ошибок</param>
		/// <param name="operationService">Сервис для работы с чеком</param>
		public GuestRegistrationModel(Guid? orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
		{
			_operationService = operationService;

			// With no view manager but with an order, the action selector view is shown at once;
			// construction still goes on and stores the null manager.
			if (viewManager == null && orderId.HasValue)
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(orderId.Value, viewManager, onError, _operationService));

			_orderId = orderId;
			_viewManager = viewManager;
			_onError = onError;

			// Going through the setter rather than the field also initializes ResendButtonText and
			// raises the change notification.
			NumberSecondsBeforeSending = default;
			_phone = string.Empty;
			_code = string.Empty;
			_cardNumber = string.Empty;
			ResendButtonText = SendSmsButtonDefaultText;

			// The helper reports the remaining seconds through this callback. The callback goes
			// through the property setter, so the button text and bindings update on each report.
			_smsHelper = new SailPlaySmsHelper(secondsLeft => NumberSecondsBeforeSending = secondsLeft);
		}

		/// <summary>
		/// Закрыть окно
		/// </summary>
		public void ClosePopUp()
		{
			try
			{
				// Closing is reported to the caller as a cancellation through the error callback.
				// The finally block closes the view session even if the callback throws.
				_onError?.Invoke(new OperationCanceledException());
			}
			finally
			{
                PluginContext.ViewSession.Close();
			}
		}

		/// <summary>
		/// Позвать клавиатуру для ввода номера телефона
		/// </summary>
		public void ShowPhoneKeyboard()
		{
			try
			{
				// The current phone is passed as the starting text, and the returned text replaces
				// it.
				string phone = KeyboardHelper.ShowKeyboard(
				_viewManager,
				ViewModel.Window,
				CultureHelper.GetCultureString("string_enter_phone_number_title"),
				Phone,
				12);

				// The culture key is taken from the new number before Phone is assigned. Assigning
				// Phone then resets the countdown and the code.
				ViewModel.CultureKey = PhoneHelper.GetCultureKeyFromPhone(phone);

				Phone = phone;
			}
			catch (Exception exp)
			{
				// Keyboard failures are only logged, and the phone keeps its previous value.
				Log.Error(exp, exp.Message);
			}
		}

		/// <summary>
		/// Позвать клавиатуру для ввода Sms-кода
		/// </summary>
		public void ShowSmsCodeKeyboard()
		{
			try
			{
				Code = KeyboardHelper.ShowKeyboard(
				_viewManager,
				ViewModel.Window,
				CultureHelper.GetCultureString("string_enter_code_from_sms"),
				Code,
				4);
			}
			catch (Exception exp)
			{
				Log.Error(exp, exp.Message);
			}
		}

		/// <summary>
		/// Позвать клавиатуру для ввода номера карты
		/// </summary>
		public void ShowCardNumberKeyboard()
		{
			try
			{
				CardNumber = KeyboardHelper.ShowKeyboard(
				_viewManager,
				ViewModel.Window,
				CultureHelper.GetCultureString("string_enter_card_number_title"),
				CardNumber,
				10);
			}
			catch (Exception exp)
			{
				Log.Error(exp, exp.Message);
			}
		}

		/// <summary>
		/// Метод для очистки поля ввода номера телефона
		/// </summary>
		public void ClearingInput()
		{
			Phone = string.Empty;
		}

		/// <summary>
		/// Метод возвращения к предыдущей странице
		/// </summary>
		public void GoToBack()
		{
			// Without an order there is no action selector to return to, so the window closes;
			// with an order the action selector view replaces this page.
			if (!_orderId.HasValue)
			{
				ViewModel.Window.Close();
			}
			else
			{
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId.Value, _viewManager, _onError, _operationService));
			}
		}

		/// <summary>
		/// Регистрация
		/// </summary>
		public void Registration()
		{
			// The whole registration runs inside RunLoadingOperation, and SetLoadingMessage
			// updates the status text before each remote step.
			RunLoadingOperation(() =>
			{
				try
				{
					SetLoadingMessage(CultureHelper.GetCultureString("string_checking_existing_guests"));

					RestResponse<Clients.SailPlay.Models.UserData> user_response = PluginContext.UserClient.GetUserInfo(
						new KeyValuePair<UserIdParam, object>(Clients.SailPlay.Params.UserIdParam.Phone, _phone));

					// A null response and an unsuccessful one both end with the same failure
					// message, before any account is created.
					if (user_response == null)
					{
						PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_create_guest_account"));
						return;
					}

					if (!user_response.IsSuccessful)
					{
						PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_create_guest_account"));
						return;
					}

					Clients.SailPlay.Models.UserData userData = user_response.Data;

					// The phone counts as registered only when the lookup returns data with OK
					// status; null data counts as not registered. The card is optional, and
					// whether it validates chooses the branch.
					bool isPhoneRegistered = userData?.Status == ResponceStatus.OK;
					bool isCardNumberValid = new CardNumberValidator().Validate(CardNumber).IsValid;

					// The four branches are: not registered with an invalid card creates an
					// account by phone; not registered with a valid card creates one with phone
					// and card; registered with a valid card links the card; registered with an
					// invalid card is refused.
					if (!isPhoneRegistered && !isCardNumberValid)
					{
						SetLoadingMessage(CultureHelper.GetCultureString("string_create_guest_by_phone_number"));

						userData = PluginContext.UserClient.CreateUser(new Dictionary<UserIdParam, object>
						{
							{ Clients.SailPlay.Params.UserIdParam.Phone, _phone}
						}).Data;

						if (userData?.Status != ResponceStatus.OK)
						{
							PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_create_guest_account"));

							return;
						}

						PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_guest_registered_successfully"));
					}
					else if (!isPhoneRegistered && isCardNumberValid)
					{
						SetLoadingMessage(CultureHelper.GetCultureString("string_creating_guest_by_phone_number_with_attached_card"));

						userData = PluginContext.UserClient.CreateUser(new Dictionary<UserIdParam, object>
						{
							{ Clients.SailPlay.Params.UserIdParam.Phone, _phone},
							{ Clients.SailPlay.Params.UserIdParam.Card, _cardNumber }
						}).Data;

						if (userData?.Status == ResponceStatus.OK)
						{
							PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_guest_registered_successfully"));
						}
						else
						{
							PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
							return;
						}
					}
					else if (isPhoneRegistered && isCardNumberValid)
					{
						SetLoadingMessage(CultureHelper.GetCultureString("string_linking_new_card_to_guest"));

						// The card is first created as an account of its own. MergeUsers then
						// merges the card account into the phone account, and the merge result
						// becomes userData for check-in.
						var carData = PluginContext.UserClient.CreateUser(new Dictionary<UserIdParam, object>
						{
							{ Clients.SailPlay.Params.UserIdParam.Card, _cardNumber }

						}).Data;

						if (carData == null || carData?.Status != ResponceStatus.OK)
						{
							PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
							return;
						}

						userData = PluginContext.UserClient.MergeUsers(
							new KeyValuePair<FromUserParam, object>(FromUserParam.CardNumber, _cardNumber),
							new KeyValuePair<ToUserParam, object>(ToUserParam.Phone, _phone)).Data;

						if (userData?.Status != ResponceStatus.OK)
						{
							PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_register_new_guest_card"));

							return;
						}

						PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_new_card_registered"));
					}
					else
					{
						// Reached only when the phone is registered and the card number fails
						// validation.
						Log.Error("Unable to create an account for {Phone} because the number is already taken.", _phone);

						PluginContext.Operations.AddErrorMessage(string.Format(
							CultureHelper.GetCultureString("string_unable_to_create_an_account_because_number_is_already_taken"),
							_phone));

						return;
					}

					// Only with an order is the resulting user data attached and the profile view
					// opened. Otherwise the not-created message is shown and logged.
					if (_orderId.HasValue)
					{
						SetLoadingMessage(CultureHelper.GetCultureString("string_adding_guest_to_order"));
						// userData here comes from whichever branch ran: the newly created account
						// or the merge result.
						PluginContext.Operations.GetOrderById(_orderId.Value).SetCheckinData(CheckinData.Parse(userData), _operationService);

						PluginContext.ViewSession.ShowView(() => GuestProfileView.Generator(_phone, _orderId.Value, _viewManager, _onError, _operationService));
					}
					else
					{
						PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));

						Log.Error("The account has not been created. Order ID is empty.");
					}
				}
				catch (Exception ex)
				{
					// Any exception, whether from the user client or from writing check-in data,
					// is logged and shown as the generic not-created message.
					Log.Error(ex, ex.Message);

					PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
				}
			});
		}

		/// <summary>
		/// Проверка на доступность возможности регистрации
		/// </summary>
		/// <returns>True - если пользователь может пройти регистрацию, False - нельзя</returns>
		public bool CanRegistration()
		{
			try
			{
				// Both checks must pass. A null helper, as left by the parameterless constructor,
				// gives false through the comparison with true, and any exception also gives
				// false.
				return new PhoneValidator().Validate(_phone).IsValid && _smsHelper?.SmsCodeCheck(_code) == true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message);

				return false;
			}
		}

		/// <summary>
		/// Отправка Sms-кода
		/// </summary>
		public void SendSmsCode()
		{
			try
			{
				// Send errors are only logged. The resend countdown is reported back by the helper
				// through the constructor callback.
				_smsHelper.SendAndGetSmsCode(_phone);
			}
			catch (Exception exp)
			{
				Log.Error(exp, exp.Message);
			}
		}

		/// <summary>
		/// Освобождение ресурсов модели
		/// </summary>
		/// <param name="disposing">True - вызывается из Dispose, False - из финализатора</param>
		protected override void Dispose(bool disposing)
		{
			// The SMS helper is released only on explicit disposal; the finalizer path just calls
			// the base class.
			if (disposing)
				_smsHelper?.Dispose();

			base.Dispose(disposing);
		}
	}
}
