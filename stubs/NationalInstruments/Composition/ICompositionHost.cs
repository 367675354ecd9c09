// Stand-in for the host framework's composition host (NationalInstruments.Composition.ICompositionHost).
using System;
using System.Collections.Generic;
using NationalInstruments.Core;

namespace NationalInstruments.Composition
{
    /// <summary>The host's MEF composition: creates parts and hands out shared exports.</summary>
    public interface ICompositionHost
    {
        /// <summary>Creates an instance of <typeparamref name="T"/> and satisfies its imports.</summary>
        T CreateInstance<T>();

        /// <summary>The single shared export of <typeparamref name="T"/>; throws when there is none.</summary>
        T GetSharedExportedValue<T>();

        /// <summary>The single shared export of <typeparamref name="T"/>, or default when there is none.</summary>
        T GetSharedExportedValueOrDefault<T>();

        /// <summary>Every export of <typeparamref name="T"/> with its metadata.</summary>
        IEnumerable<Lazy<T, IDictionary<string, object>>> GetExports<T>();

        /// <summary>The dispatcher of the host's UI thread.</summary>
        PlatformDispatcher Dispatcher { get; }

        /// <summary>Satisfies the imports of an object created outside the composition.</summary>
        void SatisfyImports(object part);
    }
}
