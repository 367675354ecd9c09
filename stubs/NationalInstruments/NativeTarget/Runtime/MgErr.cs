// Stand-in for the runtime engine's error codes.
namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>An error code of the runtime engine; 0 is success under each of its names.</summary>
    public enum MgErr
    {
        NoError = 0,
        noErr = 0,
        MgNoErr = 0,
        NoErr = 0,
        MgArgErr = 1,
        FileNotFound = 7,
        InvalidFile = 8,
        Paraphrase = 1000,

        // Run-time errors of a run (the run export).
        VINotInMemory = 1004,
        LibraryNotAllowed = 1005,

        // Data file errors (the data IO exports).
        DataIONativeFileOpenFailed = 2500,
        DataIONativeFileDeleteNotAllowed = 2501,
        TDMSFileEmpty = 2502,
        DataIOFileExists = 2503,
        DataIOFileReadOnly = 2504,
        DataIONotFound = 2505,
        DataIONameInUse = 2506,
        DataIOTypeMismatch = 2507,

        // Open VI Reference by name, answered by the target compiler services.
        TargetCompilerServicesCouldNotFindComponent = 2600,
        TargetCompilerServicesCouldNotDeployVieComponentRef = 2601,
        TargetCompilerServicesCouldNotCompileVoiComponentRef = 2602,
        TargetCompilerServicesCouldNotFindExecutionServiceForVoiComponentRef = 2603,
    }
}
