// Stand-in for the host framework's NativeMethodTypeBuilder: defines the method type of a function in a native library.
using System.Runtime.InteropServices;

namespace NationalInstruments.DataTypes
{
    public class NativeMethodTypeBuilder
    {
        private readonly NIFunctionBuilder _function;
        private readonly string _libraryPath;
        private readonly NativeMethodThreadingRestriction _threading;
        private readonly string _reserveCallback;
        private readonly string _unreserveCallback;
        private readonly string _abortCallback;
        private readonly bool _specifyPathOnDiagram;
        private readonly CallingConvention _callingConvention;
        private readonly NativeMethodErrorCheckingLevel _errorCheckingLevel;
        private readonly NativeMethodStringEncoding _stringEncoding;

        public NativeMethodTypeBuilder(string libraryPath, string functionName, CallingConvention callingConvention)
            : this(libraryPath, functionName, callingConvention, false, NativeMethodThreadingRestriction.AnyThread,
                string.Empty, string.Empty, string.Empty, NativeMethodErrorCheckingLevel.Default, NativeMethodStringEncoding.Unset)
        {
        }

        public NativeMethodTypeBuilder(string libraryPath, string functionName, CallingConvention callingConvention, bool specifyPathOnDiagram,
            NativeMethodThreadingRestriction threadingRestriction, string reserveCallback, string unreserveCallback, string abortCallback,
            NativeMethodErrorCheckingLevel errorCheckingLevel, NativeMethodStringEncoding stringEncoding)
        {
            _function = PFTypes.Factory.DefineFunction(functionName);
            _libraryPath = libraryPath;
            _specifyPathOnDiagram = specifyPathOnDiagram;
            _threading = threadingRestriction;
            _reserveCallback = reserveCallback;
            _unreserveCallback = unreserveCallback;
            _abortCallback = abortCallback;
            _callingConvention = callingConvention;
            _errorCheckingLevel = errorCheckingLevel;
            _stringEncoding = stringEncoding;
        }

        /// <summary>Adds an input parameter.</summary>
        public void AddParameter(NIType type, string name) => AddParameter(type, name, NIParameterPassingRule.Required, NIParameterPassingRule.NotAllowed);

        public void AddParameter(NIType type, string name, NIParameterPassingRule input, NIParameterPassingRule output) =>
            _function.DefineParameter(type, name, input, output);

        public NIType CreateNativeMethodType() => _function.CreateType()
            .WithAttribute(NativeMethodType.LibraryPathAttribute, _libraryPath)
            .WithAttribute("SpecifyPathOnDiagram", _specifyPathOnDiagram)
            .WithAttribute("ThreadingRestriction", _threading)
            .WithAttribute("ReserveCallback", _reserveCallback)
            .WithAttribute("UnreserveCallback", _unreserveCallback)
            .WithAttribute("AbortCallback", _abortCallback)
            .WithAttribute("CallingConvention", _callingConvention)
            .WithAttribute("ErrorCheckingLevel", _errorCheckingLevel)
            .WithAttribute("StringEncoding", _stringEncoding);
    }
}
