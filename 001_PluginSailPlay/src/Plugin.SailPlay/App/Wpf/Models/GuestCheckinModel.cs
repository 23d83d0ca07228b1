/*
 * Drives the guest check-in popup for one order: the guest is identified by a phone number or a
 * card number, typed by hand or scanned, and the two inputs are kept mutually exclusive through
 * the enabled flags. The constructor restores any check-in already attached to the order.
 * GoToUserInfo then looks the guest up through the user client, writes the result and a
 * manual-entry flag onto the order, and opens the guest info view. Work is wrapped in
 * RunLoadingOperation, and every exit path either navigates or closes the view session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Validators;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.ViewModels;
using Plugin.SailPlay.App.Wpf.Views;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models
{
	internal class GuestCheckinModel : BaseModel
	{
		private string _phone = string.Empty;
		private string _cardNumber = string.Empty;
		private readonly Guid _orderId;
		private bool _isPhoneEnabled = true;
		private bool _isCardNumberEnabled = true;
		private readonly Action<Exception> _onError;
		private readonly IOperationService _operationService;

		/// <summary>
		/// Set to true by the Phone and CardNumber setters and reset to false after a scan is
		/// applied. It is passed to SetCheckInByHand when the guest is attached to the order.
		/// </summary>
		public bool _checkInByHand = false;

		public IViewManager _viewManager;

		public IViewManager ViewManager
		{
			get => _viewManager;
			set
			{
				if (Equals(value, _viewManager))
				{
					return;
				}

				_viewManager = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Strips '+' and, if the remainder fails PhoneValidator, prefixes the configured country's
		/// phone code, so a local number gets an international form.
		/// </summary>
		private string TryPhoneNormalize(string value)
		{
			var result = value.Replace("+", "");
			if (!new PhoneValidator().Validate(result).IsValid)
			{
				return PhoneHelper.GetPhoneCode(_operationService, PluginContext.Config.Country) + result;
			}

			return result;
		}

		public string Phone
		{
			get => _phone;
			set
			{
				if (value is null)
				{
					return;
				}

				// A value shorter than 9 characters after normalization is collapsed to the bare
				// country code. While the number is still being typed, the field therefore holds
				// only the code.
				var normalizedPhone = TryPhoneNormalize(value);
				// Костыль для того, чтобы не показывало сообщение о проблемах с телефоном, пока не ввели его целиком
				if (normalizedPhone.Length < 9)
				{
					normalizedPhone = PhoneHelper.GetPhoneCode(_operationService, PluginContext.Config.Country).Replace("+", "");
				}

				// A value equal to a known country code counts as an empty phone, so both inputs
				// stay available. Any other new value locks the card input and clears the card
				// number.
				if (PhoneHelper.RealCodes.Contains(normalizedPhone))
				{
					IsPhoneEnabled = true;
					IsCardNumberEnabled = true;
				}
				else
				{
					if (_phone.Equals(normalizedPhone))
					{
						return;
					}

					IsPhoneEnabled = true;
					IsCardNumberEnabled = false;
					CardNumber = string.Empty;
				}

				_phone = normalizedPhone;
				_checkInByHand = true;
				OnPropertyChanged();
			}
		}

		public string CardNumber
		{
			get => _cardNumber;
			set
			{
				// Null is not rejected here. It takes the empty branch below and is stored.
				if (_cardNumber.Equals(value))
				{
					return;
				}

				if (string.IsNullOrWhiteSpace(value))
				{
					IsPhoneEnabled = true;
					IsCardNumberEnabled = true;
				}
				else
				{
					IsPhoneEnabled = false;
					IsCardNumberEnabled = true;
					// A non-empty card number disables the phone input and resets Phone, which
					// runs that setter's normalization on an empty string.
					Phone = string.Empty;
				}
				_cardNumber = value;
				_checkInByHand = true;
				OnPropertyChanged();
			}
		}

		public bool IsPhoneEnabled
		{
			get => _isPhoneEnabled;
			set
			{
				if (_isPhoneEnabled.Equals(value))
				{
					return;
				}

				_isPhoneEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool IsCardNumberEnabled
		{
			get => _isCardNumberEnabled;
			set
			{
				if (_isCardNumberEnabled.Equals(value))
				{
					return;
				}

				_isCardNumberEnabled = value;
				OnPropertyChanged();
			}
		}

		public GuestCheckinModel()
		{

		}

		public GuestCheckinModel(Guid orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
		{
			// The operation service is assigned first because the Phone assignment below calls
			// TryPhoneNormalize, which reads it.
			_operationService = operationService;
			_orderId = orderId;
			ViewManager = viewManager;
			_onError = onError;
			Phone = string.Empty;
			CardNumber = string.Empty;
			RunLoadingOperation(LoadCheckinData);
		}

		/// <summary>
		/// Restores an earlier check-in from the order. A stored phone wins over a stored card id.
		/// The culture key is set from the phone before Phone is assigned. Failures are logged and
		/// not rethrown.
		/// </summary>
		public void LoadCheckinData()
		{
			IOrder order = null;
			try
			{
				order = PluginContext.Operations.GetOrderById(_orderId);
				var userData = order.GetCheckinData();
				if (userData != null)
				{
					if (!string.IsNullOrWhiteSpace(userData.UserPhone))
					{
						ViewModel.CultureKey = PhoneHelper.GetCultureKeyFromPhone(userData.UserPhone);
						Phone = userData.UserPhone;
					}
					else if (!string.IsNullOrWhiteSpace(userData.OriginId))
					{
						CardNumber = userData.OriginId;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "An error occurred while loading user data attached to order {OrderNum}:{OrderId}: {ErrorMessage}", order?.Number, order?.Id, e.Message);
			}
		}

		public void GoToBackPopUp()
		{
			PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, ViewManager, _onError, _operationService));
		}

		/// <summary>
		/// Reports cancellation to the caller through the error callback. The finally block closes
		/// the session even if that callback throws.
		/// </summary>
		public void ClosePopUp()
		{
			try
			{
				_onError?.Invoke(new OperationCanceledException());
			}
			finally
			{
				PluginContext.ViewSession.Close();
			}
		}

		public void GoToUserInfo()
		{
			RunLoadingOperation(GoToUserInfoLoader);
		}

		public void OnBarcodeScanned(string value)
		{
			// Checks the scan in this order: a quick check-in code is handed to QuickCheckinHelper
			// and nothing else runs; otherwise a valid phone, then a valid card number, fills the
			// matching field. An unrecognised value changes neither field but still clears the
			// manual-entry flag.
			RunLoadingOperation(() =>
			{
				try
				{
					if (new QuickCheckinValidator().Validate(value).IsValid)
					{
						var order = _operationService.GetOrderById(_orderId);
						if (order is null)
						{
							return;
						}

						QuickCheckinHelper.ScanAndNavigate(value, order, _operationService, ViewManager); // Возможно, это тут излишнее, но и порождать что-то неопределённое там не хочется
						return;
					}

					if (new PhoneValidator().Validate(value).IsValid)
					{
						ViewModel.CultureKey = PhoneHelper.GetCultureKeyFromPhone(value);
						Phone = value;
					}
					else if (new CardNumberValidator().Validate(value).IsValid)
					{
						CardNumber = value;
					}

					_checkInByHand = false;
				}
				catch (Exception e)
				{
					Log.Error(e, "An attempt to process the scanned value failed with an error: {ErrorMessage}", e.Message);
				}
				finally
				{
					ClearLoadingMessage();
					// The command's CanExecuteChanged is raised on the window's dispatcher, so the
					// Go-to-user-info button re-evaluates with the new field values.
					ViewModel.Window.Dispatcher.Invoke(() =>
					{
						(ViewModel as GuestCheckinViewModel).GoToUserInfoCommand.RaiseCanExecuteChanged();
					});
				}
			});
		}

		/// <summary>
		/// Phone takes precedence over card number. The phone is looked up as Phone and the card as
		/// PartnerKey. A null or non-OK response leaves the user on this view with an error
		/// message. On success the order is updated before the next view opens.
		/// </summary>
		private void GoToUserInfoLoader()
		{
			var order = PluginContext.Operations.GetOrderById(_orderId);
			SetLoadingMessage(CultureHelper.GetCultureString("string_request_information_about_guest"));
			if (!string.IsNullOrWhiteSpace(Phone))
			{
				var user = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, Phone)).Data;
				if (user?.Status != Clients.SailPlay.Enums.ResponceStatus.OK)
				{
					PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_get_user_phone_number_info"), Phone));
					return;
				}

				// SetCheckInByHand returns the order that SetCheckinData is then applied to.
				order = order.SetCheckInByHand(_checkInByHand, _operationService);
				order.SetCheckinData(CheckinData.Parse(user), _operationService);
			}
			else if (!string.IsNullOrWhiteSpace(CardNumber))
			{
				var user = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.PartnerKey, CardNumber)).Data;
				if (user?.Status != Clients.SailPlay.Enums.ResponceStatus.OK)
				{
					PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_get_user_card_number_info"), CardNumber));
					return;
				}

				order = order.SetCheckInByHand(_checkInByHand, _operationService);
				order.SetCheckinData(CheckinData.Parse(user), _operationService);
			}
			else
			{
				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_you_must_enter_phone_or_card_number"));
				return;
			}

			SetLoadingMessage(CultureHelper.GetCultureString("string_opening_information_about_guest"));
			PluginContext.ViewSession.ShowView(()=>OrderGuestInfoView.Generator(_orderId, ViewManager, _onError, _operationService));
		}
	}
}
