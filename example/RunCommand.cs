using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.MocCommon.Execution;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using NationalInstruments.SourceModel.Envoys;

namespace NativeTargetExample
{
    /// <summary>
    /// run &lt;file.vi&gt; [&lt;other.vi&gt;...]: compiles a VI file, deploys it through the target's deployer, runs it
    /// on the target's execution target and prints what the target reports, then unloads it; run &lt;file.gcls&gt;
    /// &lt;member.vi&gt; does so for a member VI of a class, deployed with its classes.
    /// </summary>
    public static class RunCommand
    {
        public const string Usage =
            "  run <file.vi|file.gcls member.vi> [--record <log>] [--panel] [<other.vi>...]\n" +
            "                                      compile, deploy and run a VI or a class's member VI with its classes\n" +
            "                                      (other VIs: in the project for Open VI Reference),\n" +
            "                                      recording its data items into a log; --panel prints the panel info XML";

        public static int Run(string[] args)
        {
            var paths = new List<string>();
            string log = null;
            bool panel = false;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--record" && i + 1 < args.Length)
                {
                    log = Path.GetFullPath(args[++i]);
                }
                else if (args[i] == "--panel")
                {
                    panel = true;
                }
                else
                {
                    paths.Add(args[i]);
                }
            }
            if (paths.Count == 0)
            {
                Console.Error.WriteLine("usage: run <file.vi|file.gcls member.vi> [--record <log>] [--panel] [<other.vi>...]");
                return 1;
            }
            List<ViFile> files;
            ClassFile type = null;
            try
            {
                type = paths[0].EndsWith(".gcls", StringComparison.OrdinalIgnoreCase) ? ClassFile.Read(paths[0]) : null;
                files = paths.Skip(type == null ? 0 : 2).Select(ViFile.Read).ToList();
                if (type != null)
                {
                    string name = paths.Count > 1 ? Path.GetFileName(paths[1]) : null;
                    files.Insert(0, type.Members.FirstOrDefault(m => Path.GetFileName(m.Path) == name) ?? throw new FormatException(
                        type.Path + ": name a member VI of the class to run: " + string.Join(", ", type.Members.Select(m => Path.GetFileName(m.Path)))));
                }
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
            {
                var run = new RunSession(host, files, Console.Out) { LogPath = log, PrintPanelInfo = panel, Class = type };
                bool ran = run.CompileDeployAndRun();
                Console.WriteLine("uninitializing the target (the VIs left are unloaded)");
                return ran ? 0 : 2;
            }
        }
    }

    /// <summary>One run of a VI on the host's target: the project's items, the compile, the deploy, the run and the unload.</summary>
    public sealed class RunSession
    {
        private readonly PluginHost _host;
        private readonly IList<ViFile> _files;
        private readonly TextWriter _out;

        /// <param name="files">The VI to run first, then other VIs of the project (compiled only when something opens them).</param>
        public RunSession(PluginHost host, IList<ViFile> files, TextWriter output)
        {
            _host = host;
            _files = files;
            _out = output;
            AddProjectItems();
        }

        public TargetServices Services => (TargetServices)_host.TargetServices;

        public LocalNativeExecutionTarget Target => (LocalNativeExecutionTarget)Services.ExecutionTarget;

        /// <summary>The executable of the VI run, once deployed.</summary>
        public LocalNativeExecutableFunction Function { get; private set; }

        /// <summary>The run-time errors reported.</summary>
        public IList<NativeErrorReportedEventArgs> Errors { get; } = new List<NativeErrorReportedEventArgs>();

        /// <summary>
        /// The VIs of the files go into the project as the host keeps them: an item under the target (a member of the
        /// component <see cref="ViFile.ComponentName"/>) whose execution service compiles and deploys it, and its source.
        /// </summary>
        private void AddProjectItems()
        {
            var component = new Envoy(_host.Project, "ComponentBaseType_Application", _host.TargetEnvoy) { Name = ViFile.ComponentName, IsComponentDefinition = true };
            foreach (var file in _files.SelectMany(f => f.HierarchyCalleesFirst()).Distinct())
            {
                new Envoy(_host.Project, VIExecutionServiceFactory.Keyword, _host.TargetEnvoy)
                {
                    Name = file.Name,
                    OwningComponent = component,
                    ModelDefinitionType = VIExecutionServiceFactory.ModelDefinitionType,
                    FilePath = file.Path,
                };
                _host.Sources.AddSource(file.QualifiedName, file.BuildDfir);
                var item = new SpecAndQName(_host.Compiler.CreateDefaultBuildSpec(file.QualifiedName, SymbolTable.Create()), file.QualifiedName);
                RegisterHandlers(item, file.Reentrancy);
            }
        }

