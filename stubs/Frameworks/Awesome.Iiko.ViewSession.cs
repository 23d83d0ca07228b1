// Stand-in for the maker's Awesome.Iiko.ViewSession (shows a plug-in window and waits for it to close), written from this project's callers.
// It runs the plug-in's WPF Application on its own STA thread until disposed; one plug-in window at a time.
using System;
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

    public class ViewSession : IViewSession, IDisposable
    {
        Dispatcher _dispatcher;
        Window _view;
        DispatcherFrame _session;

        public ViewSession()
        {
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    _dispatcher = application.Dispatcher;
                    started.Set();
                    application.Run();
                }) { IsBackground = true, Name = nameof(ViewSession) };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }
        }

        public Window CurrentView => _view;

        /// <summary>Shows the window; while a session is open it replaces the open window, else it returns when the session ends.</summary>
        public void ShowView(Func<Window> generator) => _dispatcher.Invoke(() =>
        {
            if (_session != null)
            {
                Replace(generator());
                return;
            }
            _session = new DispatcherFrame();
            try
            {
                Replace(generator());
                Dispatcher.PushFrame(_session);
            }
            finally
            {
                _session = null;
                _view = null;
            }
        });

        /// <summary>Ends the session: closes the open window.</summary>
        public void Close() => _dispatcher.Invoke(() => _view?.Close());

        public void Dispose() => _dispatcher.Invoke(() =>
        {
            _view?.Close();
            Application.Current.Shutdown();
        });

        void Replace(Window window)
        {
            var previous = _view;
            _view = window;
            window.Topmost = true;
            window.Closed += (sender, args) =>
            {
                if (_view == window && _session != null) _session.Continue = false;
            };
            window.Show();
            window.Activate();
            previous?.Close();
        }
    }
}
