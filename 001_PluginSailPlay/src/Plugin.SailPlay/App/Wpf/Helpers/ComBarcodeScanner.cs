/*
 * Reads barcodes from serial ports and hands each completed code to a callback. The constructor
 * opens the configured port if that name exists; otherwise it tries every port on the machine with
 * default settings, each on a background task. DataReceived appends incoming text to a shared
 * buffer and starts a 300 ms timer. Elapsed waits until no data has arrived for over 300 ms, then
 * delivers the buffer and clears it. Both handlers lock on _disposable, which also owns every port
 * that opened.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Timers;
using Plugin.SailPlay.App.Helpers.Config;
using Serilog;
using Timer = System.Timers.Timer;

namespace Plugin.SailPlay.App.Wpf.Helpers
{
    public sealed class ComBarcodeScanner : IDisposable
    {
        private readonly CompositeDisposable _disposable;

        private readonly Timer _processBarcodeTimer;
        private readonly Action<string> _processBarcode;
        /// <summary>
        /// The quiet period that marks the end of one scan; it is also the timer interval.
        /// </summary>
        private readonly TimeSpan _delay = TimeSpan.FromMilliseconds(300);
        private string _barcode;
        private DateTime _lastKeystroke = DateTime.MinValue;
        
        public ComBarcodeScanner(Action<string> processBarcode, BarcodeScannerConfig barcodeScannerConfig)
        {
            _disposable = new CompositeDisposable();
            
            var portNames = SerialPort.GetPortNames();
            // Only when the configured port exists are its baud rate, data bits and stop bits
            // applied.
            if (portNames.Contains(barcodeScannerConfig.PortName))
            {
                var port = new SerialPort
                {
                    PortName = barcodeScannerConfig.PortName, BaudRate = barcodeScannerConfig.BaudRate,
                    DataBits = barcodeScannerConfig.DataBits, StopBits = barcodeScannerConfig.StopBits
                };
                port.DataReceived += DataReceived;

                // Opening runs on the thread pool, so the constructor returns at once. A port
                // joins _disposable only after Open succeeds, so Dispose closes just the ports
                // that opened.
                Task.Run(() =>
                {
                    var portName = barcodeScannerConfig.PortName;

                    try
                    {
                        port.Open();
                        _disposable.Add(port);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // A port that denies access is disposed without a log entry.
                        port.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to open connection to {ComName} scanner:{ErrorMessage}", portName, ex.Message);
                    }
                });             
            }
            else
            {
                // Fallback: try every port with SerialPort defaults; whichever ports open all feed
                // the same buffer.
                foreach (var portName in portNames)
                {
                    try
                    {
                        var port = new SerialPort
                        {
                            PortName = portName
                        };
                        port.DataReceived += DataReceived;

                        Task.Run(() =>
                        {
                            try
                            {
                                port.Open();
                                _disposable.Add(port);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                port.Dispose();
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "Failed to open connection to {ComName} scanner:{ErrorMessage}", portName, ex.Message);
                            }
                        });             
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.Message);
                    }
                }
            }
            
            _processBarcode = processBarcode;
            
            _processBarcodeTimer = new Timer(_delay.TotalMilliseconds);
            _processBarcodeTimer.Elapsed += Elapsed;
        }
        
        private void Elapsed(object sender, ElapsedEventArgs e)
        {
            // Example: chunks arrive at 0 and 20 ms. The tick at 300 ms sees a 280 ms gap and
            // waits; the tick at 600 ms sees 580 ms and processes the code.
            if ((e.SignalTime - _lastKeystroke) > _delay)
            {
                lock (_disposable)
                try
                {
                    _processBarcodeTimer.Stop();

                    if (string.IsNullOrWhiteSpace(_barcode))
                    {
                        return;
                    }
                    
                    // Codes shorter than three characters are dropped, and the finally block
                    // clears them either way.
                    if (_barcode.Length < 3)
                    {
                        return;
                    }

                    Log.Information("Barcode com scanned: {Barcode}", _barcode);
                    // The callback runs on a timer thread while the lock is held, so DataReceived
                    // waits until it returns.
                    _processBarcode?.Invoke(_barcode);
                }
                finally
                {
                    _barcode = string.Empty;
                }
            }
        }

        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = (SerialPort) sender;

            // Control characters, including CR and LF terminators, are stripped so that only the
            // code text is kept.
            lock (_disposable)
            _barcode += port.ReadExisting()
                .Replace("\0", "")
                .Replace("\a", "")
                .Replace("\b", "")
                .Replace("\f", "")
                .Replace("\n", "")
                .Replace("\r", "")
                .Replace("\t", "")
                .Replace("\v", "");
            
            _lastKeystroke = DateTime.Now;
            // The first chunk of a scan starts the timer; later chunks only move _lastKeystroke
            // forward.
            if (!_processBarcodeTimer.Enabled)
            {
                _processBarcodeTimer.Start();
            }
        }
        
        public void Dispose()
        {
            _disposable?.Dispose();
            _processBarcodeTimer?.Dispose();
        }
    }
}
