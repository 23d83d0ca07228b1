/*
 * Attaches a text-input barcode reader to a window and ties its lifetime to that window. The inner
 * scanner is kept in a CompositeDisposable and disposed when the window starts closing.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Windows;

namespace Plugin.SailPlay.App.Wpf.Helpers
{
    public sealed class BarcodeScanner : IDisposable
    {
        private readonly CompositeDisposable _disposable;
        private readonly Window _view;
        
        public BarcodeScanner(Window view, Action<string> processBarcode)
        {
            _disposable = new CompositeDisposable();
            _disposable.Add(new WindowBarcodeScanner(view, processBarcode));
            
            view.Closing += OnClosingHandle;
            _view = view;
        }

        private void OnClosingHandle(object sender, CancelEventArgs e)
        {
            // e.Cancel is not checked, so scanning stops even if another handler cancels the
            // close.
            Dispose();

            _view.Closing -= OnClosingHandle;
        }
        
        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
