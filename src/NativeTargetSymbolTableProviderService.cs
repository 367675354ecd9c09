using NationalInstruments.Compiler;
using NationalInstruments.SourceModel.Envoys;
using System;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Supplies the fixed CPU, OS, bitness and target-type build symbols to children of the
    /// attached envoy. The table is empty until attach and again after detach.
    /// </summary>
    public class NativeTargetSymbolTableProviderService : EnvoyService, ISymbolTableProvider
    {
        #region Native Target Symbols
        /// <summary>
        /// The target type symbol for LabVIEW Windows target
        /// </summary>
        public const string WindowsTarget = "Windows";

        #endregion

        IReadOnlySymbolTable _symbolTable;

        /// <summary>
        /// <see cref="ISymbolTableProvider.SymbolChanged"/>
        /// </summary>
        public event EventHandler<SymbolChangedEventArgs> SymbolChanged
        {
            // Symbols are fixed for the life of an attachment, so subscriptions are accepted but
            // never stored and the event never fires.
            add {}
            remove {}
        }

        /// <summary>
        /// <see cref="ISymbolTableProvider.Level"/>
        /// </summary>
        public SymbolTableProviderLevel Level => SymbolTableProviderLevel.BaseSystem;

        /// <summary>
        /// <see cref="ISymbolTableProvider.SymbolTableForChildren"/>
        /// </summary>
        public IReadOnlySymbolTable SymbolTableForChildren => _symbolTable;

        /// <summary>
        /// <see cref="ISymbolTableProvider.SymbolTableForAssociatedEnvoy"/>
        /// </summary>
        public IReadOnlySymbolTable SymbolTableForAssociatedEnvoy => SymbolTableForChildren;

        /// <summary>
        /// Constructor
        /// </summary>
        public NativeTargetSymbolTableProviderService()
        {
            // Starts empty so SymbolTableForChildren never returns null before OnAttached runs.
            _symbolTable = ReadOnlySymbolTable.Empty;
        }
        /// <summary>
        /// When attached to a graph envoy, create our cCompiler Symbols.
        /// </summary>
        /// <param name="associatedEnvoy">The envoy being attached to.</param>
        protected override void OnAttached(Envoy associatedEnvoy)
        {
            SymbolTable symbolTable = SymbolTable.Create();
            base.OnAttached(associatedEnvoy);

            string cpu;
            string os;
            string targetBitness;
            string targetType;
            // Bitness comes from the running process, not the OS, so a 32-bit process on 64-bit
            // Windows reports x86 and "32".
            if (Environment.Is64BitProcess)
            {
                cpu = "x64";
                os = "Win";
                targetBitness = "64";
                targetType = WindowsTarget;
            }
            else
            {
                cpu = "x86";
                os = "Win";
                targetBitness = "32";
                targetType = WindowsTarget;
            }

            // Add LabVIEW Native Target Deployment Symbols
            symbolTable.Add(new Symbol("CPU", cpu, SymbolType.System));
            symbolTable.Add(new Symbol("OS", os, SymbolType.System));
            symbolTable.Add(new Symbol("TARGET_BITNESS", targetBitness, SymbolType.System));
            symbolTable.Add(new Symbol("TARGET_TYPE", targetType, SymbolType.System));

            // The field is assigned only after all four symbols are added, so readers never see a
            // partly filled table.
            _symbolTable = symbolTable;
        }

        /// <summary>
        /// Helper method invoked when this instance is being detached.
        /// Drops the reference to the symbol table.
        /// </summary>
        /// <param name="associatedEnvoy">The envoy that was being detached</param>
        protected override void OnDetach(Envoy associatedEnvoy)
        {
            base.OnDetach(associatedEnvoy);
            // Resets to the empty table rather than null, so the properties stay non-null after
            // detach.
            _symbolTable = ReadOnlySymbolTable.Empty;
        }
    }
}
