/*
 * Adds products to an order in two ways. AddSailPlayPreferenceProduct finds a product by id and
 * adds one unit for the first guest. It asks the user to pick each required group modifier,
 * submits, and shows a notice; any failure becomes an on-screen error instead of an exception.
 * AddOrderProductGiftItem adds a position under a pre-made id at a given price, submits it, and
 * then marks that id as a gift.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.SailPlay.App.Extensions.Order.SailPlay
{
    public static class OrderProductsExtensions
    {
        public static IOrder AddSailPlayPreferenceProduct(this IOrder order, Guid productId, IOperationService operationService = null)
        {
            try
            {
                operationService ??= PluginContext.Operations;

                // The product is always looked up through the plugin's operations service. An
                // unknown id raises EntityNotFoundException, which is handled below.
                var productData = PluginContext.Operations.GetProductById(productId);

                // This is the first guest, or null when the order has none.
                IOrderGuestItem guestItem = order.Guests.AsEnumerable().FirstOrDefault();

                Resto.Front.Api.Editors.IEditSession editSession = operationService.CreateEditSession();

                // Exactly one unit is added, with the product's default scale size when it has
                // one.
                Resto.Front.Api.Editors.Stubs.INewOrderProductItemStub addProduct = editSession.AddOrderProductItem(1, productData, order, guestItem, productData?.Scale?.DefaultSize);

                // Проверка наличия модификаторов 
                var modifierArray = operationService.GetGroupModifiers(productData);
                if(modifierArray.Count > 0)
                {
                    foreach(var modifier in modifierArray.Where(q => q.MinimumAmount > 0))
                    {
                        // Only modifier groups with a positive minimum amount open a dialog.
                        // Dispatcher.Invoke blocks until the dialog closes, so the choices join
                        // the same session before the submit below. The error callback does
                        // nothing.
                        PluginContext.ViewSession.CurrentView.Dispatcher.Invoke(() =>
                            Wpf.Views.SelectModifierProductView.Generator(modifier, addProduct, order, (ex) => { }, editSession, operationService).ShowDialog());
                    }
                }

                editSession.SubmitChanges(operationService);

                PluginContext.Operations.AddNotificationMessage(string.Format(Helpers.CultureHelper.GetCultureString("string_dish_been_added"), productData?.Name));
            }
            catch (Resto.Front.Api.Exceptions.EntityNotFoundException ex)
            {
                Log.Warning("When adding a gift item, no product was found with {ProductId}. Error: {ErrorMessage}", productId, ex.Message);

                PluginContext.Operations.AddErrorMessage(Helpers.CultureHelper.GetCultureString("string_failed_to_add_position"));
            }
            catch (Resto.Front.Api.Exceptions.ConstraintViolationException ex)
            {
                Log.Error(ex, ex.Message);

                PluginContext.Operations.AddErrorMessage(Helpers.CultureHelper.GetCultureString("string_failed_to_add_position"));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                PluginContext.Operations.AddErrorMessage(Helpers.CultureHelper.GetCultureString("string_failed_to_add_position"));
            }

            // A fresh copy of the order is returned even after a failure. Single throws unless
            // exactly one order has this id.
            return PluginContext.Operations.GetOrders(false, false).Single(x => x.Id == order?.Id);
        }

        public static IOrder AddOrderProductGiftItem(this IOrder order, IProduct product, decimal amount, decimal? price = null, IOperationService operationService = null)
        {
            // Both the order and the product are required; either one being null throws
            // ArgumentNullException before any session is created.
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            // An omitted price becomes 0, so a gift position costs nothing unless the caller
            // passes a price.
            price ??= 0;
            operationService ??= PluginContext.Operations;

            // The id is made before the item is added so that the same id can be marked as a gift
            // once the submit succeeds.
            Guid newPositionId = Guid.NewGuid();

            IOrderGuestItem guestItem = order.Guests.AsEnumerable().FirstOrDefault();

            order = order.GetCurrentVersion();

            // Создаем новую сессию на редактирование заказа
            Resto.Front.Api.Editors.IEditSession editSession = operationService.CreateEditSession();

            // Добавляем к заказу позицию с блюдом
            editSession.AddOrderProductItem(newPositionId, amount, product, order, guestItem, null, OrderItemCourse.Unknown, price);

            // Применяем изменения
            editSession.SubmitChanges(operationService);

            // Устанавливаем признак, что данная позиция - подарочная
            order.SetPositionAsGift(newPositionId, operationService);

            // The returned object is the order version read before the submit.
            return order;
        }
    }
}
