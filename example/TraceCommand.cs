using System;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Reflection;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget;

namespace NativeTargetExample
{
    /// <summary>
    /// The trace job: the host's listener side gets the plug-in's event sources through their IEventSourceProvider
    /// parts; the command lists them with their events and, given another command of the start, runs it with the
    /// listener on and prints the events heard. (Mono's EventSource writes nothing: under Mono none are heard.)
    /// </summary>
    public static class TraceCommand
    {
        public const string Usage =
            "  trace [<command> [arguments]]\n" +
            "          the plug-in's event sources and their events; with a command, the events heard while it runs";

        public static int Run(string[] args)
        {
            using (var host = new PluginHost(typeof(NativeTargetDefinition).Assembly))
            {
                var listener = host.Composition.GetSharedExportedValue<EventSourceListener>();
                foreach (EventSource source in listener.Sources)
                {
                    Type type = source.GetType();
                    Console.WriteLine($"source {NameOf(source)} ({type.Name})");
                    var events = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Select(m => new { Method = m, Event = m.GetCustomAttribute<EventAttribute>() })
                        .Where(e => e.Event != null).OrderBy(e => e.Event.EventId);
                    foreach (var e in events)
                    {
                        string parameters = string.Join(", ", e.Method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name));
                        Console.WriteLine($"  {e.Event.EventId,2} {e.Method.Name}({parameters}) {e.Event.Level}, keywords {(long)e.Event.Keywords}");
                    }
                }
                if (args.Length < 2)
                {
                    return 0;
                }
                int result = Program.Main(args.Skip(1).ToArray());
                Console.WriteLine($"events heard: {listener.Events.Count}");
                foreach (EventWrittenEventArgs heard in listener.Events)
                {
                    Console.WriteLine($"  {NameOf(heard.EventSource)} {heard.EventId}: {string.Join(", ", heard.Payload?.ToArray() ?? new object[0])}");
                }
                return result;
            }
        }

        // Mono's EventSource names a source by its class; the name listeners enable is the attribute's.
        private static string NameOf(EventSource source) =>
            source.GetType().GetCustomAttribute<EventSourceAttribute>()?.Name ?? source.GetType().Name;
    }
}