        /// <summary>Prints what the target reports of the executables of <paramref name="item"/> (and of its clones, when reentrant).</summary>
        private void RegisterHandlers(IRuntimeEntityIdentity item, Reentrancy reentrancy)
        {
            Target.RegisterExecutableLifetimeManagementHandlers(item.EditorName, item.ComponentName, OnExecutableCreated,
                executable => _out.WriteLine("executable invalidated: " + executable.CompiledName));
            if (reentrancy != Reentrancy.NotReentrant)
            {
                Target.RegisterRequestForAllCloneExecutablesToBeCreated(item.EditorName);
            }
        }

        /// <summary>Compiles, deploys and runs the first VI, prints its data items' values, then unloads it; false when a step failed or the run met an error.</summary>
        public bool CompileDeployAndRun()
        {
            if (!(Class == null ? CompileAndDeploy(_files[0]) : CompileMemberAndDeploy(Class, _files[0])))
            {
                return false;
            }
            if (LogPath != null)
            {
                StartRecording();
            }
            var error = RunAndWaitForErrors(Function);
            _out.WriteLine("run ended: " + error);
            if (Function.IsRecording)
            {
                Function.StopPanelRecording();
                _out.WriteLine("recording complete: " + RecordedLog + (Function.IsRecording ? " (still recording)" : string.Empty));
                _out.Write(File.ReadAllText(RecordedLog));
            }
            var values = NativeEngine.Instance.GetDataValues(Function.VIReference);
            foreach (var item in Top.Root.DataItems.Where(i => values.ContainsKey(i.Name)))
            {
                _out.WriteLine("  " + item.Name + " = " + Format(item.DataType, values[item.Name]));
            }
            Unload();
            return error == MgErr.NoError;
        }

        /// <summary>The class file whose member VI the first file is (null: the first file is a VI of its own).</summary>
        public ClassFile Class { get; set; }

        /// <summary>The log file to record the run's data items into (null: no recording).</summary>
        public string LogPath { get; set; }

        /// <summary>The log the engine named when the recording completed.</summary>
        public string RecordedLog { get; private set; }

        /// <summary>Whether the deployed VI's panel info (the front panel copy XML) is printed.</summary>
        public bool PrintPanelInfo { get; set; }

        /// <summary>The deployed package of the VI deployed last.</summary>
        public NativeVIDeployedPackage Deployed { get; private set; }

        /// <summary>Starts recording every data item of the VI deployed last (compiled and display names: the item's name) into <see cref="LogPath"/>.</summary>
        public void StartRecording()
        {
            var names = Top.Root.DataItems.Select(i => i.Name).ToArray();
            Function.StartPanelRecording(_host.Composition, LogPath, new NationalInstruments.Core.PrecisionDateTime(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0), names, names, (name, length) =>
                RecordedLog = name == IntPtr.Zero ? null : System.Text.Encoding.UTF8.GetString(ToBytes(name, length)));
            _out.WriteLine("recording " + string.Join(", ", names) + " into " + LogPath + (Function.IsRecording ? string.Empty : ": not started, nothing is logged"));
        }

        private static byte[] ToBytes(IntPtr pointer, int length)
        {
            var bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(pointer, bytes, 0, length);
            return bytes;
        }

        /// <summary>What compiling the VI deployed last gave.</summary>
        public CompileResult Top { get; private set; }

        /// <summary>Compiles <paramref name="file"/> and deploys it with its callees; <see cref="Function"/> is its executable then.</summary>
        public bool CompileAndDeploy(ViFile file)
        {
            var results = CompileCommand.Compile(_host, file);
            foreach (var failed in results.Where(r => !r.Succeeded))
            {
                _out.Write(failed.Describe());
            }
            if (results.Any(r => !r.Succeeded))
            {
                return false;
            }
            Top = results.Last();
            return Deploy();
        }

        /// <summary>
        /// Compiles <paramref name="type"/> as compileclass does and deploys its member VI <paramref name="member"/>
        /// with the classes its compile depends on (the parents first), printing each class the engine then holds.
        /// </summary>
        public bool CompileMemberAndDeploy(ClassFile type, ViFile member)
        {
            var results = CompileClassCommand.Compile(_host, type);
            foreach (var failed in results.Where(r => !r.Succeeded))
            {
                _out.Write(failed.Describe(type));
            }
            if (results.Any(r => !r.Succeeded))
            {
                return false;
            }
            var compiled = results.Single(r => r.Type == type && r.Member == member);
            Top = new CompileResult(member, compiled.Root) { Package = compiled.Package };
            RegisterHandlers(compiled.SpecAndQName, member.Reentrancy);
            if (!Deploy())
            {
                return false;
            }
            var classes = NativeEngine.Instance.FindContext(Target.LVContext).Classes;
            foreach (var deployed in results.Where(r => r.Member == null && classes.ContainsKey(r.SpecAndQName.RuntimeName)))
            {
                _out.WriteLine("class deployed: " + deployed.SpecAndQName.RuntimeName);
            }
            return true;
        }

