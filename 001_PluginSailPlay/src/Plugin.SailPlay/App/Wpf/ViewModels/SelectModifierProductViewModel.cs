/*
 * Drives a modifier picker for one product. The item list, product name and the minimum, maximum
 * and selected counts live in a SelectModifierProductModel, which the constructor creates.
 * Commands call the model to add, remove, clear or accept modifiers, and the selected count
 * enables or disables them.
 */
using Plugin.SailPlay.App.Models;
using Plugin.SailPlay.App.Wpf.Base;
using Plugin.SailPlay.App.Wpf.Models;
using System.Collections.ObjectModel;

namespace Plugin.SailPlay.App.Wpf.ViewModels
{
    public class SelectModifierProductViewModel : BaseViewModel
    {
        #region Properties
        public SelectModifierProductModel Model => base.Model as SelectModifierProductModel;

        public SelectModifierProductViewModel()
        {
            base.Model = base.Model ?? new SelectModifierProductModel();
        }

        public ObservableCollection<SelectedModifierItem> ModifiersItems 
        { 
            get => Model?.ModifiersItems;
            set
            {
                Model.ModifiersItems = value;
            }
        }

        public string ProductName
        {
            get => Model?.ProductName;
            set
            {
                Model.ProductName = value;
            }
        }

        /// <summary>
        /// Unlike the list and name properties, the count properties use Model without a null
        /// check, so a SelectModifierProductModel must be in place.
        /// </summary>
        public int MaxModifiers 
        { 
            get => Model.MaxModifiers;
            set
            {
                Model.MaxModifiers = value;
            }
        }
        public int MinModifiers 
        { 
            get => Model.MinModifiers;
            set
            {
                Model.MinModifiers = value;
            }
        }
        public int SelectedModifiers
        {
            get => Model.SelectedModifiers;
            set
            {
                Model.SelectedModifiers = value;
            }
        }
        #endregion Properties

        #region Commands
        /// <summary>
        /// Enabled for any positive SelectedModifiers.
        /// </summary>
        public RelayCommand AcceptModifierToOrderCommand =>
            new RelayCommand(Model.AcceptModifierToOrder, (obj) =>
            {
                return Model.SelectedModifiers > 0;
            });
        
        public RelayCommand ClearModifierCommand =>
            new RelayCommand(_ =>
            {
                Model.ClearModifiers();
            }, _ => Model.SelectedModifiers > 0);

        /// <summary>
        /// Enabled while SelectedModifiers &lt; MaxModifiers; with a maximum of 3, the third add
        /// runs at a count of 2, and the command turns off at 3.
        /// </summary>
        public RelayCommand AddModificatorCommand =>
            new RelayCommand(Model.AddModifier, _ => Model.SelectedModifiers < Model.MaxModifiers);

        /// <summary>
        /// Has no can-execute predicate, so it stays enabled even when SelectedModifiers is 0.
        /// </summary>
        public RelayCommand RemoveModificatorCommand =>
            new RelayCommand(Model.RemoveModifier);

        #endregion Commands
    }
}
