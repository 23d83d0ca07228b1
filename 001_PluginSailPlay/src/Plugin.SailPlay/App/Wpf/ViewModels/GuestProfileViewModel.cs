/*
 * Shows a guest's birth date, gender and names from the model, read-only. Each keyboard, gender
 * choice and save command only calls the matching model method, so the model does the editing.
 * Gender drives which of the two gender buttons is enabled.
 */
using Clients.SailPlay.Enums;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    internal class GuestProfileViewModel : BaseViewModel
    {
        #region Properties
        public GuestProfileModel Model => base.Model as GuestProfileModel;

        public string BirthDate => Model?.BirthDate;

        /// <summary>
        /// Without a model, Gender reads as Female. The female command is then disabled and the
        /// male one enabled.
        /// </summary>
        public Gender Gender => Model?.Gender ?? Gender.Female;

        public string FirstName => Model?.FirstName;

        public string LastName => Model?.LastName;

        public string MiddleName => Model?.MiddleName;
        #endregion Properties

        #region Commands
        public RelayCommand CloseCommand =>
            new RelayCommand(_ =>
            {
                Model?.ClosePopUp();
            });

        public RelayCommand ShowBirthDateKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowBirthDateKeyboard();
            });

        public RelayCommand ShowFirstNameKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowFirstNameKeyboard();
            });

        public RelayCommand ShowLastNameKeyboardCommand =>
            new RelayCommand(_ =>
            {
                Model?.ShowLastNameKeyboard();
            });

        /// <summary>
        /// Each gender command is enabled only while the other gender is set, so the current choice
        /// cannot be pressed again.
        /// </summary>
        public RelayCommand MaleSelectCommand =>
            new RelayCommand(_ =>
            {
                Model?.MaleSelect();
            }, _ => Gender != Gender.Male);

        public RelayCommand FemaleSelectCommand =>
            new RelayCommand(_ =>
            {
                Model?.FemaleSelect();
            }, _ => Gender != Gender.Female);

        /// <summary>
        /// Save has no CanExecute check, so it runs whatever the field values are.
        /// </summary>
        public RelayCommand SaveCommand =>
            new RelayCommand(_ =>
            {
                Model?.Save();
            });
        #endregion Commands

        public GuestProfileViewModel()
        {
            // Keeps a model already set on the base; otherwise it creates a GuestProfileModel.
            base.Model = base.Model ?? new GuestProfileModel();
        }
    }
}
