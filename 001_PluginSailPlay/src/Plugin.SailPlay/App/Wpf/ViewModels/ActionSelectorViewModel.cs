/*
 * Backs the action selector window. Four commands each record which button was pressed and then
 * ask the model to open check-in, registration, new card or promocode, and two more pass order and
 * close straight to the model. The pressed button is kept in a static field, so every instance
 * reads the same value. Order check-in data and promocode come from the model, and each member
 * tolerates a missing model.
 */
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class ActionSelectorViewModel : BaseViewModel
    {
        /// <summary>
        /// Кнопки окна выбора действия
        /// </summary>
        public enum ActionSelectorButton
        {
            Checkin, Registration, NewCard, Promocode
        }

        /// <summary>
        /// Static, so it is shared by every instance and survives the window closing until the next
        /// button press overwrites it.
        /// </summary>
        private static ActionSelectorButton? _lastPressedButton;

        #region Properties
        /// <summary>
        /// Null when the base model is some other type, which is why every member below goes
        /// through Model?.
        /// </summary>
        public ActionSelectorModel Model => base.Model as ActionSelectorModel;

        public CheckinData OrderCheckinData => Model?.OrderCheckinData;

        public string OrderPromocode => Model?.OrderPromocode;

        /// <summary>
        /// Последняя нажатая кнопка (общая для всех окон выбора действия)
        /// </summary>
        public ActionSelectorButton? LastPressedButton => _lastPressedButton;
        #endregion Properties

        #region Commands
        /// <summary>
        /// Each read of a command property builds a new RelayCommand. The button is recorded before
        /// the model call, so whatever that call shows can already read LastPressedButton.
        /// </summary>
        public RelayCommand GoToCheckInPopUpCommand =>
            new RelayCommand(_ =>
            {
                SetLastPressedButton(ActionSelectorButton.Checkin);
                Model?.GoToCheckInPopUp();
            });

        public RelayCommand GoToRegistrationPopUpCommand =>
            new RelayCommand(_ =>
            {
                SetLastPressedButton(ActionSelectorButton.Registration);
                Model?.GoToRegistrationPopUp();
            });

        public RelayCommand GoToNewCardPopUpCommand =>
            new RelayCommand(_ =>
            {
                SetLastPressedButton(ActionSelectorButton.NewCard);
                Model?.GoToNewCardPopUp();
            });

        public RelayCommand GoToPromocodePopUpCommand =>
            new RelayCommand(_ =>
            {
                SetLastPressedButton(ActionSelectorButton.Promocode);
                Model?.GoToPromocodePopUp();
            });

        /// <summary>
        /// Order and close leave LastPressedButton as it was, so the previous choice stays
        /// recorded.
        /// </summary>
        public RelayCommand ToOrderCommand =>
            new RelayCommand(_ =>
            {
                Model?.ToOrder();
            });

        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model?.Close();
            });
        #endregion Commands

        public ActionSelectorViewModel()
        {
            // Keeps a model already set on the base and creates a default ActionSelectorModel only
            // when none exists.
            base.Model = base.Model ?? new ActionSelectorModel();
        }

        /// <summary>
        /// Запомнить последнюю нажатую кнопку
        /// </summary>
        public void SetLastPressedButton(ActionSelectorButton button)
        {
            _lastPressedButton = button;
            // Only this instance raises PropertyChanged, although the value is shared.
            OnPropertyChanged(nameof(LastPressedButton));
        }
    }
}
