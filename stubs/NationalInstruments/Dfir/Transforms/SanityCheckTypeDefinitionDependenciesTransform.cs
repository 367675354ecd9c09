// Stand-in for the host framework's SanityCheckTypeDefinitionDependenciesTransform: every class a root's data items
// use must be among the root's signature dependencies; otherwise the data item gets an error and the compile stops.
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir.Transforms
{
    public class SanityCheckTypeDefinitionDependenciesTransform : IDfirTransform
    {
        public static readonly MessageDescriptor MissingTypeDefinitionDependency = new MessageDescriptor("DfirErrors", "MissingTypeDefinitionDependency");

        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            bool missing = false;
            foreach (var dataItem in dfirRoot.DataItems)
            {
                var type = dataItem.DataType;
                if (type.IsUserDefinedClass() && !dfirRoot.SignatureDependencies.Any(d => d.Signature.GetTypeDefinitionQualifiedName()?.Equals(type.GetTypeDefinitionQualifiedName()) == true))
                {
                    dataItem.SetDfirMessage(new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic, MissingTypeDefinitionDependency, type.GetTypeDefinitionQualifiedName()));
                    missing = true;
                }
            }
            if (missing)
            {
                TargetCompileAbortedDueToErrorException.ThrowIt(dfirRoot.SpecAndQName);
            }
        }
    }
}
