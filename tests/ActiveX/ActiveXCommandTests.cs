using System;
using System.IO;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.ActiveX
{
    /// <summary>The activex command, from a registered library to a class's refnum type and back.</summary>
    [Collection("Type library registry")]
    public class ActiveXCommandTests
    {
        /// <summary>
        /// Console is process-wide, so both streams go to one writer and are put back in finally
        /// even when the command throws. Error lines therefore show up in Output too.
        /// </summary>
        private static (int Code, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            TextWriter stdout = Console.Out, stderr = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                return (ActiveXCommand.Run(args), output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
        }

        [Fact]
        public void Command_ShowsAClass_MakesItsRefnum_AndFindsTheClassBack()
        {
            // A fresh file name each run keeps repeated runs from overwriting one another's
            // description file.
            string file = Path.Combine(TypeLibraryRegistry.Folder, "command-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, TypeLibraryRegistry.GreeterDescription);
            Guid library = Guid.NewGuid();
            // A new library guid makes the later refnum lookup by guid find only this
            // registration.
            Assert.Equal(0, Run("activex", "register", file, "Command Greeter", "1.0", library.ToString()).Code);

            // The class command names the library as "<name> Version <version>", built from the
            // registered name and version text.
            var shown = Run("activex", "class", "Command Greeter Version 1.0", "Greeter");
            Assert.Equal(0, shown.Code);
            Assert.Contains("method Greet(in String who, inout Int32 times (optional), out Int32 mood) returns String", shown.Output);
            Assert.Contains("enum of mood (Int32): Calm=0, Glad=1, Cross=5", shown.Output);

            var refnum = Run("activex", "refnum", library.ToString(), "Greeter", "IPolite");
            Assert.Equal(0, refnum.Code);
            Assert.Contains("interface {6f0e52a2-8f0b-4b1e-9d3c-000000000002} first interface IPolite", refnum.Output);
            Assert.Contains("found back: class Greeter of Command Greeter Version 1.0", refnum.Output);

            // An unregistered guid@version gives exit code 1 and an error line rather than an
            // exception.
            var missing = Run("activex", "classes", Guid.NewGuid() + "@1.0");
            Assert.Equal(1, missing.Code);
            Assert.Contains("error: There was an error loading the library", missing.Output);
        }
    }
}
