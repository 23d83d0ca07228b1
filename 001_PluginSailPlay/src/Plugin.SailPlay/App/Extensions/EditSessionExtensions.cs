/*
 * Wraps two edit-session steps: committing pending changes through the front API, and queuing
 * removal of the plugin's own external payments from an order. ClearSailPlayPrefers only queues
 * deletions on the session, and they reach the order only when SubmitChanges is later called with
 * that session.
 */
using System;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Serilog;

namespace Plugin.SailPlay.App.Extensions
{
    public static class EditSessionExtensions
    {
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession,
            IOperationService? operationService = null)
        {
            try
            {
                // Returns null without calling the service when nothing has changed. The passed
                // service is used if given, otherwise the shared one.
                return editSession.HasChanges
                    ? (operationService ?? PluginContext.Operations).SubmitChanges(editSession, PluginContext.Credentials)
                    : null;
            }
            catch (Resto.Front.Api.Exceptions.ConstraintViolationException exception)
            {
                Log.Error(exception, "Failed to apply changes from session: {ErrorMessage}", exception.Message);
                //Сообщение об ошибке ExternalPaymentTypeIsExcludedFromMenu, реализовано с помощью строковых сравнений, так как функционал работает по принципу обработки сообщения пришедшего из front-а.
                //https://github.com/iiko/front.api.sdk/blob/master/API%20changelist/Front.Api%209.0%20Changelist.md#release-notes
                if (exception.Message.ToLower()
                    .Contains("is excluded from menu for order's table".ToLower()))
                {
                    throw;
                }

                return null;
            }
        }

        public static IEditSession ClearSailPlayPrefers(this IEditSession editSession, IOrder order)
        {
            // дискаунт
            var discountPaymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType()?.Id;
            var paymentType = PluginContext.Operations.GetSailPlayPaymentType()?.Id;

            order.Payments.ToList().ForEach(item =>
            {
                // A null ID never equals a Guid, so if neither payment type is configured, no
                // payment is removed.
                if (item.IsExternal && (discountPaymentType == item.Type.Id || paymentType == item.Type.Id))
                {
                    editSession.DeleteExternalPaymentItem(item, order);
                }
            });
            
            return editSession;
        }
    }
}
