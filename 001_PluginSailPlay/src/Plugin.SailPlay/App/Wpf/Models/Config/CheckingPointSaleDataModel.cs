/*
 * Backs a dialog that shows one address and ends with a yes or no answer. Apply sets DialogResult
 * to true and Cancel sets it to false, and each then closes the window through its dispatcher so
 * it can be called from any thread. MtsPremiumConfiguratorModel.Apply shows this dialog and
 * continues toward saving only on a true result.
 */
using Plugin.SailPlay.App.Wpf.Base;

namespace Plugin.SailPlay.App.Wpf.Models.Config {
    public class CheckingPointSaleDataModel : BaseModel {
        private string _address;

        public string Address {
            get => _address;
            set {
                if (_address != value) {
                    _address = value;
                    OnPropertyChanged(nameof(Address));
                }
            }
        }

        public CheckingPointSaleDataModel(string address) {
            RunLoadingOperation(() => {
                Address = address;
            });
        }

        internal void Cancel() {
            ViewModel.Window.Dispatcher.Invoke(() => {
                ViewModel.Window.DialogResult = false;
                ViewModel.Window.Close();
            });
        }

        internal void Apply() {
            ViewModel.Window.Dispatcher.Invoke(() => {
                // The caller reads ShowDialog() ?? false, so this is the only path that counts as
                // confirmation.
                ViewModel.Window.DialogResult = true;
                ViewModel.Window.Close();
            });
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }
    }
}
