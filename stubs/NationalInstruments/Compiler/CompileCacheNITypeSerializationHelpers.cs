// Stand-in for the host framework's CompileCacheNITypeSerializationHelpers: reads types stored as text in old compile caches.
using System.Runtime.Serialization;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Compiler
{
    public static class CompileCacheNITypeSerializationHelpers
    {
        /// <summary>The type stored as <paramref name="typeText"/>; the stand-in type system has no reader for stored type text.</summary>
        public static NIType GetDeserializedType(string typeText, StreamingContext context)
        {
            throw new SerializationException("A type stored as text in an old compile cache cannot be read: " + typeText);
        }
    }
}
