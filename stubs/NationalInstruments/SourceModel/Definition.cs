// Stand-in for the host framework's definition (NationalInstruments.SourceModel.Definition).
using System;
using System.Threading;
using NationalInstruments.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.SourceModel
{
    /// <summary>The root element of a model (a target, a VI, ...), with the host that composed it.</summary>
    public abstract class Definition : Element
    {
        public virtual ICompositionHost Host { get; set; }

        /// <summary>The envoy of the file that holds the definition.</summary>
        public Envoys.Envoy ReferencingEnvoy { get; set; }

        private readonly ReaderWriterLockSlim _modelLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>The definition's elements by identifier.</summary>
        public TransactionRecruiter TransactionRecruiter { get; } = new TransactionRecruiter();

        /// <summary>What the definition's elements reach their project item through.</summary>
        public ElementServices ElementServices { get; set; }

        public IDisposable AcquireModelReadLock()
        {
            _modelLock.EnterReadLock();
            return new DisposeAction(_modelLock.ExitReadLock);
        }
    }
}
