// Stand-in for Ninject (a dependency-injection container), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    public interface IKernel
    {
        /// <summary>
        /// In this stub Get&lt;T&gt; is a member of IKernel, while Ninject provides it as an
        /// extension method on its resolution root.
        /// </summary>
        T Get<T>();
        BindingBuilder<T> Bind<T>();
    }

    public class StandardKernel : IKernel, IContext
    {
        readonly Dictionary<Type, List<Binding>> _bindings = new Dictionary<Type, List<Binding>>();
        [ThreadStatic] static HashSet<Type> _activating;

        public StandardKernel(params NinjectModule[] modules)
        {
            Bind<IKernel>().ToConstant(this);
            foreach (var module in modules)
            {
                module.Kernel = this;
                module.Load();
            }
        }

        IKernel IContext.Kernel => this;

        public T Get<T>() => (T)Get(typeof(T));

        public BindingBuilder<T> Bind<T>()
        {
            var binding = new Binding { Provider = _ => throw new ActivationException($"Binding of {typeof(T)} has no target") };
            lock (_bindings)
            {
                if (!_bindings.TryGetValue(typeof(T), out var list)) _bindings[typeof(T)] = list = new List<Binding>();
                list.Add(binding);
            }
            return new BindingBuilder<T>(binding, this);
        }

        List<Binding> BindingsOf(Type type)
        {
            lock (_bindings) return _bindings.TryGetValue(type, out var list) ? list.ToList() : new List<Binding>();
        }

        object Get(Type type)
        {
            var bindings = BindingsOf(type);
            if (bindings.Count > 1) throw new ActivationException($"More than one matching binding is available for {type}");
            if (bindings.Count == 1) return Resolve(bindings[0]);
            if (IsEnumerable(type, out var element)) return GetAll(element);
            if (IsSelfBindable(type)) return Create(type);
            throw new ActivationException($"No matching binding is available for {type}, and the type is not self-bindable");
        }

        Array GetAll(Type element)
        {
            var bindings = BindingsOf(element);
            var result = Array.CreateInstance(element, bindings.Count);
            for (var i = 0; i < bindings.Count; i++) result.SetValue(Resolve(bindings[i]), i);
            return result;
        }

        object Resolve(Binding binding)
        {
            if (!binding.Singleton) return Activate(binding);
            lock (binding)
            {
                if (!binding.HasInstance)
                {
                    binding.Instance = Activate(binding);
                    binding.HasInstance = true;
                }
                return binding.Instance;
            }
        }

        object Activate(Binding binding)
        {
            var instance = binding.Provider(this);
            if (instance != null) foreach (var action in binding.Activations) action(instance);
            return instance;
        }

        internal object Create(Type type)
        {
            var activating = _activating ??= new HashSet<Type>();
            if (!activating.Add(type)) throw new ActivationException($"Cyclical dependency detected while activating {type}");
            try
            {
                var constructor = type.GetConstructors()
                    .Where(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault() ?? throw new ActivationException($"No constructor of {type} can be satisfied");
                var arguments = constructor.GetParameters()
                    .Select(p => CanResolve(p.ParameterType) ? Get(p.ParameterType) : p.DefaultValue)
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                activating.Remove(type);
            }
        }

        bool CanResolve(Type type) => BindingsOf(type).Count > 0 || IsEnumerable(type, out _) || IsSelfBindable(type);

        /// <summary>
        /// Only IEnumerable&lt;T&gt; counts as multi-injection in this stub, whereas Ninject also
        /// fills arrays and List&lt;T&gt; with every binding of the element type.
        /// </summary>
        static bool IsEnumerable(Type type, out Type element)
        {
            var isEnumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
            element = isEnumerable ? type.GetGenericArguments()[0] : null;
            return isEnumerable;
        }

        static bool IsSelfBindable(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters
            && !typeof(Delegate).IsAssignableFrom(type);
    }
}

namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    class Binding
    {
        internal Func<StandardKernel, object> Provider;
        internal bool Singleton, HasInstance;
        internal object Instance;
        internal readonly List<Action<object>> Activations = new List<Action<object>>();
    }

    public class BindingBuilder<T>
    {
        readonly Binding _binding;
        readonly StandardKernel _kernel;

        internal BindingBuilder(Binding binding, StandardKernel kernel)
        {
            _binding = binding;
            _kernel = kernel;
        }

        public BindingBuilder<TImplementation> To<TImplementation>() where TImplementation : T
        {
            _binding.Provider = kernel => kernel.Create(typeof(TImplementation));
            return new BindingBuilder<TImplementation>(_binding, _kernel);
        }

        public BindingBuilder<T> ToSelf() => To<T>();

        public BindingBuilder<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Provider = kernel => method(kernel);
            return this;
        }

        public BindingBuilder<T> ToConstant(T value)
        {
            _binding.Provider = _ => value;
            return InSingletonScope();
        }

        public BindingBuilder<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }

        public BindingBuilder<T> OnActivation(Action<T> action)
        {
            _binding.Activations.Add(instance => action((T)instance));
            return this;
        }
    }
}

namespace Ninject.Modules
{
    public abstract class NinjectModule
    {
        public IKernel Kernel { get; internal set; }

        public abstract void Load();

        public BindingBuilder<T> Bind<T>() => Kernel.Bind<T>();
    }
}
