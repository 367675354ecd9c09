// Stand-in for the host framework's TransactionManager: groups model changes; items added in a transaction that
// is disposed without a commit are taken out again.
using System;
using System.Collections.Generic;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel
{
    public class TransactionManager
    {
        private Transaction _current;

        public Transaction BeginTransaction(string name, TransactionPurpose purpose)
        {
            _current = new Transaction(this, name, purpose);
            return _current;
        }

        /// <summary>Records an item added to the model, so an uncommitted transaction can take it out.</summary>
        public void RecordAdded(Envoy envoy) => _current?.Added.Add(envoy);

        internal void End(Transaction transaction)
        {
            if (_current == transaction)
            {
                _current = null;
            }
        }

        public sealed class Transaction : IDisposable
        {
            private readonly TransactionManager _manager;

            internal Transaction(TransactionManager manager, string name, TransactionPurpose purpose)
            {
                _manager = manager;
                Name = name;
                Purpose = purpose;
            }

            public string Name { get; }

            public TransactionPurpose Purpose { get; }

            public bool IsCommitted { get; private set; }

            internal List<Envoy> Added { get; } = new List<Envoy>();

            public void Commit() => IsCommitted = true;

            public void Dispose()
            {
                if (!IsCommitted)
                {
                    for (int i = Added.Count - 1; i >= 0; i--)
                    {
                        Added[i].Parent?.RemoveChild(Added[i]);
                    }
                }
                _manager.End(this);
            }
        }
    }
}
