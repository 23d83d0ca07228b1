/*
 * Detects barcodes that arrive in a window as quick bursts of text input. TextInputHandler runs on
 * the UI thread: it appends each input to _buffer, clearing the buffer first when the previous
 * input is more than 900 ms old, and starts the timer. ElapsedTwo runs on a timer thread and waits
 * until input has been quiet for over 900 ms. It then passes the buffered text to the callback if
 * it has at least three characters, and resets the buffer for the next burst. ConvertKeyToString
 * is a separate public mapping from key presses to characters.
 */
using System;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Serilog;
using Timer = System.Timers.Timer;

namespace Plugin.SailPlay.App.Wpf.Helpers
{
    public sealed class WindowBarcodeScanner : IDisposable
    {
        /// <summary>
        /// A System.Timers timer that ticks every 900 ms on a thread-pool thread while a burst is
        /// in progress; it is stopped once the burst is handled.
        /// </summary>
        private readonly Timer _processBarcodeTimer;
        private readonly Action<string> _processBarcode;
        /// <summary>
        /// Serves as the gap that splits bursts, the quiet period that ends one, and the timer
        /// interval.
        /// </summary>
        private readonly TimeSpan _delay = TimeSpan.FromMilliseconds(900);
        /// <summary>
        /// Holds the finished code while it is logged and passed on; it is empty otherwise.
        /// </summary>
        private string _barcode;
        /// <summary>
        /// The TextComposition timestamp, in milliseconds, of the previous input. 0 means no input
        /// has been seen yet, so no gap check is made.
        /// </summary>
        private int _lastTs;
        /// <summary>
        /// Wall-clock time of the latest input, compared with the timer's SignalTime to detect the
        /// quiet period.
        /// </summary>
        private DateTime _lastKeystroke = DateTime.MinValue;
        /// <summary>
        /// Characters of the current burst: written on the UI thread, then read and cleared on the
        /// timer thread.
        /// </summary>
        private readonly StringBuilder _buffer = new StringBuilder();

        /// <summary>
        /// Only the window's TextInput event is subscribed. The timer is created stopped and starts
        /// on the first input.
        /// </summary>
        public WindowBarcodeScanner(Window view, Action<string> processBarcode)
        {
            view.TextInput += TextInputHandler;
            _processBarcode = processBarcode;
            _processBarcodeTimer = new Timer(_delay.TotalMilliseconds);
            _processBarcodeTimer.Elapsed += ElapsedTwo;
        }

        private void TextInputHandler(object sender, TextCompositionEventArgs e)
        {
            // Example: keys are typed at 1000 and 1100 ms, then a scan starts at 2500 ms. The 1400
            // ms gap exceeds 900, so the two stray characters are discarded before the scan is
            // appended.
            if (_lastTs != 0)
            {
                if ((e.Timestamp - _lastTs) > _delay.Milliseconds)
                {
                    _buffer.Clear();
                }
            }

            // Updated after the check, so the next input measures its gap from this one.
            _lastTs = e.Timestamp;
            
            _lastKeystroke = DateTime.Now;
            _buffer.Append(e.Text);
            // Starting only when stopped keeps the tick schedule anchored at the first character
            // of a burst.
            if (!_processBarcodeTimer.Enabled)
            {
                _processBarcodeTimer.Start();
            }
        }
        
        private void Elapsed(object sender, ElapsedEventArgs e)
        {
            if ((e.SignalTime - _lastKeystroke) > _delay)
            {
                try
                {
                    _processBarcodeTimer.Stop();

                    if (string.IsNullOrWhiteSpace(_barcode))
                    {
                        return;
                    }
                    
                    if (_barcode.Length < 3)
                    {
                        return;
                    }

                    Log.Information("Barcode scanned: {Barcode}", _barcode);
                    _processBarcode?.Invoke(_barcode);
                }
                finally
                {
                    _barcode = string.Empty;
                }
            }
        }
        
        private void ElapsedTwo(object sender, ElapsedEventArgs e)
        {
            // Example: five characters arrive at 0–50 ms and start the timer at 0. The tick at 900
            // ms sees 850 ms of quiet and waits; the tick at 1800 ms sees 1750 ms and delivers. A
            // scan therefore reaches the callback 900–1800 ms after its last character.
            if ((e.SignalTime - _lastKeystroke) > _delay)
            {
                try
                {
                    // Stopping first means no further ticks run until the next input restarts the
                    // timer.
                    _processBarcodeTimer.Stop();

                    // Bursts of one or two characters, such as a stray key press, are discarded;
                    // the finally block still clears them.
                    if (_buffer.Length < 3)
                    {
                        return;
                    }

                    // The buffer is copied to a string, so the callback receives text that later
                    // buffer changes cannot alter.
                    _barcode = _buffer.ToString();
                    
                    Log.Information("Barcode scanned: {Barcode}", _barcode);
                    // The callback runs on the timer thread, not the UI thread, so it must marshal
                    // any UI work itself.
                    _processBarcode?.Invoke(_barcode);
                }
                finally
                {
                    // Runs on every exit once quiet is detected, so the next burst starts with an
                    // empty buffer whether or not a code was delivered.
                    _buffer.Clear();
                    _barcode = string.Empty;
                    _lastKeystroke = e.SignalTime;
                }
            }
        }

