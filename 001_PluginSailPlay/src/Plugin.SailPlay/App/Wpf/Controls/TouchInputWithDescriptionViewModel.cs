/*
 * View model for a touch text input with a description, an optional clear button, an optional
 * character counter and on-screen keyboard editing. The constructor wires reactive streams:
 * IsCleanable and Text decide whether ClearTextCommand can run, and IsCountable, MaxSize and Text
 * drive CountText through OnTextChange. Edit and ClearText run on a background task and write Text
 * back through the view's dispatcher, which then feeds the same streams.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using Plugin.SailPlay.App.Extensions;
using Plugin.SailPlay.App.Wpf.Enums;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.SailPlay.App.Wpf.Controls
{
    public class TouchInputWithDescriptionViewModel : ReactiveObject
    {
        private readonly TouchInputWithDescription _view;
        
        public TouchInputWithDescriptionViewModel(TouchInputWithDescription view)
        {
            _view = view;
            
            // WhenAnyValue emits the current values at once and again on each change, so the clear
            // command is enabled from the start only if both conditions already hold.
            CanClearTextObservable = this.WhenAnyValue(
                x => x.IsCleanable,
                x => x.Text,
                CanClearText
            );
            ClearTextCommand = ReactiveCommand.CreateFromObservable(ClearText, CanClearTextObservable);
            EditCommand = ReactiveCommand.CreateFromObservable(Edit);
            
            var disposables = new System.Reactive.Disposables.CompositeDisposable();
            // Also fires once immediately, so CountText is filled in during construction.
            disposables.Add(this.WhenAnyValue(vm => vm.IsCountable, vm => vm.MaxSize, vm => vm.Text)
                .Subscribe(OnTextChange));
            // The empty handler swallows errors from ClearText, so they do not reach the
            // ReactiveUI default exception handler.
            disposables.Add(ClearTextCommand.ThrownExceptions.Subscribe(ex => { }));
        }
        
        /// <summary>
        /// [Reactive] properties raise change notifications, which the WhenAnyValue streams above
        /// depend on.
        /// </summary>
        [Reactive]
        public string Text { get; set; }
        
        [Reactive]
        public string Watermark { get; set; }

        [Reactive]
        public string Description { get; set; }

        [Reactive]
        public string CountText { get; set; }
        
        [Reactive]
        public bool IsCleanable { get; set; }
        
        [Reactive]
        public bool IsCountable { get; set; }
        
        [Reactive]
        public int MaxSize { get; set; }
        
        [Reactive]
        public InputPresenterType PresenterType { get; set; }
        
        [Reactive]
        public Brush Background { get; set; }
        
        public IViewManager ViewManager { get; set; }
        
        public ReactiveCommand<Unit, Unit> ClearTextCommand { get; }
        
        public ReactiveCommand<Unit, Unit> EditCommand { get; }
        
        public IObservable<bool> CanClearTextObservable { get; }
        
        public IObservable<Unit> ClearText()
        {
            return Observable.StartAsync(() => System.Threading.Tasks.Task.Factory.StartNew(() => 
            {
                _view.Dispatcher.Invoke(() =>
                {
                    Text = string.Empty;
                });
            }), RxApp.MainThreadScheduler);
        }

        public IObservable<Unit> Edit()
        {
            return Observable.StartAsync(() => System.Threading.Tasks.Task.Factory.StartNew(() => 
            {
                if (ViewManager != null)
                {
                    // A MaxSize of zero or less means no length limit.
                    var maxSize = MaxSize > 0 ? MaxSize : int.MaxValue;
                    var isPassword = false;
                    
                    if (PresenterType == InputPresenterType.Password)
                    {
                        isPassword = true;
                    }
                    
                    // The keyboard result replaces Text, which is set on the UI thread through the
                    // view's dispatcher.
                    var result = ViewManager.FromKeyboard(Description, Text, true, maxSize, false, isPassword);
                    _view.Dispatcher.Invoke(() =>
                    {
                        Text = result;
                    });
                }
            }), RxApp.MainThreadScheduler);
        }
        
        public bool CanClearText(bool isCleanable, string text)
        {
            if (!isCleanable)
            {
                return false;
            }

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Counter rules, for example with text "hello": countable with MaxSize 50 gives "5/50",
        /// and countable with MaxSize 0 gives "5". Empty or null text, or an input that is not
        /// countable, gives an empty string. Every write goes through the view's dispatcher.
        /// </summary>
        private void OnTextChange((bool isCountable, int maxSize, string text) arg)
        {
            if (arg.isCountable)
            {
                var count = arg.text?.Length ?? 0;

                if (count <= 0)
                {
                    _view.Dispatcher.Invoke(() => { CountText = string.Empty; });
                    return;
                }

                if (arg.maxSize > 0)
                {
                    _view.Dispatcher.Invoke(() => { CountText = $"{count}/{arg.maxSize}"; });
                    return;
                }

                _view.Dispatcher.Invoke(() => { CountText = $"{count}"; });
                return;
            }
            
            _view.Dispatcher.Invoke(() => { CountText = string.Empty; });
        }
    }
}
