/*
 * The class iikoFront creates for the plugin. Its constructor sends Serilog output to the
 * iikoFront plugin log, initialises the plugin context, starts the WPF view session and runs Main,
 * collecting everything to release in a stack. Dispose stops Main and then disposes the stack in
 * reverse order of pushing, so the client service pushed last goes first and the view session
 * last.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.SailPlay
{
    /// <summary>
    /// Плагин SailPlay: класс, который создаёт iikoFront
    /// </summary>
    public sealed class SailPlayPlugin : IFrontPlugin
    {
        private const string ProjectName = "Plugin.SailPlay";
        private const string ReleaseType = "prod";

        /// <summary>
        /// Last in, first out: items are released in the reverse order of their creation.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        public SailPlayPlugin()
        {
            // The logger is set up first so that later steps can already log; the Debug minimum
            // lets every level from Debug up reach the sink.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(new IikoLogSink()).CreateLogger();

            // Initialize runs before StartViewSession, which reads PluginContext.ViewSession.
            PluginContext.Initialize(ReleaseType);
            StartViewSession();
            Main.Run(_subscriptions, ProjectName, ReleaseType, GetType().Assembly.GetName().Version.ToString());
            _subscriptions.Push(PluginContext.BravanexClientService);
        }

        public void Dispose()
        {
            Main.Stop();

            while (_subscriptions.Count > 0)
            {
                // ?. skips null entries, such as a ViewSession that is not IDisposable, where the
                // as cast gives null.
                _subscriptions.Pop()?.Dispose();
            }
        }

        /// <summary>
        /// WPF-приложение плагина в его STA-потоке: в нём показываются окна и уведомления плагина
        /// </summary>
        private void StartViewSession()
        {
            try
            {
                // If reading ViewSession throws, the plugin carries on without windows and only
                // logs a warning.
                _subscriptions.Push(PluginContext.ViewSession as IDisposable);
            }
            catch (Exception e)
            {
                Log.Warning(e, "WPF is not available, the plug-in's windows can't be shown");
            }
        }

        /// <summary>
        /// Записи Serilog в журнал плагина iikoFront
        /// </summary>
        private sealed class IikoLogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                var message = $"[{logEvent.Level}] {logEvent.RenderMessage()}";
                // Events with an exception go to Error together with it. All others, whatever
                // their level, go to Info with the level in brackets, for example "[Warning]
                // text".
                if (logEvent.Exception != null)
                    Resto.Front.Api.PluginContext.Log?.Error(message, logEvent.Exception);
                else
                    Resto.Front.Api.PluginContext.Log?.Info(message);
            }
        }
    }
}