        /// <summary>Deploys the VI compiled last (<see cref="Top"/>) with its dependencies; <see cref="Function"/> is its executable then.</summary>
        private bool Deploy()
        {
            try
            {
                var deployed = Services.DeployTarget.DeployAsync(Top.Package).GetAwaiter().GetResult();
                _out.WriteLine("deployed: " + deployed.GetType().Name + " " + deployed.DeployedPackageIdentity.RuntimeName);
                Deployed = deployed as NativeVIDeployedPackage;
                if (PrintPanelInfo && Deployed?.PanelInfo != null)
                {
                    _out.WriteLine("panel info of " + Deployed.PanelInfo.RuntimeIdentity + ":");
                    _out.WriteLine(Deployed.PanelInfo.FrontPanelXml);
                }
            }
            catch (DeployFailedException e)
            {
                _out.WriteLine("deploy failed: " + e.Message);
                return false;
            }
            var identity = Top.Package.RuntimeEntityIdentity;
            Function = Target.GetLocalNativeExecutableFunction(new NativeExecutableId(identity.EditorName, Target.LVContext, identity.ComponentName));
            return true;
        }

        /// <summary>Unloads the VI deployed last from the target.</summary>
        public void Unload()
        {
            var identity = Top.Package.RuntimeEntityIdentity;
            Unload(identity.EditorName, identity.ComponentName);
            _out.WriteLine("unloaded: " + identity.RuntimeName + (Function.IsDisposed ? " (executable disposed)" : string.Empty));
        }

        /// <summary>
        /// Unloads a VI as the host does: from the execution target and from the deployer's records; waits until the engine
        /// has closed it (the target closes it on another thread).
        /// </summary>
        public void Unload(string editorName, string componentName)
        {
            var function = Target.GetLocalNativeExecutableFunction(new NativeExecutableId(editorName, Target.LVContext, componentName));
            var reference = function?.VIReference;
            Target.UnloadFunction(editorName, componentName);
            if (function != null)
            {
                Services.DeployTarget.Unload(function.RuntimeName, editorName);
            }
            for (int i = 0; reference.HasValue && NativeEngine.Instance.FindVI(reference.Value) != null && i < 100; i++)
            {
                Thread.Sleep(50);
            }
            _host.Composition.Dispatcher.Invoke(NationalInstruments.Core.PlatformDispatcher.AsyncOperationAlwaysValid, () => { });
        }

        /// <summary>Runs the executable; the errors the run reported reach <see cref="Errors"/> (through the host's dispatcher) before this returns.</summary>
        public MgErr RunAndWaitForErrors(LocalNativeExecutableFunction function)
        {
            int reported = Errors.Count;
            var error = function.Run();
            for (int i = 0; error != MgErr.NoError && Errors.Count == reported && i < 100; i++)
            {
                Thread.Sleep(50);
            }
            return error;
        }

        /// <summary>Prints the executable created and, from then on, its state changes and run-time errors; a clone by its number.</summary>
        private void OnExecutableCreated(IExecutable executable, bool isClone)
        {
            var function = executable as LocalNativeExecutableFunction;
            string clone = isClone ? "clone " + function?.NativeExecutableId.CloneNumber : null;
            _out.WriteLine((clone ?? "executable") + " created: editor name " + executable.CompiledName + ", runtime name " + (executable as NativeExecutable)?.RuntimeName);
            if (function != null)
            {
                string name = function.RuntimeName + (clone == null ? string.Empty : " (" + clone + ")");
                function.ExecutionStateChangedFromExecutable += (s, change) =>
                    _out.WriteLine("state of " + name + ": " + change.OldExecutionState.State + " -> " + change.NewExecutionState.State);
                function.ErrorReported += (s, reported) =>
                {
                    var native = (NativeErrorReportedEventArgs)reported;
                    _out.WriteLine("run-time error in " + name + " at " + native.SourceIdentifier + ": " + native.NativeErrorCode + " " + native.Message);
                    Errors.Add(native);
                };
            }
        }

        private string Format(NationalInstruments.DataTypes.NIType type, NativeEngine.EngineValue value)
        {
            var serializer = _host.Compiler.TargetTypeSerializer;
            try
            {
                return FlattenText.FormatValue(serializer.UnflattenToManagedData(serializer.CreateRuntimeTypeString(type, null), Convert.ToBase64String(value.Data)), type);
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException)
            {
                return Convert.ToBase64String(value.Data) + " (flat)";
            }
        }
    }
}
