using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This class represents an ActiveX library.
    /// </summary>
    public class ActiveXLibrary
    {
        /// <summary>
        /// Filled on the first ListClasses, FindClass or FindInterface call rather than in the
        /// constructor, so creating a library never opens its type library. Lazy's default mode
        /// runs the loader once across threads. If the loader throws, Lazy caches the exception and
        /// rethrows it on later reads.
        /// </summary>
        private Lazy<IList<ActiveXClass>> _activeXClasses;       

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveXLibrary"/> class.
        /// </summary>
        /// <param name="name">Name of the library.</param>
        /// <param name="path">Path of the library.</param>
        /// <param name="majorVersion">Library major version.</param>
        /// <param name="minorVersion">Library minor version.</param>
        /// <param name="typeLibraryIdentifier">GUID of the library.</param>
        /// <param name="libraryManager">Library manager.</param>
        public ActiveXLibrary(string name, string path, int majorVersion, int minorVersion, Guid typeLibraryIdentifier, ActiveXLibraryManager libraryManager)
        {
            Name = name;
            Path = path;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            TypeLibraryGuid = typeLibraryIdentifier;
            LibraryManager = libraryManager;
            // The loader captures this library and LibraryManager, so the manager must stay usable
            // for as long as the class list may still be requested.
            _activeXClasses = new Lazy<IList<ActiveXClass>>(() => LibraryManager.RetrieveClassListFromLibrary(this));
        }

        /// <summary>
        /// Gets the name of the ActiveX library.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the path of the ActiveX library.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the library major version.
        /// </summary>
        public int MajorVersion { get; }

        /// <summary>
        /// Gets the library minor version.
        /// </summary>
        public int MinorVersion { get; }

        /// <summary>
        /// Gets the ActiveX library's GUID.
        /// </summary>
        public Guid TypeLibraryGuid { get; }

        internal ActiveXLibraryManager LibraryManager { get; }

        /// <summary>
        /// Gets all the library's ActiveX classes.
        /// </summary>
        /// <returns>List of ActiveX classes.</returns>
        public IEnumerable<ActiveXClass> ListClasses()
        {
            return _activeXClasses.Value;
        }

        /// <summary>
        /// Gets an ActiveX class of the library, given its GUID.
        /// </summary>
        /// <param name="interfaceIdentifier">GUID of the interface implemented by the given ActiveX class.</param>
        /// <param name="classIdentifier">GUID of the ActiveX class.</param>
        /// <returns>ActiveX class corresponding to the given GUID.</returns>
        public ActiveXClass FindClass(Guid interfaceIdentifier, Guid classIdentifier)
        {
            // An empty coclass GUID means the caller wants a bare interface, not a coclass.
            if (classIdentifier == Guid.Empty)
            {
                //Need to find ActiveX interface
                return FindInterface(interfaceIdentifier);
            }

            // Both GUIDs must match. Returns null when no coclass in the list has this GUID and
            // implements the interface.
            return _activeXClasses.Value.FirstOrDefault(x =>  x.CoClassGuid == classIdentifier && x.DoesClassImplementGivenInterface(interfaceIdentifier));
        }

        /// <summary>
        /// Gets an ActiveX interface of the library, given its GUID.
        /// </summary>
        /// <param name="interfaceIdentifier">GUID of the ActiveX interface.</param>
        /// <returns>ActiveX interface corresponding to the given GUID.</returns>
        public ActiveXClass FindInterface(Guid interfaceIdentifier)
        {
            // Interface entries are the ones with an empty coclass GUID, so a coclass reporting
            // the same interface GUID is never returned here.
            return _activeXClasses.Value.FirstOrDefault(x => x.InterfaceGuid == interfaceIdentifier && x.CoClassGuid == Guid.Empty);
        }
    }
}
