// Stand-in for the host framework's NativeMethodCallPreambleDfirTransformManager: the preambles that plug-ins export.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace NationalInstruments.Dfir.Transforms
{
    [Export(typeof(NativeMethodCallPreambleDfirTransformManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NativeMethodCallPreambleDfirTransformManager
    {
        [ImportMany]
        public IEnumerable<Lazy<INativeMethodCallPreamble>> Preambles { get; set; } = Enumerable.Empty<Lazy<INativeMethodCallPreamble>>();
    }
}
