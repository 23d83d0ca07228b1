// Stand-in for the maker's Awesome.Iiko.ViewSession (shows a plug-in window and waits for it to close), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
        Window CurrentView { get; }
        void ShowView(Func<Window> generator);
        void Close();
    }

    public class ViewSession : IViewSession
    {
        readonly Stack<Window> _views = new Stack<Window>();
        Dispatcher _dispatcher;

        public Window CurrentView
        {
            get { lock (_views) return _views.Count > 0 ? _views.Peek() : null; }
        }

        public void ShowView(Func<Window> generator) => UiDispatcher().Invoke(() =>
        {
            var window = generator();
            lock (_views) _views.Push(window);
            try
            {
                window.ShowDialog();
            }
            finally
            {
                lock (_views) _views.Pop();
            }
        });

        public void Close()
        {
            var window = CurrentView;
            window?.Dispatcher.Invoke(window.Close);
        }

        Dispatcher UiDispatcher()
        {
            lock (_views)
            {
                if (_dispatcher != null) return _dispatcher;
                using (var started = new ManualResetEventSlim())
                {
                    var thread = new Thread(() =>
                    {
                        _dispatcher = Dispatcher.CurrentDispatcher;
                        started.Set();
                        Dispatcher.Run();
                    }) { IsBackground = true, Name = nameof(ViewSession) };
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    started.Wait();
                }
                return _dispatcher;
            }
        }
    }
}
