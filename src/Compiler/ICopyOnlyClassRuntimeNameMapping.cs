using NationalInstruments.Compiler;
using System.Linq;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Used to copy all of the class name to runtime name mappings from one object to another object.
    /// </summary>
    public interface ICopyOnlyClassRuntimeNameMapping
    {
        /// <summary>
        /// Used to copy all of the class name to runtime name mappings from one object to another object.
        /// </summary>
        void CopyMappingsTo(ClassRuntimeNameMapping toCopyTo);
    }
}
