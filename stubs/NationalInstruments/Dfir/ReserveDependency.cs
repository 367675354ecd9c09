// Stand-in for the host framework's ReserveDependency: a VI that must be reserved together with a root.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class ReserveDependency
    {
        private static readonly ConditionalWeakTable<DfirRoot, List<ReserveDependency>> _byRoot = new ConditionalWeakTable<DfirRoot, List<ReserveDependency>>();

        public ReserveDependency(string runtimeName, SignatureDependency dependency, NIType methodType)
        {
            RuntimeName = runtimeName;
            Dependency = dependency;
            MethodType = methodType;
        }

        public string RuntimeName { get; }

        public SignatureDependency Dependency { get; }

        public NIType MethodType { get; }

        /// <summary>Records that <paramref name="root"/> has this reserve dependency.</summary>
        public static void Add(DfirRoot root, ReserveDependency dependency) => _byRoot.GetOrCreateValue(root).Add(dependency);

        public static IEnumerable<ReserveDependency> GetAllFromDfirRoot(DfirRoot root) =>
            _byRoot.TryGetValue(root, out var list) ? list.ToList() : Enumerable.Empty<ReserveDependency>();
    }
}
