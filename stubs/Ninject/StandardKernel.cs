// Small working replacement for Ninject (not served by the registries here): a kernel that really
// binds a type to a constant and resolves it; only the members QualeBex calls.
using System;
using System.Collections.Generic;

namespace Ninject
{
    public interface IKernel
    {
        BindingSyntax<T> Bind<T>();

        object Resolve(Type type);
    }

    public class BindingSyntax<T>
    {
        private readonly Dictionary<Type, Func<object>> _bindings;

        internal BindingSyntax(Dictionary<Type, Func<object>> bindings)
        {
            _bindings = bindings;
        }

        public void ToConstant(T value)
        {
            _bindings[typeof(T)] = () => value;
        }
    }

    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Func<object>> _bindings = new Dictionary<Type, Func<object>>();

        public BindingSyntax<T> Bind<T>()
        {
            return new BindingSyntax<T>(_bindings);
        }

        public object Resolve(Type type)
        {
            Func<object> factory;
            if (_bindings.TryGetValue(type, out factory))
            {
                return factory();
            }
            // Unbound concrete types are created new, as Ninject does for self-bindable types.
            if (type.IsClass && !type.IsAbstract)
            {
                return Activator.CreateInstance(type);
            }
            throw new InvalidOperationException($"No binding for {type.FullName}.");
        }
    }

    public static class ResolutionExtensions
    {
        public static T Get<T>(this IKernel kernel)
        {
            return (T)kernel.Resolve(typeof(T));
        }
    }
}
