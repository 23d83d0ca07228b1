/*
 * Shows the model's promocode error message and offers a single Back command, which asks the model
 * to go back to the previous popup. The constructor creates an ErrorPromocodeModel when the base
 * has none.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class ErrorPromocodeViewModel : BaseViewModel
    {
        #region Properties
        public ErrorPromocodeModel Model => base.Model as ErrorPromocodeModel;

        public string ErrorMessage => Model?.ErrorMessage;
        #endregion Properties

        #region Commands
        public RelayCommand BackCommand =>
            new RelayCommand(_ =>
            {
                Model?.GoToBackPopUp();
            });
        #endregion Commands

        public ErrorPromocodeViewModel()
        {
            base.Model = base.Model ?? new ErrorPromocodeModel();
        }
    }
}
