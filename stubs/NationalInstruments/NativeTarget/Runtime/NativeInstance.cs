// Stand-in for the runtime engine's loaded library: hands out its exports by name.
using System;
using System.Linq;
using System.Reflection;
using NationalInstruments.NativeTarget.Runtime.Engine;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// The loaded runtime engine. An export is a public method of <see cref="NativeEngine"/> named as
    /// the export; <see cref="LoadFunction{T}"/> binds a delegate of the caller's type to it.
    /// </summary>
    public sealed class NativeInstance
    {
        public NativeInstance(NativeEngine engine)
        {
            Engine = engine;
        }

        /// <summary>The engine whose exports this instance hands out.</summary>
        public NativeEngine Engine { get; }

        /// <summary>
        /// Returns a delegate of type <typeparamref name="T"/> bound to the engine's export
        /// <paramref name="name"/>. A generic export is closed over the types the delegate gives at
        /// the same parameter positions (for plug-in structs the engine cannot name).
        /// </summary>
        public T LoadFunction<T>(string name) where T : class
        {
            var method = typeof(NativeEngine).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .SingleOrDefault(m => m.Name == name);
            if (method == null)
            {
                throw new EntryPointNotFoundException($"The runtime engine has no export named '{name}'.");
            }
            if (method.IsGenericMethodDefinition)
            {
                method = CloseOver(method, typeof(T).GetMethod("Invoke").GetParameters());
            }
            return (T)(object)Delegate.CreateDelegate(typeof(T), Engine, method);
        }

        private static MethodInfo CloseOver(MethodInfo method, ParameterInfo[] delegateParameters)
        {
            var arguments = method.GetGenericArguments();
            var parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length && i < delegateParameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                type = type.IsByRef ? type.GetElementType() : type;
                if (type.IsGenericParameter)
                {
                    var given = delegateParameters[i].ParameterType;
                    arguments[type.GenericParameterPosition] = given.IsByRef ? given.GetElementType() : given;
                }
            }
            return method.MakeGenericMethod(arguments);
        }
    }
}
