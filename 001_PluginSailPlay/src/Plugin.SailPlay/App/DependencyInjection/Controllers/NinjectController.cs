/*
 * Keeps a Ninject kernel built from one module. SetModule swaps in a kernel for another module,
 * and ResetModule rebuilds it from the module given to the constructor.
 */
using Ninject;
using Ninject.Modules;

namespace Plugin.SailPlay.App.DependencyInjection.Controllers
{
    /// <summary>
    /// Контейнер зависимостей плагина с заменяемым модулем
    /// </summary>
    public class NinjectController
    {
        private readonly NinjectModule _defaultModule;

        public IKernel Kernel { get; private set; }

        public NinjectController(NinjectModule module)
        {
            _defaultModule = module;
            SetModule(module);
        }

        public void ResetModule()
        {
            SetModule(_defaultModule);
        }

        public void SetModule(NinjectModule module)
        {
            // Each call creates a new kernel, so singletons from the previous kernel are not
            // reused.
            Kernel = new StandardKernel(module);
        }
    }
}
