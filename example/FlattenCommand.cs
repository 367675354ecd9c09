using System;
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Runtime;

namespace NativeTargetExample
{
    /// <summary>
    /// flatten &lt;type&gt; &lt;value&gt;|--flat &lt;Base64&gt;: flattens a type and a value for the runtime
    /// through the target's type serializers as the host gets them (the target compiler's TargetTypeSerializer, the
    /// plug-in's NITypeFlattener; the execution target's, the plug-in's NativeExecutionTarget) and prints the flat
    /// forms (Base64) and what unflattening them gives back.
    /// </summary>
    public static class FlattenCommand
    {
        public const string Usage =
            "  flatten <type> <value>|--flat <Base64>\n" +
            "          flatten a type and a value for the runtime and unflatten them again";

        public static int Run(string[] args)
        {
            string flatValue = null;
            var positional = new List<string>();
            // Starts at 1 to skip the command name. A trailing "--flat" with nothing after it
            // counts as a positional word.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--flat" && i + 1 < args.Length)
                {
                    flatValue = args[++i];
                }
                else
                {
                    positional.Add(args[i]);
                }
            }
            // With --flat only the type is positional; without it, the type and the value are.
            if (positional.Count != (flatValue == null ? 2 : 1))
            {
                Console.Error.WriteLine("usage: flatten <type> <value>|--flat <Base64>");
                return 1;
            }
            // With --flat, the value stays null and the given Base64 string is used as the flat
            // value.
            string typeText = positional[0], valueText = flatValue == null ? positional[1] : null;
            NIType type;
            object value = null;
            try
            {
                type = FlattenText.ParseType(typeText);
                if (valueText != null)
                {
                    value = FlattenText.ParseValue(valueText, type);
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
            using (var host = new PluginHost(typeof(NITypeFlattener).Assembly))
            {
                // Exit 2 means a step failed or a round trip differed; 1 is kept for usage and
                // parse errors.
                return Flatten(new TargetSerializers(host), type, value, flatValue) ? 0 : 2;
            }
        }

        /// <summary>Prints each step; false when a step failed or something came back changed.</summary>
        private static bool Flatten(TargetSerializers serializers, NIType type, object value, string flatValue)
        {
            bool ok = true;
            // given stays null without a value, so the value comparisons below print the result
            // unmarked.
            string given = value == null ? null : FlattenText.FormatValue(value, type);
            Console.WriteLine("type: " + type);
            if (given != null)
            {
                Console.WriteLine("value: " + given);
            }
            Console.WriteLine("target compiler's type serializer: " + serializers.Compiler.GetType().Name);
            // flatType is null when this step failed, and the round trips that need it are
            // skipped.
            string flatType = Step("flattened type", ref ok, () => serializers.Compiler.CreateRuntimeTypeString(type, null));
            if (flatValue == null)
            {
                // A --flat string is used as given and never recomputed.
                flatValue = Step("flattened value", ref ok, () => serializers.Compiler.CreateRuntimeValueString(type, value));
            }
            if (flatType != null)
            {
                Step("type back", ref ok, () => Compare(
                    NITypeFlattener.Unflatten(serializers.Context, serializers.JsonSerialization, Convert.FromBase64String(flatType)), type));
                if (serializers.Compiler is NITypeFlattener flattener)
                {
                    byte[] variant = null;
                    // variant is assigned inside the lambda so the next step can use it. It stays
                    // null when flattening threw, and that step then prints "-".
                    Step("flattened as typed variant", ref ok, () => Convert.ToBase64String(variant = flattener.FlattenAsVariant(type, null)));
                    Step("type back from the variant", ref ok, () => variant == null ? "-" : Compare(flattener.ExtractTypeFromFlattenedVariant(variant), type));
                }
            }
            if (flatType != null && flatValue != null)
            {
                // The round trip is compared as formatted text, not as objects.
                Step("value back", ref ok, () => Compare(FlattenText.FormatValue(serializers.Compiler.UnflattenToManagedData(flatType, flatValue), type), given));
            }
            Console.WriteLine("execution target's type serializer: " + serializers.Target.GetType().Name);
            // Null results show as "none"; these strings feed no later step.
            Step("flattened type", ref ok, () => serializers.Target.CreateRuntimeTypeString(type, null) ?? "none");
            Step("flattened value", ref ok, () => serializers.Target.CreateRuntimeValueString(type, value) ?? "none");
            if (flatType != null && flatValue != null)
            {
                // Cross-check: the execution target unflattens the strings the compiler's
                // serializer produced.
                Step("value back from the compiler's strings", ref ok, () => Compare(FlattenText.FormatValue(serializers.Target.UnflattenToManagedData(flatType, flatValue), type), given));
            }
            return ok;
        }

        /// <summary>The type, marked "(same)" or "(differs: was ...)" against <paramref name="given"/>.</summary>
        private static string Compare(NIType back, NIType given) =>
            back == given ? back + " (same)" : back + " (differs: was " + given + ")";

        /// <summary>The text, marked "(same)" or "(differs: was ...)" against what was given (nothing when nothing was).</summary>
        private static string Compare(string back, string given) =>
            given == null ? back : back == given ? back + " (same)" : back + " (differs: was " + given + ")";

        /// <summary>Prints one step's result, or the error it ended with (then null, and <paramref name="ok"/> false).</summary>
        private static string Step(string label, ref bool ok, Func<string> step)
        {
            try
            {
                string result = step();
                // "(differs" is the marker Compare adds. A null result throws here and is counted
                // as an error.
                ok &= !result.Contains("(differs");
                Console.WriteLine($"  {label}: {result}");
                return result;
            }
            catch (Exception e)
            {
                ok = false;
                // Walks to the innermost exception, but stops at the first NIErrorException so its
                // message is the one printed.
                for (; e.InnerException != null && !(e is NIErrorException); e = e.InnerException)
                {
                }
                Console.WriteLine($"  {label}: error: {e.GetType().Name}: {e.Message}");
                return null;
            }
        }

        /// <summary>The target's type serializers as the host gets them, from the target envoy's compiler services.</summary>
        private sealed class TargetSerializers
        {
            public TargetSerializers(PluginHost host)
            {
                JsonSerialization = host.Composition.GetSharedExportedValue<IJsonTypeSerialization>();
                Compiler = host.Compiler.TargetTypeSerializer;
                // The LV context that unflattening a type needs comes from the execution target,
                // so that target is cast to NativeExecutionTarget.
                var executionTarget = (NativeExecutionTarget)host.TargetServices.ExecutionTarget;
                Target = executionTarget.TargetTypeSerializer;
                Context = executionTarget.LVContext;
            }

            public IJsonTypeSerialization JsonSerialization { get; }

            public ITargetTypeSerializer Compiler { get; }

            public ITargetTypeSerializer Target { get; }

            public NativeLVContext Context { get; }
        }
    }
}
