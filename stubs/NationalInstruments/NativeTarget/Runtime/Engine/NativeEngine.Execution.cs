// Stand-in for the runtime engine: contexts, loading and unloading VIs, classes and components.
using System;
using NationalInstruments.ExecutionFramework;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Execution exports: the tables of contexts and of what is loaded into them.</summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<IntPtr, EngineContext> _contexts = new Dictionary<IntPtr, EngineContext>();
        private readonly Dictionary<VIReference, LoadedVI> _vis = new Dictionary<VIReference, LoadedVI>();
        private readonly Dictionary<string, int> _callSiteClones = new Dictionary<string, int>();
        private int _extFuncExceptionCatchingMode;

        /// <summary>A context of the engine: what is loaded into it and the callbacks registered on it.</summary>
        public sealed class EngineContext
        {
            internal EngineContext(NativeLVContext handle, string projectGuid)
            {
                Handle = handle;
                ProjectGuid = projectGuid;
            }

            public NativeLVContext Handle { get; }

            public string ProjectGuid { get; }

            /// <summary>The callbacks registered on this context, by the export that registered them.</summary>
            public Dictionary<string, Delegate> Callbacks { get; } = new Dictionary<string, Delegate>();

            /// <summary>Loaded classes: name to flattened class.</summary>
            public Dictionary<string, byte[]> Classes { get; } = new Dictionary<string, byte[]>();

            /// <summary>Loaded interactive components by token.</summary>
            public Dictionary<long, LoadedComponent> Components { get; } = new Dictionary<long, LoadedComponent>();

            /// <summary>Shared libraries this context has loaded, by full name.</summary>
            public HashSet<string> SharedLibraries { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public DebugOutputLevel MinimumLogLevel { get; internal set; }
        }

        /// <summary>An interactive component loaded into a context.</summary>
        public sealed class LoadedComponent
        {
            public string Name { get; internal set; }
            public string Path { get; internal set; }
            public string[] AllMembers { get; internal set; }
            public string[] TopLevelMembers { get; internal set; }
            public string[] ExportedMembers { get; internal set; }
        }

        /// <summary>A VI loaded into a context.</summary>
        public sealed class LoadedVI
        {
            public VIReference Reference { get; internal set; }
            public string Name { get; internal set; }
            public NativeLVContext Context { get; internal set; }
            public byte[] Flattened { get; internal set; }
            /// <summary>Clones by clone number (1, 2, ...), each with its own reference.</summary>
            public SortedDictionary<int, VIReference> Clones { get; } = new SortedDictionary<int, VIReference>();
            /// <summary>Message of the last run-time error, empty when none.</summary>
            public string ErrorMessage { get; internal set; } = string.Empty;
        }

        /// <summary>The context behind a handle, or null.</summary>
        public EngineContext FindContext(NativeLVContext context)
        {
            lock (_lock)
            {
                return _contexts.TryGetValue(context.Value, out var found) ? found : null;
            }
        }

        /// <summary>The loaded VI behind a reference, or null.</summary>
        public LoadedVI FindVI(VIReference reference)
        {
            lock (_lock)
            {
                return _vis.TryGetValue(reference, out var found) ? found : null;
            }
        }

        private MgErr Register(NativeLVContext context, string export, Delegate callback)
        {
            var found = FindContext(context);
            if (found == null)
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                found.Callbacks[export] = callback;
            }
            return MgErr.NoError;
        }

        public NativeLVContext NCGAllocateLVContext(string projectGuid)
        {
            var context = new NativeLVContext((IntPtr)NextHandle());
            lock (_lock)
            {
                _contexts[context.Value] = new EngineContext(context, projectGuid);
            }
            return context;
        }

        public MgErr NCGDisposeLVContext(NativeLVContext context)
        {
            lock (_lock)
            {
                if (!_contexts.Remove(context.Value))
                {
                    return MgErr.MgArgErr;
                }
                foreach (var vi in _vis.Values.Where(v => v.Context == context).ToList())
                {
                    Forget(vi.Reference);
                }
            }
            return MgErr.NoError;
        }

        public void NCGRegisterLogOutputMessageCallback(NativeLVContext context, Delegate callback) => Register(context, nameof(NCGRegisterLogOutputMessageCallback), callback);

        public void NCGRegisterIsInByReferenceComponentCallback(NativeLVContext context, Delegate callback) => Register(context, nameof(NCGRegisterIsInByReferenceComponentCallback), callback);

        public void NCGSetVIServerCallbacks(NativeLVContext context, Delegate callback) => Register(context, nameof(NCGSetVIServerCallbacks), callback);

        public void NCGSetGetProjectPathCallback(NativeLVContext context, Delegate callback) => Register(context, nameof(NCGSetGetProjectPathCallback), callback);

        public void NCGSetGetComponentPathCallback(NativeLVContext context, Delegate callback) => Register(context, nameof(NCGSetGetComponentPathCallback), callback);

        public void NCGRegisterGetQualifiedTargetNameCallback(NativeLVContext context, Delegate callback) => Register(context, nameof(NCGRegisterGetQualifiedTargetNameCallback), callback);

        public void NCGRegisterContextLogEntryCallback(NativeLVContext context, DebugOutputLevel minimumLevel, LogEntryCallback callback)
        {
            if (Register(context, nameof(NCGRegisterContextLogEntryCallback), callback) == MgErr.NoError)
            {
                FindContext(context).MinimumLogLevel = minimumLevel;
            }
        }

        public VIReference NCGOpenVirtualInstrument(NativeFlattenedObjectBuffer flattenedVI, string viName, NativeLVContext context)
        {
            if (FindContext(context) == null || flattenedVI.Value == IntPtr.Zero)
            {
                return VIReference.Zero;
            }
            var vi = new LoadedVI
            {
                Reference = (VIReference)NextHandle(),
                Name = viName,
                Context = context,
                Flattened = ReadHandle(flattenedVI.Value),
            };
            lock (_lock)
            {
                _vis[vi.Reference] = vi;
            }
            FindLifetimeCallbacks(context)?.AddedToTestSet?.Invoke(vi.Reference, MarshallableIdOf(vi.Reference));
            return vi.Reference;
        }

        public VIReference NCGReloadVirtualInstrument(VIReference reference, NativeFlattenedObjectBuffer flattenedVI)
        {
            var vi = FindVI(reference);
            if (vi == null || flattenedVI.Value == IntPtr.Zero)
            {
                return VIReference.Zero;
            }
            vi.Flattened = ReadHandle(flattenedVI.Value);
            FindLifetimeCallbacks(vi.Context)?.AddedToTestSet?.Invoke(reference, MarshallableIdOf(reference));
            return reference;
        }

        public void NCGCloseVirtualInstrument(VIReference reference)
        {
            var id = MarshallableIdOf(reference);
            lock (_lock)
            {
                Forget(reference);
            }
            if (id.Name != null)
            {
                FindLifetimeCallbacks(id.Context)?.RemovedFromTestSet?.Invoke(id);
            }
        }

        /// <summary>Drops a VI and everything the engine keeps for it (call under the lock).</summary>
        private void Forget(VIReference reference)
        {
            if (_vis.TryGetValue(reference, out var vi))
            {
                vi.Clones.Values.ToList().ForEach(clone => _dataValues.Remove(clone));
            }
            _vis.Remove(reference);
            _dataValues.Remove(reference);
            _debugInfo.Remove(reference);
            _recordings.Remove(reference);
            _simulationIds.Remove(reference);
            ForgetExecutionState(reference);
        }

        public IntPtr NCGGetErrorMessage(VIReference reference) => NewStringHandle(FindVI(reference)?.ErrorMessage);

        public int NCGGetCloneNumberForReferencedVIorClone(VIReference callerVIRef, VIReference calleeVIRef, string identifier)
        {
            var callee = FindVI(calleeVIRef);
            if (callee == null)
            {
                return -1;
            }
            int number;
            string callSite = callerVIRef + "|" + calleeVIRef + "|" + identifier;
            lock (_lock)
            {
                // One clone per caller and call site: the same call gets the clone it got before.
                if (_callSiteClones.TryGetValue(callSite, out number) && callee.Clones.ContainsKey(number))
                {
                    return number;
                }
                number = callee.Clones.Count + 1;
                callee.Clones[number] = (VIReference)NextHandle();
                _callSiteClones[callSite] = number;
            }
            FindLifetimeCallbacks(callee.Context)?.AddedToTestSet?.Invoke(callee.Clones[number], MarshallableIdOf(callee.Clones[number]));
            return number;
        }

        /// <summary>The clones of the VI named <paramref name="runtimeName"/> in a context.</summary>
        public IReadOnlyList<KeyValuePair<int, VIReference>> GetClones(string runtimeName, NativeLVContext context)
        {
            lock (_lock)
            {
                var vi = _vis.Values.FirstOrDefault(v => v.Name == runtimeName && v.Context == context);
                return vi == null ? new KeyValuePair<int, VIReference>[0] : vi.Clones.ToList();
            }
        }

        public MgErr NCGGetThreadCallerVIReference(out IntPtr qualifiedName, out int cloneNumber, out IntPtr context)
        {
            // Nothing runs on an engine thread here, so no thread has a calling VI.
            qualifiedName = IntPtr.Zero;
            cloneNumber = 0;
            context = IntPtr.Zero;
            return MgErr.MgArgErr;
        }

        public TypeReference NCGLoadClass(NativeFlattenedObjectBuffer flattenedClass, string className, NativeLVContext context)
        {
            var found = FindContext(context);
            if (found == null || flattenedClass.Value == IntPtr.Zero)
            {
                return default(TypeReference);
            }
            lock (_lock)
            {
                found.Classes[className] = ReadHandle(flattenedClass.Value);
            }
            return (TypeReference)NextHandle();
        }

        public MgErr NCGUnloadClass(string className, NativeLVContext context)
        {
            var found = FindContext(context);
            if (found == null)
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                // Unloading a class that is not loaded succeeds: nothing is left to unload.
                found.Classes.Remove(className);
            }
            return MgErr.NoError;
        }

        public long NCGLoadInteractiveComponent(NativeLVContext context, string componentName, string componentPath,
            int allMembersCount, string[] allMemberNames, int topLevelMembersCount, string[] topLevelMemberNames,
            int exportedMembersCount, string[] exportedMemberNames)
        {
            var found = FindContext(context);
            if (found == null)
            {
                return -1;
            }
            long token = NextHandle();
            lock (_lock)
            {
                found.Components[token] = new LoadedComponent
                {
                    Name = componentName,
                    Path = componentPath,
                    AllMembers = allMemberNames.Take(allMembersCount).ToArray(),
                    TopLevelMembers = topLevelMemberNames.Take(topLevelMembersCount).ToArray(),
                    ExportedMembers = exportedMemberNames.Take(exportedMembersCount).ToArray(),
                };
            }
            return token;
        }

        public long NCGReloadInteractiveComponent(NativeLVContext context, long componentToken, string componentName, string componentPath,
            int allMembersCount, string[] allMemberNames, int topLevelMembersCount, string[] topLevelMemberNames,
            int exportedMembersCount, string[] exportedMemberNames)
        {
            NCGUnloadInteractiveComponent(context, componentToken);
            return NCGLoadInteractiveComponent(context, componentName, componentPath, allMembersCount, allMemberNames,
                topLevelMembersCount, topLevelMemberNames, exportedMembersCount, exportedMemberNames);
        }

        public MgErr NCGUnloadInteractiveComponent(NativeLVContext context, long componentToken)
        {
            var found = FindContext(context);
            lock (_lock)
            {
                return found != null && found.Components.Remove(componentToken) ? MgErr.NoError : MgErr.MgArgErr;
            }
        }

        public MgErr NCGUnloadSharedLibrary(string searchName, out NativeLVContext[] unloadedContextList, out int numUnloadedContexts)
        {
            lock (_lock)
            {
                var contexts = _contexts.Values.Where(c => c.SharedLibraries.Remove(searchName)).Select(c => c.Handle).ToArray();
                unloadedContextList = contexts;
                numUnloadedContexts = contexts.Length;
            }
            return MgErr.NoError;
        }

        public MgErr NCGReloadSharedLibrary(NativeLVContext context, string fullName)
        {
            var found = FindContext(context);
            if (found == null)
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                found.SharedLibraries.Add(fullName);
            }
            return MgErr.NoError;
        }

        public MgErr SetExtFuncExceptionCatchingMode(int mode)
        {
            // The mode is only stored here and nothing in this stub reads it. The engine's export
            // changes how exceptions raised in external functions are caught.
            _extFuncExceptionCatchingMode = mode;
            return MgErr.NoError;
        }
    }
}
