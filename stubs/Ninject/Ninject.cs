// Stand-in for Ninject (not served): the kernel, modules and method bindings that the plug-in's module uses.
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject.Activation
{
    /// <summary> What a method binding is asked with. </summary>
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingInSyntax<T>
    {
        void InSingletonScope();
    }
}

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>();
    }

    /// <summary> A kernel of method bindings: a binding makes a new value each time, a singleton one makes one. </summary>
    public class StandardKernel : IKernel, IContext
    {
        private readonly Dictionary<Type, Func<object>> _bindings = new Dictionary<Type, Func<object>>();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        IKernel IContext.Kernel => this;

        public IBindingToSyntax<T> Bind<T>() => new Binding<T>(this);

        public T Get<T>()
        {
            Func<object> resolve;
            lock (_bindings)
            {
                if (!_bindings.TryGetValue(typeof(T), out resolve))
                {
                    // An unbound type throws InvalidOperationException here. Real Ninject throws
                    // ActivationException instead, and it resolves an unbound concrete class by
                    // binding it to itself implicitly.
                    throw new InvalidOperationException($"No binding for {typeof(T).FullName}");
                }
            }

            return (T)resolve();
        }

        public void Dispose()
        {
            lock (_bindings)
            {
                _bindings.Clear();
            }
        }

        private sealed class Binding<T> : IBindingToSyntax<T>, IBindingInSyntax<T>
        {
            private readonly StandardKernel _kernel;
            private Func<IContext, T> _method;

            public Binding(StandardKernel kernel)
            {
                _kernel = kernel;
            }

            public IBindingInSyntax<T> ToMethod(Func<IContext, T> method)
            {
                _method = method;
                Set(() => _method(_kernel));
                return this;
            }

            public void InSingletonScope()
            {
                var value = new Lazy<T>(() => _method(_kernel));
                Set(() => value.Value);
            }

            private void Set(Func<T> resolve)
            {
                lock (_kernel._bindings)
                {
                    // A second binding of the same type replaces the first in this stub. Real
                    // Ninject keeps both bindings and throws ActivationException on Get because
                    // the match is ambiguous.
                    _kernel._bindings[typeof(T)] = () => resolve();
                }
            }
        }
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    /// <summary> A set of bindings loaded into a kernel. </summary>
    public abstract class NinjectModule : INinjectModule, IDisposable
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public void Dispose()
        {
            Kernel?.Dispose();
            Kernel = null;
        }
    }
}
