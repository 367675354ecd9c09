// Stand-in for the runtime engine's managed wrapper: shared facts about the engine library.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Shared facts about the runtime engine library.</summary>
    public static class NCGLibrary
    {
        /// <summary>Logged when an exception crosses the boundary into or out of the engine.</summary>
        public const string ExceptionAcrossBoundariesErrorMessage =
            "An exception crossed the boundary between managed code and the runtime engine.";

        /// <summary>The file of the engine library: here the stand-in assembly that holds the engine.</summary>
        public static string GetRuntimeLibraryPath(NCGLibraryKind kind) => typeof(NCGLibrary).Assembly.Location;
    }
}
