// Stand-in for the host framework's IApplicationFeatureSet: the services the application offers.
using System.Collections.Generic;

namespace NationalInstruments.Core
{
    public interface IApplicationFeatureSet
    {
        /// <summary>The application's services that are <typeparamref name="T"/>.</summary>
        IEnumerable<T> QueryService<T>();
    }
}
