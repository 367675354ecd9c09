// Stand-in for the host framework's DefaultComponentHelpers: the component items belong to when the user made none.
using NationalInstruments.Core;

namespace NationalInstruments.ComponentEditor.SourceModel
{
    public static class DefaultComponentHelpers
    {
        public static readonly QualifiedName DefaultComponentName = new QualifiedName("Default Component");
    }
}
