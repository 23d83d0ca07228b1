/*
 * Exposes a point-of-sale address and Apply/Cancel commands by forwarding to a
 * CheckingPointSaleDataModel set on the base class. Reading is null-safe, but setting the address
 * and running a command require the model.
 */
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models.Config;

namespace Plugin.SailPlay.App.Wpf.ViewModels.Config
{
    public class CheckingPointSaleDataViewModel:BaseViewModel
    {
        public CheckingPointSaleDataModel Model => base.Model as CheckingPointSaleDataModel;

        /// <summary>
        /// Адрес кассового места
        /// </summary>
        public string Address
        {
            get { return Model?.Address; }
            set { Model.Address = value; }
        }

        /// <summary>
        /// Each read creates a new command, and the model is read only when the command runs.
        /// </summary>
        public RelayCommand ApplyCommand => new RelayCommand((_) => Model.Apply());
        public RelayCommand CancelCommand => new RelayCommand((_) => Model.Cancel());
    }
}
