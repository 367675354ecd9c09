// Stand-in for the host framework's project (NationalInstruments.SourceModel.Project).
using System;
using System.Collections.Generic;
using System.Threading;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel
{
    /// <summary>A project: its host and its user settings, one per XML element name.</summary>
    public class Project
    {
        private readonly Dictionary<string, UserSetting> _userSettings = new Dictionary<string, UserSetting>();

        public Project(ICompositionHost host)
        {
            Host = host;
        }

        public ICompositionHost Host { get; }

        /// <summary>The setting stored under this XML element name, or null.</summary>
        public UserSetting GetUserSetting(string elementName)
        {
            _userSettings.TryGetValue(elementName, out UserSetting setting);
            return setting;
        }

        #region Storage, locking and observers

        private readonly ReaderWriterLockSlim _modelLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly List<IModelObserver> _observers = new List<IModelObserver>();
        private readonly IPersistentCache _persistentCache = new PersistentCache();
        private string _storagePath;

        public Guid Guid { get; } = Guid.NewGuid();

        /// <summary>Whether the project is being closed.</summary>
        public bool IsClosing { get; set; }

        /// <summary>The project file; setting it tells the observers.</summary>
        public string StoragePath
        {
            get { return _storagePath; }
            set
            {
                _storagePath = value;
                foreach (var observer in _observers.ToArray())
                {
                    observer.ModelPropertyChanged(null, nameof(StoragePath), null);
                }
            }
        }

        /// <summary>What stores the project's files.</summary>
        public object StorageManager { get; set; }

        /// <summary>The folder of the project file (null when the project is not stored).</summary>
        public string RootDirectoryPath => string.IsNullOrEmpty(StoragePath) ? null : System.IO.Path.GetDirectoryName(StoragePath);

        /// <summary>Holds the model's read lock until the result is disposed.</summary>
        public IDisposable AcquireModelReadLock()
        {
            _modelLock.EnterReadLock();
            return new ReadLock(_modelLock);
        }

        public void AddObserver(IModelObserver observer) => _observers.Add(observer);

        public void RemoveObserver(IModelObserver observer) => _observers.Remove(observer);

        /// <summary>The project's compile cache.</summary>
        public IPersistentCache GetPersistentCache() => _persistentCache;

        private sealed class ReadLock : IDisposable
        {
            private ReaderWriterLockSlim _lock;

            public ReadLock(ReaderWriterLockSlim modelLock)
            {
                _lock = modelLock;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _lock, null)?.ExitReadLock();
            }
        }

        #endregion

        /// <summary>Stores the setting under its XML element name, replacing any earlier one.</summary>
        public void SetUserSetting(UserSetting setting)
        {
            _userSettings[setting.XmlElementName.LocalName] = setting;
        }

        /// <summary>The definitions (targets) the project file holds.</summary>
        public IList<Definition> Definitions { get; } = new List<Definition>();
    }
}
