/*
 * Models one ActiveX type from a library, either a creatable coclass or a bare interface, and
 * hands out NIType descriptions of it on demand. Building types and method lists is passed to the
 * library's manager and cached per interface GUID, so later requests for the same interface reuse
 * the first result. Interfaces resolves the listed GUIDs through the library lazily, on first
 * access rather than during construction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget
{
    public class ActiveXClass
    {
        public string Name { get; }
        public Guid InterfaceGuid { get; }
        public Guid CoClassGuid { get; }
        public ActiveXLibrary Library { get; }
        public IEnumerable<ActiveXClass> Interfaces => _interfaceList.Value;
        /// <summary>
        /// An empty coclass GUID marks the instance as a plain interface rather than a class that
        /// can be created.
        /// </summary>
        public bool IsActiveXInterface => CoClassGuid == Guid.Empty;

        private readonly IEnumerable<Guid> _listOfInterfaceGuids;
        private readonly Lazy<IEnumerable<ActiveXClass>> _interfaceList;
        /// <summary>
        /// Per-interface caches keyed by GUID. The Lazy wrappers let the library manager build each
        /// entry at most once even when two threads race in GetOrAdd, because only the Lazy that
        /// ends up stored is ever evaluated.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Lazy<NIType>> _interfaceGuidNITypeDictionary;
        private readonly ConcurrentDictionary<Guid, Lazy<IEnumerable<NIType>>> _interfaceGuidMethodsListDictionary;

        public ActiveXClass(string name, Guid interfaceIdentifier, Guid classIdentifier, ActiveXLibrary library, IList<Guid> listOfInterfaceGuids)
        {
            Name = name;
            InterfaceGuid = interfaceIdentifier;
            CoClassGuid = classIdentifier;
            Library = library;
            _interfaceGuidNITypeDictionary = new ConcurrentDictionary<Guid, Lazy<NIType>>();
            _interfaceGuidMethodsListDictionary = new ConcurrentDictionary<Guid, Lazy<IEnumerable<NIType>>>();
            // The lambda reads _listOfInterfaceGuids only when the Lazy is evaluated, after the
            // constructor has assigned it, so the assignment order here is harmless. The Select is
            // deferred, so each enumeration calls FindInterface again. A listed GUID that is not one of
            // the library's interfaces is left out.
            _interfaceList = new Lazy<IEnumerable<ActiveXClass>>(() => _listOfInterfaceGuids.Select(interfaceGuid => Library.FindInterface(interfaceGuid)).Where(x => x != null));
            _listOfInterfaceGuids = listOfInterfaceGuids;
        }

        public NIType CreateActiveXType(Guid interfaceIdentifier)
        {
            return CreateNIType(interfaceIdentifier);
        }

        public IEnumerable<NIType> CreateMethods(Guid interfaceIdentifier)
        {
            return CreateActiveXMethods(interfaceIdentifier);
        }

        /// <summary>
        /// Checks the raw GUID list given to the constructor, so it can return true for a GUID that
        /// Interfaces leaves out because the library could not resolve it.
        /// </summary>
        public bool DoesClassImplementGivenInterface(Guid interfaceIdentifier)
        {
            return _listOfInterfaceGuids.Contains(interfaceIdentifier);
        }

        /// <summary>
        /// Searches only the resolved interfaces and returns null when none has the requested GUID.
        /// </summary>
        public ActiveXClass FindActiveXInterface(Guid interfaceIdentifierToExpose)
        {
            return Interfaces.FirstOrDefault(x => x.InterfaceGuid == interfaceIdentifierToExpose);
        }

        private NIType CreateNIType(Guid interfaceIdentifier)
        {
            // Guid.Empty means this class's own interface, so CreateActiveXType(Guid.Empty) and
            // CreateActiveXType(InterfaceGuid) share one cache entry and one NIType.
            interfaceIdentifier = interfaceIdentifier == Guid.Empty ? this.InterfaceGuid : interfaceIdentifier;
            // This overload allocates a new Lazy on every call, but only the first one stored is
            // evaluated; later ones are discarded without running the factory.
            return _interfaceGuidNITypeDictionary.GetOrAdd(interfaceIdentifier,
                new Lazy<NIType>(() => Library.LibraryManager.CreateNITypeForActiveXClass(this, interfaceIdentifier))).Value;
        }

        private IEnumerable<NIType> CreateActiveXMethods(Guid interfaceIdentifier)
        {
            interfaceIdentifier = interfaceIdentifier == Guid.Empty ? this.InterfaceGuid : interfaceIdentifier;
            // The factory overload creates a Lazy only when the key is absent; the method list is
            // built by the library manager on the first .Value and returned from the cache
            // afterwards.
            return _interfaceGuidMethodsListDictionary.GetOrAdd(interfaceIdentifier, _ => new Lazy<IEnumerable<NIType>>(() => Library.LibraryManager.CreateMethodsForActiveXClass(this, interfaceIdentifier))).Value;
        }
    }
}
