// Stand-in for the maker's Awesome.Worker.Base (a timer worker), written from this project's callers.
using System;
using System.Timers;
using Serilog;

namespace Awesome.Worker.Base
{
    public abstract class BaseWorker : IDisposable
    {
        readonly string _name;
        readonly TimeSpan _interval;
        readonly Timer _timer = new Timer { AutoReset = false };
        readonly object _tick = new object();
        volatile bool _running;

        protected BaseWorker(string name, TimeSpan interval, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;
            _timer.Elapsed += OnTimer;
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            lock (_timer)
            {
                _running = true;
                _timer.Interval = 1;
                _timer.Start();
            }
            Logger?.Information("Worker {Name} started, interval {Interval}", _name, _interval);
        }

        public void Stop()
        {
            lock (_timer)
            {
                _running = false;
                _timer.Stop();
            }
            Logger?.Information("Worker {Name} stopped", _name);
        }

        void OnTimer(object sender, ElapsedEventArgs e)
        {
            lock (_tick)
            {
                if (!_running) return;
                try
                {
                    Elapsed();
                }
                catch (Exception ex)
                {
                    Logger?.Error(ex, "Worker {Name} failed: {ErrorMessage}", _name, ex.Message);
                }
            }
            lock (_timer)
            {
                if (!_running) return;
                _timer.Interval = _interval.TotalMilliseconds;
                _timer.Start();
            }
        }

        // Waits for a tick in progress, so nothing runs after the worker is disposed.
        public void Dispose()
        {
            Stop();
            lock (_tick) _timer.Dispose();
        }
    }
}
