using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget;
using NationalInstruments.Restricted.SourceModel.Envoys;

namespace NativeTargetExample
{
    /// <summary>
    /// exports &lt;library&gt;: lists the functions a shared library exports, through the target's external code
    /// service (IExternalCodeTarget), each as "decorated name -> undecorated name".
    /// </summary>
    public static class ExportsCommand
    {
        public const string Usage =
            "  exports <library>                   list the functions a shared library exports (decorated -> undecorated)";

        /// <summary>
        /// args[0] is the command name; exactly one library path must follow.
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: exports <library>");
                return 1;
            }
            using (var host = new PluginHost(typeof(NativeTargetExternalCodeService).Assembly))
            {
                // Single requires the target envoy to offer exactly one IExternalCodeTarget.
                var service = host.TargetEnvoy.QueryService<IExternalCodeTarget>().Single();
                try
                {
                    // Any failure of the lookup is printed with its exception type and exits with
                    // 2, apart from usage errors (1). OutOfMemoryException still propagates.
                    foreach (var export in service.GetExportedFunctions(args[1]))
                    {
                        Console.WriteLine(export.Key + " -> " + export.Value);
                    }
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
                    return 2;
                }
            }
            return 0;
        }
    }
}
