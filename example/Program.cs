using System;

namespace NativeTargetExample
{
    /// <summary>
    /// The start: does the host's part (composes the plug-in) and runs one job per command.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: mono NativeTargetExample.exe <command> [arguments]\n" +
            "commands:\n" +
            "  help    print this text\n" +
            ActiveXCommand.Usage + "\n" +
            DataIOCommand.Usage + "\n" +
            CompileCommand.Usage + "\n" +
            CompileClassCommand.Usage + "\n" +
            TargetCommand.Usage + "\n" +
            TraceCommand.Usage + "\n" +
            FlattenCommand.Usage + "\n" +
            ExportsCommand.Usage + "\n" +
            BuildAppCommand.Usage + "\n" +
            BuildGllCommand.Usage + "\n" +
            GllInfoCommand.Usage + "\n" +
            RunCommand.Usage + "\n" +
            DebugCommand.Usage;

        public static int Main(string[] args)
        {
            // With no arguments, usage is printed and the exit code is 1; "help" prints usage and
            // exits 0.
            if (args.Length == 0 || args[0] == "help")
            {
                Console.WriteLine(Usage);
                return args.Length == 0 ? 1 : 0;
            }
            try
            {
                // Each command receives the whole argument list, with its own name at args[0].
                return Run(args);
            }
            catch (FormatException e)
            {
                // A bad line of a VI file is found when its diagram is built, inside a compile.
                Console.Error.WriteLine(e.Message);
                // Only format errors are turned into a message and exit code 1; other exceptions
                // propagate.
                return 1;
            }
        }

        private static int Run(string[] args)
        {
            switch (args[0])
            {
                case "dataio": return DataIOCommand.Run(args);
                case "activex": return ActiveXCommand.Run(args);
                case "compile": return CompileCommand.Run(args);
                case "compileclass": return CompileClassCommand.Run(args);
                case "target": return TargetCommand.Run(args);
                case "trace": return TraceCommand.Run(args);
                case "flatten": return FlattenCommand.Run(args);
                case "exports": return ExportsCommand.Run(args);
                case "buildapp": return BuildAppCommand.Run(args);
                case "buildgll": return BuildGllCommand.Run(args);
                case "gllinfo": return GllInfoCommand.Run(args);
                case "run": return RunCommand.Run(args);
                case "debug": return DebugCommand.Run(args);
            }
            // An unknown command prints the usage too and exits 1.
            Console.Error.WriteLine("unknown command: " + args[0]);
            Console.WriteLine(Usage);
            return 1;
        }
    }
}
