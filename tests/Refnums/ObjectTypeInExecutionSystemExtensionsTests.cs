using System;
using System.Text;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    public class ObjectTypeInExecutionSystemExtensionsTests
    {
        [Fact]
        public void RuntimeEngineEncoding_IsFourLetters_ForVIsAndClassesOnly()
        {
            // Codes are four ASCII bytes, compared as text; decoding them must give back the same
            // enum value.
            Assert.Equal("BSVI", Encoding.ASCII.GetString(ObjectTypeInExecutionSystem.VirtualInstrument.ToRuntimeEngineEncoding()));
            Assert.Equal("CLIB", Encoding.ASCII.GetString(ObjectTypeInExecutionSystem.Class.ToRuntimeEngineEncoding()));
            Assert.Equal(ObjectTypeInExecutionSystemExtensions.SerializedSize, ObjectTypeInExecutionSystem.Class.ToRuntimeEngineEncoding().Length);
            Assert.Equal(ObjectTypeInExecutionSystem.VirtualInstrument, ObjectTypeInExecutionSystemExtensions.FromRuntimeEngineEncoding(Encoding.ASCII.GetBytes("BSVI")));
            Assert.Equal(ObjectTypeInExecutionSystem.Class, ObjectTypeInExecutionSystemExtensions.FromRuntimeEngineEncoding(Encoding.ASCII.GetBytes("CLIB")));

            // Component has no engine encoding and throws.
            Assert.Throws<ArgumentException>(() => ObjectTypeInExecutionSystem.Component.ToRuntimeEngineEncoding());
            // Input longer than SerializedSize is refused even though its first four bytes form a
            // valid code.
            Assert.Throws<ArgumentException>(() => ObjectTypeInExecutionSystemExtensions.FromRuntimeEngineEncoding(Encoding.ASCII.GetBytes("BSVIX")));
            // Null input throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => ObjectTypeInExecutionSystemExtensions.FromRuntimeEngineEncoding(null));
        }
    }
}
