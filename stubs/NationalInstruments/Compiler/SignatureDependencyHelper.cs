// Stand-in for the host framework's SignatureDependencyHelper: finds the type definitions a type depends on.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public static class SignatureDependencyHelper
    {
        /// <summary>
        /// One dependency per distinct named type (typedef or class) in <paramref name="type"/>, named by its
        /// definition name in the component that defines it (no component when the type does not say).
        /// </summary>
        public static Task<IEnumerable<SignatureDependency>> CreateSignatureDependenciesFromTypeAsync(NIType type, Diagram diagram)
        {
            var named = new List<NIType>();
            type.IsOrContains(t =>
            {
                if ((t.IsTypedef() || t.IsClass()) && !named.Contains(t))
                {
                    named.Add(t);
                }
                return false;
            });
            var buildSpec = diagram.DfirRoot.BuildSpec;
            IEnumerable<SignatureDependency> result = named.Select(t => new SignatureDependency(
                new SpecAndQName(buildSpec, ExtendedQualifiedName.CreateDefinitionName(t.GetTypeDefinitionQualifiedName(), t.GetDefiningComponentName())), t)).ToList();
            return Task.FromResult(result);
        }
    }
}
