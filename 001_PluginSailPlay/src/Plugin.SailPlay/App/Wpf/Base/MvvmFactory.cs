using System.Windows;
using System.Windows.Controls;

namespace Plugin.SailPlay.App.Wpf.Base
{
    /// <summary>
    /// Всопомогательный класс для инициализации View модели
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Инициализация View модели
        /// </summary>
        /// <typeparam name="TWindow">Тип окна</typeparam>
        /// <param name="view">Окно</param>
        /// <param name="model">Модель</param>
        /// <param name="viewModel">View модель</param>
        public static Window ViewModelInit<TWindow>(this TWindow view, BaseModel model, BaseViewModel viewModel) 
            where TWindow : Window
        {
            // Returns the same window instance once it has been wired to the model and view model.
            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
    
    /// <summary>
    /// Всопомогательный класс для инициализации View модели
    /// </summary>
    public static class UserControlExtensions
    {
        /// <summary>
        /// Инициализация View модели
        /// </summary>
        /// <typeparam name="TControl">Тип контрола</typeparam>
        /// <param name="view">Контрол</param>
        /// <param name="model">Модель</param>
        /// <param name="viewModel">View модель</param>
        public static UserControl ViewModelInit<TControl>(this TControl view, BaseModel model, BaseViewModel viewModel)
            where TControl : UserControl
        {
            // Returns the same control instance once it has been wired to the model and view
            // model.
            return MvvmFactory.CreateControl(model, viewModel, view);
        }
    }
    
    /// <summary>
    /// Фабрика для создания View модели
    /// </summary>
    public static class MvvmFactory
    {
        
        /// <summary>
        /// Создание View модели
        /// </summary>
        /// <typeparam name="TControl">Тип контрола</typeparam>
        /// <param name="model">Модель</param>
        /// <param name="viewModel">View модель</param>
        /// <param name="view">Контрол</param>
        public static TControl CreateControl<TControl>(BaseModel model, 
            BaseViewModel viewModel, 
            TControl view)
            where TControl : UserControl
        {
            // model.Run() comes last, after the DataContext is set, so the view is already bound
            // to the view model when the model starts.
            viewModel.SetModel(model);
            viewModel.UserControl = view;
            view.DataContext = viewModel;
        
            model.Run();

            return view;
        }
        
        /// <summary>
        /// Создание View модели
        /// </summary>
        /// <typeparam name="TWindow">Тип окна</typeparam>
        /// <param name="model">Модель</param>
        /// <param name="viewModel">View модель</param>
        /// <param name="view">Окно</param>
        public static Window CreateWindow<TWindow>(BaseModel model,
            BaseViewModel viewModel,
            TWindow view)
            where TWindow : Window
        {
            // Same order as for controls: model, then the view link, then the DataContext, and Run
            // last.
            viewModel.SetModel(model);
            viewModel.Window = view;
            view.DataContext = viewModel;

            model.Run();

            return view;
        }
    }
}
