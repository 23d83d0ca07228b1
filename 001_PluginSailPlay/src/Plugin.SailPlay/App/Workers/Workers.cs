/*
 * Creates the plugin's three background workers and pushes them onto the caller's stack as one
 * CompositeDisposable, so disposing that entry disposes all three.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Plugin.SailPlay.App.Workers
{
    public static class Workers
    {
        public static void Initialize(Stack<IDisposable> subscriptions)
        {
            // The first two workers start in their constructors, so they run from the moment
            // Initialize is called.
            subscriptions.Push(new CompositeDisposable
            {
                new InternetConnectionCheckWorker(),
                new RemoteConfigWorker(),
                new CheckDepartmentAttributeWorker()
            });
        }
    }
}
