/*
 * Lets the user pick modifiers from one group modifier for a new order product, then adds them to
 * the order. The constructor copies the group's limits and items, and each item starts at its
 * default amount. AddModifier, RemoveModifier and ClearModifiers change item counts and recompute
 * SelectedModifiers as their sum. They then reassign ModifiersItems with a new collection of the
 * same items, which raises the change that makes bound views re-read the counts.
 * AcceptModifierToOrder writes each item with a positive count into the edit session.
 */
using System;
using Plugin.SailPlay.App.Models;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;
using System.Collections.ObjectModel;
using System.Linq;
using Plugin.SailPlay.App.Wpf.Base;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Models {
    /// <summary>
    /// Model for modifier products
    /// </summary>
    public class SelectModifierProductModel : BaseModel {
        /// <summary>
        /// Starts at 1 until the constructor copies the group's maximum.
        /// </summary>
        private int _maxModifiers = 1;
        private ObservableCollection<SelectedModifierItem> _modifiersItems;
        private int _selectedModifiers;
        /// <summary>
        /// Exposed for binding; no method here checks the total against it.
        /// </summary>
        private int _minModifiers;
        private string _productName;
        private readonly IEditSession _editSession;
        private readonly INewOrderProductItemStub _product;
        private readonly IOperationService _operationService;
        /// <summary>
        /// Modifier products
        /// </summary>
        public ObservableCollection<SelectedModifierItem> ModifiersItems {
            get => _modifiersItems;
            set {
                _modifiersItems = value;
                OnPropertyChanged(nameof(ModifiersItems));
            }
        }
        /// <summary>
        /// Max modifiers
        /// </summary>
        public int MaxModifiers {
            get => _maxModifiers;
            set {
                _maxModifiers = value;
                OnPropertyChanged(nameof(MaxModifiers));
            }
        }
        /// <summary>
        /// Selected Modifiers
        /// </summary>
        public int SelectedModifiers {
            get => _selectedModifiers;
            set {
                _selectedModifiers = value;
                OnPropertyChanged(nameof(SelectedModifiers));
            }
        }
        /// <summary>
        /// Minimum modifiers
        /// </summary>
        public int MinModifiers {
            get => _minModifiers;
            set {
                _minModifiers = value;
                OnPropertyChanged(nameof(MinModifiers));
            }
        }
        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName {
            get => _productName;
            set {
                _productName = value;
                OnPropertyChanged(nameof(ProductName));
            }
        }
        private readonly IOrder _order;
        /// <summary>
        /// Constructor without parameters
        /// </summary>
        public SelectModifierProductModel() { }
        /// <summary>
        /// Model for modifier products
        /// </summary>
        /// <param name="groupModifier">List of modifier products</param>
        /// <param name="product">Modified product</param>
        /// <param name="order">Order</param>
        public SelectModifierProductModel(IGroupModifier groupModifier,
            INewOrderProductItemStub product, IOrder order, Action<Exception> onError, IEditSession session, IOperationService operationService) {
            _editSession = session;
            _product = product;
            _operationService = operationService;
            _order = order;
            ProductName = groupModifier.ProductGroup.Name;
            MaxModifiers = groupModifier.MaximumAmount;
            MinModifiers = groupModifier.MinimumAmount;
            // Each item keeps the group id so AcceptModifierToOrder can look the group up later.
            // Count starts at DefaultAmount, so the starting total can be above zero.
            ModifiersItems = new ObservableCollection<SelectedModifierItem>(groupModifier.Items.Select(s =>
                new SelectedModifierItem {
                    Id = s.Product.Id,
                    Name = s.Product.Name,
                    MaxCount = s.MaximumAmount,
                    Count = s.DefaultAmount,
                    ModifierGroup = groupModifier.ProductGroup.Id
                }).ToList());
            // Example: two items with default amounts 1 and 0 start the total at 1.
            SelectedModifiers = ModifiersItems.Sum(s => s.Count);
        }
        /// <summary>
        /// Reset modifiers
        /// </summary>
        public void ClearModifiers() {
            // Counts are zeroed on the existing items; the new collection only serves to raise the
            // change notification.
            ModifiersItems.ToList().ForEach(s => s.Count = 0);
            ModifiersItems = new ObservableCollection<SelectedModifierItem>(ModifiersItems);
            SelectedModifiers = ModifiersItems.Sum(s => s.Count);
        }
        /// <summary>
        /// Accept modifier to order
        /// </summary>
        /// <param name="obj"></param>
        public void AcceptModifierToOrder(object obj) {
            if (obj is Window window) {
                // Items at zero are skipped. Each remaining item is added with its count as the
                // amount, with the product and the product group looked up by id through the
                // operation service.
                foreach (var item in ModifiersItems.Where(q => q.Count > 0)) {
                    var modifier = _operationService.GetProductById(item.Id);
                    var group = _operationService.GetProductGroupById(item.ModifierGroup);
                    _editSession.AddOrderModifierItem(item.Count, modifier,
                        group,
                        _order,
                        _product,
                        null,
                        null);
                    window.Close();
                }
            }
        }
        /// <summary>
        /// Add modifier
        /// </summary>
        /// <param name="modifierId">Modifier id</param>
        public void AddModifier(object modifierId) {
            // If the argument does not parse, id stays Guid.Empty.
            _ = Guid.TryParse(modifierId.ToString(), out Guid id);
            var item = ModifiersItems.FirstOrDefault(q => q.Id == id);
            // Both limits must hold: the item's own MaxCount and the group total. Example:
            // MaxModifiers 3 with items at 2 and 1 gives SelectedModifiers 3, so nothing is added
            // even if an item is below its MaxCount.
            if (item?.Count < item.MaxCount && SelectedModifiers < MaxModifiers) {
                // Raises the item's count by exactly one.
                item.Count = ++item.Count;
                SelectedModifiers = ModifiersItems.Sum(s => s.Count);
                ModifiersItems = new ObservableCollection<SelectedModifierItem>(ModifiersItems);
            }
        }
        /// <summary>
        /// Remove modifier
        /// </summary>
        /// <param name="modifierId">Modifier id</param>
        public void RemoveModifier(object modifierId) {
            _ = Guid.TryParse(modifierId.ToString(), out Guid id);
            // Counts never go below zero; the total and the collection are refreshed even when
            // nothing changed.
            if (ModifiersItems.FirstOrDefault(q => q.Id == id)?.Count > 0) {
                ModifiersItems.FirstOrDefault(q => q.Id == id).Count--;
            }
            SelectedModifiers = ModifiersItems.Sum(s => s.Count);
            ModifiersItems = new ObservableCollection<SelectedModifierItem>(ModifiersItems);
        }
    }
}
