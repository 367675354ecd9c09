// Stand-in for the host framework's terminal override operations: fixing a terminal's output type and
// its quantization/overflow modes. Terminals that were never overridden report the default modes
// (saturate, round half to even).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public static class TerminalOverrideExtensions
    {
        public const OverflowMode DefaultOverflowMode = OverflowMode.Saturate;
        public const QuantizationMode DefaultQuantizationMode = QuantizationMode.Convergent;

        private static SparseAttributeToken<OverrideAttributes> Token(Terminal terminal) =>
            terminal.ParentNode.DfirRoot.GetOrCreateNamedSparseAttributeToken<OverrideAttributes>(OverrideAttributes.DefaultTokenName);

        private static OverrideAttributes? Get(Terminal terminal)
        {
            var root = terminal.ParentNode.DfirRoot;
            if (root == null || !root.HasNamedBaseAttributeToken(OverrideAttributes.DefaultTokenName))
            {
                return null;
            }
            var attributes = Token(terminal).GetAttribute(terminal);
            return attributes.IsOverridden ? attributes : (OverrideAttributes?)null;
        }

        public static bool IsOverridden(this Terminal terminal) => Get(terminal)?.IsOverridden ?? false;

        public static OverflowMode GetOverflowMode(this Terminal terminal) => Get(terminal)?.WordLengthReductionMode.OverflowMode ?? DefaultOverflowMode;

        public static QuantizationMode GetQuantizationMode(this Terminal terminal) => Get(terminal)?.WordLengthReductionMode.QuantizationMode ?? DefaultQuantizationMode;

        /// <summary>Fixes the terminal's type to <paramref name="type"/> with the given modes.</summary>
        public static void Override(this Terminal terminal, NIType type, OverflowMode overflowMode, QuantizationMode quantizationMode)
        {
            terminal.DataType = type;
            Token(terminal).SetAttribute(terminal, new OverrideAttributes(true, type, new WordLengthReductionMode(quantizationMode, overflowMode)));
        }

        /// <summary>Gives the terminal the type and modes of <paramref name="source"/>.</summary>
        public static void Override(this Terminal terminal, Terminal source) =>
            terminal.Override(source.DataType, source.GetOverflowMode(), source.GetQuantizationMode());

        /// <summary>Fixes the terminal's type, keeping its modes.</summary>
        public static void OverrideUnsafe(this Terminal terminal, NIType type) =>
            terminal.Override(type, terminal.GetOverflowMode(), terminal.GetQuantizationMode());

        /// <summary>Sets the terminal's modes, keeping its type.</summary>
        public static void OverrideUnsafe(this Terminal terminal, OverflowMode overflowMode, QuantizationMode quantizationMode) =>
            terminal.Override(terminal.DataType, overflowMode, quantizationMode);

        public static void SetOverflowMode(this Terminal terminal, OverflowMode overflowMode) =>
            terminal.OverrideUnsafe(overflowMode, terminal.GetQuantizationMode());

        public static void SetQuantizationMode(this Terminal terminal, QuantizationMode quantizationMode) =>
            terminal.OverrideUnsafe(terminal.GetOverflowMode(), quantizationMode);

        /// <summary>Removes the override; the type is worked out again by type propagation.</summary>
        public static void ClearOverride(this Terminal terminal)
        {
            if (Get(terminal) != null)
            {
                Token(terminal).SetAttribute(terminal, default(OverrideAttributes));
            }
        }
    }
}
