/*
 * Shows and edits a guest's profile, keyed by phone number. The constructor loads the current
 * values from the user client. Keyboard popups and gender buttons edit the bound properties. Save
 * sends them back with UpdateUser. When an order id is present, Save also attaches the refreshed
 * guest to that order and opens its guest info view; otherwise it just closes the session.
 */
using System;
using System.Collections.Generic;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Params;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Views;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Models
{
	internal class GuestProfileModel : BaseModel
	{
		/// <summary>
		/// Holds the date as eight digits in ddMMyyyy form, without separators. That is the form
		/// LoadUserInfo writes and ShowBirthDateKeyboard produces after stripping dots.
		/// </summary>
		private string _birthDate = string.Empty;
		private Gender _gender = Gender.Female;
		private string _firstName = string.Empty;
		private string _lastName = string.Empty;
		private string _middleName = string.Empty;

		private readonly string _phone;
		private readonly Guid? _orderId;
		private readonly IViewManager _viewManager;
		private readonly Action<Exception> _onError;
		private readonly IOperationService _operationService;

		public string BirthDate
		{
			get => _birthDate;
			set
			{
				if (_birthDate == value)
				{
					return;
				}

				_birthDate = value;
				OnPropertyChanged();
			}
		}

		public Gender Gender
		{
			get => _gender;
			set
			{
				if (_gender.Equals(value))
				{
					return;
				}

				_gender = value;
				OnPropertyChanged();
			}
		}

		public string FirstName
		{
			get => _firstName;
			set
			{
				if (_firstName == value)
				{
					return;
				}

				_firstName = value;
				OnPropertyChanged();
			}
		}

		public string LastName
		{
			get => _lastName;
			set
			{
				if (_lastName == value)
				{
					return;
				}

				_lastName = value;
				OnPropertyChanged();
			}
		}

		public string MiddleName
        {
            get => _middleName;
            set
            {
                if (_middleName == value)
                {
                    return;
                }

                _middleName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reorders the digits into an ISO-style date; for example, "25031990" becomes
        /// "1990-03-25". It returns null when the date is empty. A value shorter than 8 characters
        /// throws IndexOutOfRangeException.
        /// </summary>
        public string CorrectBirthDate
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_birthDate))
				{
					return null;
				}

				var day = $"{_birthDate[0]}{_birthDate[1]}";
				var month = $"{_birthDate[2]}{_birthDate[3]}";
				var year = $"{_birthDate[4]}{_birthDate[5]}{_birthDate[6]}{_birthDate[7]}";
				return $"{year}-{month}-{day}";
			}
		}

		/// <summary>
		/// Returns false for an empty value or one longer than 8 characters. A shorter value fails
		/// by index and an impossible date fails by format; for example, "32011990" becomes
		/// "1990-01-32" and fails. Any date not strictly before now is rejected.
		/// </summary>
		public bool IsValidDate
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_birthDate))
				{
					return false;
				}

				if (_birthDate.Length > 8)
				{
					return false;
				}

				try
				{
					var date = DateTime.Parse(CorrectBirthDate);
					var now = DateTimeOffset.Now;
					return date < now.DateTime;
				}
				catch (IndexOutOfRangeException)
				{
					return false;
				}
				catch (FormatException)
				{
					return false;
				}
			}
		}

		public GuestProfileModel()
		{

		}

		public GuestProfileModel(string phone, Guid? orderId, IViewManager viewManager, Action<Exception> onError, IOperationService operationService)
		{
			_operationService = operationService;
			_viewManager = viewManager;
			// Without a view manager the session is switched to the action selector, but the
			// constructor still goes on to load the profile.
			if (_viewManager == null)
			{
				PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator((Guid)orderId, viewManager, onError, _operationService));
			}

			_phone = phone;
			_orderId = orderId;
			_onError = onError;
			RunLoadingOperation(() =>
			{
				SetLoadingMessage(CultureHelper.GetCultureString("string_getting_information_about_guest"));
				LoadUserInfo();
			});
		}

		public void ShowBirthDateKeyboard()
		{
			try
			{
				// A limit of 10 allows input such as "25.03.1990". The dots are then stripped to
				// give the eight-digit form, and a null result keeps the current value.
				var birthDate = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_guest_date_birth"), BirthDate, 10);
				birthDate = birthDate?.Replace(".", "");
				BirthDate = birthDate ?? BirthDate;
				// An invalid date is reported and cleared, so Save sends a null birth date instead
				// of a malformed one.
				if (!IsValidDate)
				{
					PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_date_entered"));
					BirthDate = string.Empty;
				}
			}
			catch (Exception e)
			{
				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_date_entered"));
				Log.Error(e, e.Message);
				BirthDate = string.Empty;
			}
		}

		public void ShowFirstNameKeyboard()
		{
			try
			{
				FirstName = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_guest_name"), FirstName, 25);
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}
		}

		public void ShowLastNameKeyboard()
		{
			try
			{
				LastName = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_guest_last_name"), LastName, 25);
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}
		}

		public void MaleSelect()
		{
			Gender = Gender.Male;
		}

		public void FemaleSelect()
		{
			Gender = Gender.Female;
		}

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

		public void Save()
		{
			RunLoadingOperation(() =>
			{
				SetLoadingMessage(CultureHelper.GetCultureString("string_saving_information_about_guest"));
				var userClient = PluginContext.UserClient;

				// The user is identified by the phone given at construction, not by any edited
				// field. The birth date is sent as CorrectBirthDate, which is null when none was
				// entered.
				var user = userClient.UpdateUser(
						new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone), 
						new Dictionary<UpdateUserParam, object>()
						{
							{UpdateUserParam.DOB, CorrectBirthDate },
							{UpdateUserParam.Lastname, LastName },
							{UpdateUserParam.Name, FirstName },
							{UpdateUserParam.Patronymic, MiddleName },
							{UpdateUserParam.Sex, Gender },
						}
					)?.Data;
				// A null or non-OK response keeps the popup open with an error, so the edits can
				// be retried.
				if (user?.Status != Clients.SailPlay.Enums.ResponceStatus.OK)
				{
					PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_save_user_data"));
					return;
				}

				if (_orderId == null)
				{
					PluginContext.ViewSession.Close();
					return;
				}

				var order = PluginContext.Operations.GetOrderById((Guid)_orderId);
				order.SetCheckinData(CheckinData.Parse(user), _operationService);
				PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator((Guid)_orderId, _viewManager, _onError, _operationService));
			});
		}

		private void LoadUserInfo()
		{
			var user = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone)).Data;
			if (user?.Status != Clients.SailPlay.Enums.ResponceStatus.OK)
			{
				PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_get_information_about_user_number"), _phone));
				return;
			}

			// The enum's default value is shown as Female, matching the field's initial value.
			Gender = user.Sex == default(Gender) ? Gender.Female : user.Sex;
			FirstName = user.FirstName;
			LastName = user.LastName;
			MiddleName = user.MiddleName;
			// Formatting as ddMMyyyy keeps the loaded date in the same form that CorrectBirthDate
			// and IsValidDate parse.
			BirthDate = user.BirthDate?.ToString("ddMMyyyy") ?? string.Empty;
		}
	}
}
