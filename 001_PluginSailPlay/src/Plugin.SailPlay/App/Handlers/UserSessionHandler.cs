/*
 * Tags the user in the loyalty service whenever a front user opens or closes a shift, passing the
 * user's Code as the phone identifier. Both events are subscribed in the constructor, and each
 * leads to TryAddTagsToUser with one fixed tag. Dispose releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Clients.SailPlay;
using Clients.SailPlay.Params;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.SailPlay.App.Handlers
{
    public sealed class UserSessionHandler : IDisposable
    {
        private readonly CompositeDisposable _disposable;

        public UserSessionHandler()
        {
            _disposable = new CompositeDisposable
            {
                PluginContext.UserSessionNotificationService.UserSessionOpening.Subscribe(UserSessionOpening),
                PluginContext.UserSessionNotificationService.UserSessionClosing.Subscribe(UserSessionClosing)
            };
        }

        #region handlers

        private void UserSessionOpening(IUser user)
        {
            Log.Information("{Name} открыл смену", user.Name);
            // The tag request is made synchronously inside the notification handler, so it
            // completes before the handler returns.
            TryAddOpenSessionTagToUser(user.Code);
        }

        private void UserSessionClosing(IUser user)
        {
            Log.Information("{Name} закрыл смену", user.Name);
            TryAddCloseSessionTagToUser(user.Code);
        }

        #endregion

        #region private methods

        private bool TryAddOpenSessionTagToUser(string phone)
        {
            return TryAddTagsToUser(new List<string>
            {
                "Employee открыл смену",
            }, phone);
        }

        private bool TryAddCloseSessionTagToUser(string phone)
        {
            return TryAddTagsToUser(new List<string>
            {
                "Employee закрыл смену",
            }, phone);
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        private bool TryAddTagsToUser(List<string> tags, string phone)
        {
            // The cashier fields come from the front's current user at event time, not from the
            // user passed to the handler.
            var cashier = PluginContext.Operations.GetCurrentUser();

            var param = new AddTagsParams
            {
                CashierId = cashier.Id, 
                CashierName = cashier.Name,
            };

            KeyValuePair<UserIdParam, object> pair;
            
            // A null or empty code stops here with false, and no request is sent.
            if (!string.IsNullOrEmpty(phone))
                pair = new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone);
            else
            {
                Log.Error("Could not add tags because the client was empty");
                return false;
            }

            var response = PluginContext.UserClient.AddUserTags(pair, param, tags);
            // Success is judged only by the response status code, and both handlers ignore the
            // returned flag.
            return response.IsSuccessStatusCode;
        }

        #endregion

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
