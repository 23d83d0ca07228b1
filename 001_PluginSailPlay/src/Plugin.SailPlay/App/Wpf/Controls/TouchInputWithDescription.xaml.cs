/*
 * Wraps a touch text input in a ReactiveUI view. Each dependency property set on the control is
 * copied by its change callback into a TouchInputWithDescriptionViewModel created in the
 * constructor. Once the control is activated, the view model's values are bound onto the inner
 * description, watermark, counter, clear button and main button. Text is the only value kept in
 * sync both ways. While the view model's EditCommand runs, its IsExecuting stream is turned into a
 * WindowState and applied to the hosting window, which is found by walking up the visual tree when
 * the control loads.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using Resto.Front.Api.UI;
using Plugin.SailPlay.App.Wpf.Converters;
using Plugin.SailPlay.App.Wpf.Enums;

namespace Plugin.SailPlay.App.Wpf.Controls
{
    /// <summary>
    /// Логика взаимодействия для TouchInputWithDescription.xaml
    /// </summary>
    public partial class TouchInputWithDescription : UserControl, IViewFor<TouchInputWithDescriptionViewModel>
    {
        /// <summary>
        /// Registered without a change callback, so replacing the view model pushes none of the
        /// other property values into it; only values set afterwards reach the new instance.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(TouchInputWithDescriptionViewModel), typeof(TouchInputWithDescription));

        /// <summary>
        /// Each property below has a callback that copies the new value into the current view
        /// model; the callbacks do nothing while ViewModel is null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TouchInputWithDescription), new PropertyMetadata(OnTextChanged));

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(TouchInputWithDescription), new PropertyMetadata(OnWatermarkChanged));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(TouchInputWithDescription), new PropertyMetadata(OnDescriptionChanged));

        public static readonly DependencyProperty IsCleanableProperty =
            DependencyProperty.Register("IsCleanable", typeof(bool), typeof(TouchInputWithDescription), new PropertyMetadata(OnIsCleanableChanged));

        public static readonly DependencyProperty MaxSizeProperty =
            DependencyProperty.Register("MaxSize", typeof(int), typeof(TouchInputWithDescription), new PropertyMetadata(OnMaxSizeChanged));

        public static readonly DependencyProperty IsCountableProperty =
            DependencyProperty.Register("IsCountable", typeof(bool), typeof(TouchInputWithDescription), new PropertyMetadata(OnIsCountableChanged));

        public static readonly DependencyProperty ViewManagerProperty =
            DependencyProperty.Register("ViewManager", typeof(IViewManager), typeof(TouchInputWithDescription), new PropertyMetadata(OnViewManagerChanged));

        public static readonly DependencyProperty PresenterTypeProperty =
            DependencyProperty.Register("PresenterType", typeof(InputPresenterType), typeof(TouchInputWithDescription), new PropertyMetadata(OnPresenterTypeChanged));

        /// <summary>
        /// Hides the inherited Background with a separate dependency property, so setting it
        /// through this type does not paint the UserControl itself; the value only reaches the view
        /// model, which colours the inner elements.
        /// </summary>
        public static readonly new DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(TouchInputWithDescription), new PropertyMetadata(OnBackgroundChanged));

        public TouchInputWithDescriptionViewModel ViewModel
        {
            get => (TouchInputWithDescriptionViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning an object of any other type through the interface throws
            // InvalidCastException.
            set => ViewModel = (TouchInputWithDescriptionViewModel)value;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public bool IsCleanable
        {
            get => (bool)GetValue(IsCleanableProperty);
            set => SetValue(IsCleanableProperty, value);
        }

        public int MaxSize
        {
            get => (int)GetValue(MaxSizeProperty);
            set => SetValue(MaxSizeProperty, value);
        }

        public bool IsCountable
        {
            get => (bool)GetValue(IsCountableProperty);
            set => SetValue(IsCountableProperty, value);
        }

        public IViewManager ViewManager
        {
            get => (IViewManager)GetValue(ViewManagerProperty);
            set => SetValue(ViewManagerProperty, value);
        }

        public InputPresenterType PresenterType
        {
            get => (InputPresenterType)GetValue(PresenterTypeProperty);
            set => SetValue(PresenterTypeProperty, value);
        }

        public new Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Родительский контрол
        /// </summary>
        public Window TopParent { get; set; }

        /// <summary>
        /// Свойство видимости родительского окна
        /// </summary>
        public WindowState TopParentVisibility
        {
            // Reads the window located by Input_Loaded; TopParent has no value until that handler
            // has run.
            get => TopParent.WindowState;
            // Runs the assignment on the control's dispatcher because the value comes from the
            // EditCommand.IsExecuting subscription, and a window's state may only be changed on
            // the thread that owns it; Invoke blocks until done.
            set =>
                Dispatcher.Invoke(() =>
                {
                    return TopParent.WindowState = value;
                });
        }

        /// <summary>
        /// Определение родительского окна
        /// </summary>
        public static Window GetTopLevelParent(DependencyObject element)
        {
            // Steps one visual parent at a time from the element upward and stops at the first
            // Window, so nested windows resolve to the nearest one.
            for (var parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is Window)
                {
                    return parent as Window;
                }
            }

            // Reached when no ancestor is a Window, for example before the control is placed in a
            // window's visual tree.
            return null;
        }

        /// <summary>
        /// Конструктор контрола
        /// </summary>
        public TouchInputWithDescription()
        {
            InitializeComponent();

            // Created before the defaults below so their change callbacks have a view model to
            // write into.
            ViewModel = new TouchInputWithDescriptionViewModel(this);

            // An assignment equal to the current value raises no callback, so MaxSize = 0 and
            // IsCountable = false, which match the int and bool defaults, leave the view model's
            // values alone; Text, Watermark and Description (default null) and IsCleanable
            // (default false) do reach it.
            MaxSize = 0;
            Text = string.Empty;
            Watermark = string.Empty;
            IsCleanable = true;
            IsCountable = false;
            Description = string.Empty;
            PresenterType = InputPresenterType.None;

            // The bindings are created on each activation and disposed on deactivation through the
            // supplied disposable.
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.Background, x => x.DescriptionTextBlock.Background)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.Background, x => x.MainBorder.Background)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.Background, x => x.SizeTextBlock.Background)
                    .DisposeWith(disposable);

                // The presenter is chosen from the control's own PresenterType at the moment Text
                // changes, not from the view model's copy, so changing PresenterType alone does
                // not reformat text already shown; with no matching presenter, a null Text becomes
                // an empty string.
                this.OneWayBind(ViewModel, x => x.Text, x => x.ButtonElement.ContentStringFormat,
                        text =>
                        {
                            return PresenterType == InputPresenterType.PinCode ?
                                new Converters.Presenters.PinCodePresenter().Convert(text)
                                : PresenterType == InputPresenterType.PhoneNumber ?
                                    new Converters.Presenters.PhonePresenter().Convert(text)
                                    : PresenterType == InputPresenterType.Date ?
                                        new Converters.Presenters.DatePresenter().Convert(text) :
                                        PresenterType == InputPresenterType.Password ?
                                            new Converters.Presenters.PasswordPresenter().Convert(text) :
                                            !string.IsNullOrEmpty(text) ? text : string.Empty;
                        })
                    .DisposeWith(disposable);

                // Ignores the new text and reads ButtonElement.ContentStringFormat, so it depends
                // on the preceding binding having already written the formatted value; the
                // watermark shows only while that result is null or empty.
                this.OneWayBind(ViewModel, x => x.Text, x => x.WatermarkTextBlock.Visibility,
                        _ =>
                        {
                            return
                                string.IsNullOrEmpty(ButtonElement.ContentStringFormat)
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;
                        })
                    .DisposeWith(disposable);

                // Two-way: the view model's Text flows into the dependency property, whose
                // OnTextChanged callback writes back only when the value differs, which stops the
                // round trip from repeating.
                this.Bind(ViewModel, x => x.Text, x => x.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.Watermark, x => x.WatermarkTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.CountText, x => x.SizeTextBlock.Text)
                    .DisposeWith(disposable);

                // Hides the counter whenever the view model supplies a null or empty CountText.
                this.OneWayBind(ViewModel, x => x.CountText, x => x.SizeTextBlock.Visibility,
                    countText =>
                    {
                        return !string.IsNullOrEmpty(countText)
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                    })
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.IsCleanable, x => x.ClearButton.Visibility,
                    isCleanable =>
                    {
                        return isCleanable ?
                        Visibility.Visible : Visibility.Collapsed;
                    })
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.ClearTextCommand, x => x.ClearButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.EditCommand, x => x.ButtonElement)
                    .DisposeWith(disposable);

                // WhenAnyObservable follows EditCommand across view model replacements; each
                // IsExecuting value is converted by TrueToMinimizedConverter into a WindowState
                // and assigned through TopParentVisibility, which needs TopParent to have been
                // found.
                this.WhenAnyObservable(x => x.ViewModel.EditCommand.IsExecuting)
                    .BindTo(this, x => x.TopParentVisibility, null, new TrueToMinimizedConverter())
                    .DisposeWith(disposable);
            });
        }

        private void Input_Loaded(object sender, RoutedEventArgs e)
        {
            // On Loaded the control is in the visual tree, so the upward walk can reach the
            // hosting window; the result stays null if no Window hosts the control.
            TopParent = GetTopLevelParent(this);
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The pattern match skips a null view model; the comparison stops the two-way Text
            // binding from echoing the same value back.
            if ((sender as TouchInputWithDescription)?.ViewModel is TouchInputWithDescriptionViewModel viewModel)
            {
                if (viewModel.Text != (string)e.NewValue)
                {
                    viewModel.Text = (string)e.NewValue;
                }
            }
        }

        private static void OnWatermarkChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TouchInputWithDescription)?.ViewModel is TouchInputWithDescriptionViewModel viewModel)
            {
                // Uses the same equality guard as Text, although Watermark is only bound one-way.
                if (viewModel.Watermark != (string)e.NewValue)
                {
                    viewModel.Watermark = (string)e.NewValue;
                }
            }
        }

        private static void OnDescriptionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Unlike Text and Watermark, this and the remaining callbacks assign without
            // comparing, so every change of the dependency property is written to the view model
            // even if it already holds that value.
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.Description = (string)e.NewValue;
            }
        }

        private static void OnIsCleanableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.IsCleanable = (bool)e.NewValue;
            }
        }

        private static void OnMaxSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.MaxSize = (int)e.NewValue;
            }
        }

        private static void OnIsCountableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.IsCountable = (bool)e.NewValue;
            }
        }

        private static void OnViewManagerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // ViewManager is not bound to any element in this view; it only reaches the view
            // model.
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.ViewManager = (IViewManager)e.NewValue;
            }
        }

        private static void OnPresenterTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The view model gets its copy, but the formatting binding in the constructor reads
            // the control's PresenterType directly.
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.PresenterType = (InputPresenterType)e.NewValue;
            }
        }

        private static void OnBackgroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Forwarded to the view model, whose Background the constructor binds to the
            // description, main border and counter backgrounds.
            if ((sender as TouchInputWithDescription)?.ViewModel != null)
            {
                (sender as TouchInputWithDescription).ViewModel.Background = (Brush)e.NewValue;
            }
        }
    }
}
