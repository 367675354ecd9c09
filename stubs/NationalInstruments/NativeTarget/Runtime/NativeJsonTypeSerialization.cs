// Stand-in for the runtime engine's managed side: the type serializer the host shares.
using System.ComponentModel.Composition;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>The type serializer the host exports for the runtime engine.</summary>
    [Export(typeof(IJsonTypeSerialization))]
    public class NativeJsonTypeSerialization : JsonTypeSerialization
    {
    }
}
