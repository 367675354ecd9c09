// Stand-in for the runtime engine's managed side: an owned reference to an engine type description.
using System;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Owns one reference to a type description of the runtime engine and releases it on dispose.
    /// </summary>
    public sealed class NativeDataType : IDisposable
    {
        private readonly NativeDataLibrary _library;

        public NativeDataType(TdrPointer tdrPointer, NativeDataLibrary library)
        {
            TdrPointer = tdrPointer;
            _library = library;
        }

        /// <summary>Names classes by their own name, for serializing types outside any compile.</summary>
        public static IJsonSourceBasedTypeInfo RuntimeTypeInfo { get; } = new SelfNamedTypeInfo();

        /// <summary>The engine's type description; null once disposed.</summary>
        public TdrPointer TdrPointer { get; private set; }

        /// <summary>The name the type carries (a field's or parameter's name), or null.</summary>
        public string Name => _library.NativeInstance.Engine.FindType(TdrPointer).Name;

        /// <summary>The kind of the type.</summary>
        public NativeTypeCode NativeTypeCode =>
            (NativeTypeCode)Enum.Parse(typeof(NativeTypeCode), _library.NativeInstance.Engine.FindType(TdrPointer).Kind);

        /// <summary>
        /// The flavor of a refnum type, from the runtime information its refnum helper wrote ("refnumKind", and
        /// "executionReference" for an execution reference); a .NET refnum names its type; GenericRefnum for any other refnum.
        /// </summary>
        public NativeDataLibrary.RefnumFlavor RefnumFlavor
        {
            get
            {
                switch (Value("refnumKind"))
                {
                    case "Queue": return NativeDataLibrary.RefnumFlavor.EventQueue;
                    case "Notifier": return NativeDataLibrary.RefnumFlavor.Notifier;
                    case "DataValueReference": return NativeDataLibrary.RefnumFlavor.DvrRef;
                    case "ExecutionReference" when Value("executionReference") == "VirtualInstrument": return NativeDataLibrary.RefnumFlavor.VIRef;
                    case "Occurrence": return NativeDataLibrary.RefnumFlavor.UserEvent;
                    case "ActiveX": return NativeDataLibrary.RefnumFlavor.ActiveX;
                    default: return AssemblyQualifiedName != null ? NativeDataLibrary.RefnumFlavor.DotNetRefnum : NativeDataLibrary.RefnumFlavor.GenericRefnum;
                }
            }
        }

        /// <summary>The .NET type a .NET refnum type refers to (its "assemblyQualifiedName" in the type text), or null.</summary>
        public string AssemblyQualifiedName => Value("assemblyQualifiedName");

        /// <summary>True for a data value reference to data held outside the engine (its "refnumInfo" is "1").</summary>
        public bool IsDataValueReferenceExternal() => Value("refnumInfo") == "1";

        /// <summary>The string the type text holds under <paramref name="key"/>, or null.</summary>
        private string Value(string key) =>
            ((System.Collections.Generic.Dictionary<string, object>)Engine.EngineJson.Parse(_library.NativeInstance.Engine.FindType(TdrPointer).Text))
                .TryGetValue(key, out object value) ? value as string : null;

        /// <summary>The engine type description of <paramref name="type"/>, written by <paramref name="serializer"/>.</summary>
        public static NativeDataType FromNIType(NIType type, IJsonTypeSerialization serializer, NativeDataLibrary library)
        {
            string literal = (serializer ?? JsonTypeSerialization.Default).BasicTypeFromNIType(type, RuntimeTypeInfo);
            string typeText = (string)Engine.EngineJson.Parse(literal);
            return new NativeDataType(library.NativeInstance.Engine.NewType(typeText), library);
        }

        /// <summary>Gives up the reference without releasing it (its new owner releases it).</summary>
        public void SetTdrToNull()
        {
            TdrPointer = TdrPointer.NullTdr;
        }

        public void Dispose()
        {
            if (!TdrPointer.IsNull())
            {
                _library.NativeInstance.Engine.DisposeType(TdrPointer);
                TdrPointer = TdrPointer.NullTdr;
            }
        }

        private sealed class SelfNamedTypeInfo : IJsonSourceBasedTypeInfo
        {
            public string GetRuntimeName(NIType sourceBasedType) => sourceBasedType.GetName();

            public IJsonSourceBasedTypeInfo GetChildTypeInfo(NIType sourceBasedType) => this;
        }
    }
}