        private void View_KeyDown(object sender, KeyEventArgs e)
        {
            _barcode +=ConvertKeyToString(e.Key, e.KeyboardDevice?.Modifiers ?? ModifierKeys.None).ToLower()
                .Replace("\n", "");
            _lastKeystroke = DateTime.Now;
            if (!_processBarcodeTimer.Enabled)
            {
                _processBarcodeTimer.Start();
            }
        }

        public void Dispose()
        {
            // Stops and disposes the timer; BarcodeScanner calls this when its window starts
            // closing.
            if (_processBarcodeTimer != null)
            {
                _processBarcodeTimer.Stop();
                _processBarcodeTimer.Dispose();
            }
        }
        
        /// <summary>
        /// Turns a key plus modifier state into a character for digits, letters, Space and several
        /// punctuation and numpad keys. Digit keys with Shift give the US-layout symbols, for
        /// example Shift+D2 gives "@". Shift counts only when it is the sole modifier, so
        /// Ctrl+Shift+D1 falls back to KeyConverter's unshifted text. A new KeyConverter is created
        /// on each call.
        /// </summary>
        public string ConvertKeyToString(Key key, ModifierKeys modifierKeys)
        {
            var c = new KeyConverter();

            switch (key)
            {
                case Key.Space:
                    return " ";
                case Key.D0:
                    return modifierKeys == ModifierKeys.Shift ? ")" : c.ConvertToInvariantString(key);
                case Key.D1:
                    return modifierKeys == ModifierKeys.Shift ? "!" : c.ConvertToInvariantString(key);
                case Key.D2:
                    return modifierKeys == ModifierKeys.Shift ? "@" : c.ConvertToInvariantString(key);
                case Key.D3:
                    return modifierKeys == ModifierKeys.Shift ? "#" : c.ConvertToInvariantString(key);
                case Key.D4:
                    return modifierKeys == ModifierKeys.Shift ? "$" : c.ConvertToInvariantString(key);
                case Key.D5:
                    return modifierKeys == ModifierKeys.Shift ? "%" : c.ConvertToInvariantString(key);
                case Key.D6:
                    return modifierKeys == ModifierKeys.Shift ? "^" : c.ConvertToInvariantString(key);
                case Key.D7:
                    return modifierKeys == ModifierKeys.Shift ? "&" : c.ConvertToInvariantString(key);
                case Key.D8:
                    return modifierKeys == ModifierKeys.Shift ? "*" : c.ConvertToInvariantString(key);
                case Key.D9:
                    return modifierKeys == ModifierKeys.Shift ? "(" : c.ConvertToInvariantString(key);
                // Letters are upper-cased only when Shift is the only modifier; Caps Lock is not
                // considered.
                case Key.A:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.B:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.C:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.D:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.E:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.F:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.G:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.H:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.I:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.J:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.K:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.L:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.M:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.N:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.O:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.P:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.Q:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.R:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.S:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.T:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.U:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.V:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.W:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.X:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.Y:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                case Key.Z:
                    return modifierKeys == ModifierKeys.Shift
                        ? c.ConvertToInvariantString(key).ToUpper()
                        : c.ConvertToInvariantString(key);
                // Main-keyboard punctuation keys. Minus and the bracket keys have Shift variants,
                // while the numpad operator keys ignore modifiers.
                case Key.OemMinus:
                    return modifierKeys == ModifierKeys.Shift ? "_" : "-";
                case Key.Oem4:
                    return modifierKeys == ModifierKeys.Shift ? "{" : "[";
                case Key.Oem6:
                    return modifierKeys == ModifierKeys.Shift ? "}" : "]";
                case Key.Multiply:
                    return "*";
                case Key.Add:
                    return "+";
                case Key.Subtract:
                    return "-";
                case Key.Decimal:
                    return "^";
                case Key.Divide:
                    return ":";
                case Key.Oem1:
                    return ":";
                case Key.OemPlus:
                    return "+";
                case Key.OemComma:
                    return ",";
                case Key.OemPeriod:
                    return ".";
                case Key.Oem2:
                    return "/";
                case Key.Oem3:
                    return "~";
                case Key.Oem5:
                    return "|";
                case Key.Oem7:
                    return "\"";
                case Key.Oem102:
                    return "\\";
                // Any other key, including Enter, Shift and the other modifiers, adds nothing.
                default:
                    return string.Empty;
            }
        }
    }
}
