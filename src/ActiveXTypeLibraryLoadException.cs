using System;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Defines an exception that will be thrown if there was an error while loading an ActiveX type library.
    /// It would most likely be appropriate to report a UI error when this type is caught due to it containing
    /// an end user friendly error message.
    /// </summary>
    [Serializable]
    public sealed class ActiveXTypeLibraryLoadException : InvalidOperationException
    {
        /// <summary>
        /// Field initializers run in every constructor, including the serialization one, so this
        /// text is always present.
        /// </summary>
        private readonly string _errorMessage = "There was an error loading the library";

        /// <summary>
        /// Default constructor
        /// </summary>
        public ActiveXTypeLibraryLoadException() { }

        /// <summary>
        /// Constructor with error message
        /// </summary>
        public ActiveXTypeLibraryLoadException(string message) : base(message) { }

        /// <summary>
        /// Construcotr with error message and inner exception
        /// </summary>
        public ActiveXTypeLibraryLoadException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        private ActiveXTypeLibraryLoadException(System.Runtime.Serialization.SerializationInfo info,
                                                System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Returns the end user friendly error message for a failed library load.
        /// </summary>
        public override string Message
        {
            // Always returns the fixed text. A message passed to a constructor does not appear
            // here; the inner exception is still kept.
            get { return _errorMessage; }
        }
    }
}
