using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataTypes.ValueConverters;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// This is a class used to obtain information about registered ActiveX libraries and to generate refnums for ActiveX classes.
    /// </summary>
    [Export(typeof(ActiveXLibraryManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ActiveXLibraryManager
    {
        /// <summary>
        /// With the shared creation policy there is one manager per container. This list is
        /// enumerated once, on first use, so type libraries registered afterwards are not seen by
        /// this instance.
        /// </summary>
        private Lazy<IList<ActiveXLibrary>> _libraries;

        /// <summary>
        /// Initializes an instance of the <see cref="ActiveXLibraryManager" /> class.
        /// </summary>
        public ActiveXLibraryManager()
        {
            // Deferred so that composing the part does not enumerate the installed type libraries.
            _libraries = new Lazy<IList<ActiveXLibrary>>(RetrieveAllRegisteredTypeLibraries);
        }
        /// <summary>
        /// Gets the MEFX composition host containing this plugin.
        /// </summary>
        [Import]
        public ICompositionHost Host
        {
            // Set by MEF after construction. Members that reach JsonTypeSerialization need it to
            // have been imported first.
            get;
            set;
        }

        /// <summary>
        /// Resolved from the host on every access rather than cached.
        /// </summary>
        private IJsonTypeSerialization JsonTypeSerialization => Host.GetSharedExportedValue<IJsonTypeSerialization>();

        /// <summary>
        /// Gets all installed ActiveX libraries.
        /// </summary>
        public IEnumerable<ActiveXLibrary> Libraries
        {
            get { return _libraries.Value; }
        }

        private NIType CreateNITypeForGivenActiveXClass(ActiveXClass activeXClass, Guid exposedInterfaceGuid, IJsonTypeSerialization serializer)
        {
            // Exceptions accepted by ShouldExceptionBeCaught are logged and then rethrown
            // unchanged, so callers still see them. Other exceptions pass through without logging.
            try
            {
                var activeXOmidInfo = CreateActiveXOmidInfo(activeXClass);
                var activeXCreator = new ActiveXRefnumTypeCreator(activeXOmidInfo, exposedInterfaceGuid, serializer);
                return activeXCreator.CreateActiveXType();
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportErrorInternal(1815390943, e, LocalizationHelpers.NotLocalized("Error while creating NIType for the ActiveX class."));
                throw;
            }
        }

        private IEnumerable<NIType> CreateMethodsForActiveXClass(ActiveXClass activeXClass, Guid interfaceIdentifierToExpose, IJsonTypeSerialization serializer)
        {
            try
            {
                // For a coclass, the description given to the creator names the implemented
                // interface found by its GUID. The type passed below is still built from the
                // coclass itself. An interface entry is used as it is.
                var activeXOmidInfo = CreateActiveXOmidInfo(activeXClass.IsActiveXInterface ? activeXClass : activeXClass.FindActiveXInterface(interfaceIdentifierToExpose));
                var activeXCreator = new ActiveXRefnumTypeCreator(activeXOmidInfo, serializer);
                return activeXCreator.CreateActiveXMethodTypes(activeXClass.CreateActiveXType(interfaceIdentifierToExpose));
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportErrorInternal(1645503419, e, LocalizationHelpers.NotLocalized("Error while creating NITypes for the ActiveX class methods."));
                throw;
            }
        }

        /// <summary>
        /// Copies identity and version data only. ImplementedInterfaces is not set here, unlike the
        /// builder in ActiveXLibraryManagerExtensions, which fills it.
        /// </summary>
        private static ActiveXOmidInfo CreateActiveXOmidInfo(ActiveXClass activeXClass)
        {
            return new ActiveXOmidInfo
            {
                ClassName = activeXClass.Name,
                CoClassGuid = activeXClass.CoClassGuid,
                InterfaceGuid = activeXClass.InterfaceGuid,
                LibraryName = activeXClass.Library.Name,
                MajorVersion = activeXClass.Library.MajorVersion,
                MinorVersion = activeXClass.Library.MinorVersion,
                TypeLibraryGuid = activeXClass.Library.TypeLibraryGuid,
            };
        }

        private List<ActiveXLibrary> RetrieveAllRegisteredTypeLibraries()
        {
            var libraries = new List<ActiveXLibrary>();

            // One ActiveXLibrary per installed entry. Several versions of one library GUID can
            // appear as separate entries, which is why the FindLibrary overloads filter and sort
            // by version.
            foreach (var library in NativeActiveXLibrary.Instance.ActiveXTypeLibrariesInfo.ListOfInstalledTypeLibraries)
            {
                libraries.Add(new ActiveXLibrary(library.LibraryName, library.FilePath, library.MajorVersion, library.MinorVersion, library.TypeLibraryGuid, this));
            }
            return libraries;
        }

        internal List<ActiveXClass> RetrieveClassListFromLibrary(ActiveXLibrary library)
        {
            List<ActiveXClass> activeXClasses = new List<ActiveXClass>();

            // The handler is disposed at the end of this block. ToList below therefore copies each
            // class's interface list while the handler is still open.
            using (var infoHandler = NativeActiveXLibrary.Instance.LoadActiveXTypeLibraryInfo(library.TypeLibraryGuid, library.MajorVersion, library.MinorVersion))
            {
                foreach (var classInformation in infoHandler.ClassInformationList)
                {
                    activeXClasses.Add(new ActiveXClass(classInformation.ClassName, classInformation.InterfaceGuid, classInformation.CoClassGuid, library, classInformation.ImplementedInterfaces.ToList()));
                }
            }

            return activeXClasses;
        }
        
        /// <summary>
        /// Gets an ActiveX library with a specific GUID.
        /// </summary>
        /// <param name="typeLibraryIdentifier">GUID of the library.</param>
        /// <returns>The ActiveX library.</returns>
        public ActiveXLibrary FindLibrary(Guid typeLibraryIdentifier)
        {
            // Picks the newest version. Majors are compared first, then minors, both as integers,
            // so 2.0 beats 1.12 and 1.12 beats 1.9. Returns null when no library has the GUID.
            return Libraries.Where(x => x.TypeLibraryGuid == typeLibraryIdentifier)
                                         .OrderByDescending(x => x.MajorVersion)
                                         .ThenByDescending(x => x.MinorVersion)
                                         .FirstOrDefault();
        }

        /// <summary>
        /// Gets an ActiveX library with a specific GUID and version number.
        /// </summary>
        /// <param name="typeLibraryIdentifier">GUID of the library.</param>
        /// <param name="majorVersion">Major version of library.</param>
        /// <param name="minorVersion">Minor version of library.</param>
        /// <returns>The ActiveX library.</returns>
        public ActiveXLibrary FindLibrary(Guid typeLibraryIdentifier, int majorVersion, int minorVersion)
        {
            // Exact match only; there is no fallback to another installed version.
            return Libraries.FirstOrDefault(x => x.TypeLibraryGuid == typeLibraryIdentifier && x.MajorVersion == majorVersion && x.MinorVersion == minorVersion);
        }

        /// <summary>
        /// Creates an ActiveX refnum type given the type library GUID, the coclass GUID and the interface GUID implemented by the coclass.
        /// </summary>
        /// <param name="activeXType">ActiveXClass object</param>
        /// <param name="interfaceIdentifierToExpose">GUID of the interface implemented by the coclass.</param>
        /// <returns>The ActiveX Refnum type. Unset if the refnum could not be generated.</returns>
        public NIType CreateNITypeForActiveXClass(ActiveXClass activeXType, Guid interfaceIdentifierToExpose)
        {
            return CreateNITypeForGivenActiveXClass(activeXType, interfaceIdentifierToExpose, JsonTypeSerialization);
        }

        /// <summary>
        /// Creates an ActiveX Refnum type with exposed methods, given the type library GUID, the coclass GUID and the interface GUID implemented by the coclass.
        /// </summary>
        /// <param name="activeXClass">ActiveX refnum type.</param>
        /// <param name="interfaceIdentifierToExpose">GUID of the interface whose exposed methods will be populated.</param>
        /// <returns>Enumeration of NITypes, representing methods.</returns>
        public IEnumerable<NIType> CreateMethodsForActiveXClass(ActiveXClass activeXClass, Guid interfaceIdentifierToExpose)
        {
            return CreateMethodsForActiveXClass(activeXClass, interfaceIdentifierToExpose, JsonTypeSerialization);
        }

        /// <summary>
        /// Gets an ActiveX library with specific name.
        /// </summary>
        /// <param name="libraryName">Name of the library.</param>
        /// <returns>The ActiveX library.</returns>
        public ActiveXLibrary FindLibraryFromName(string libraryName)
        {
            // string.Equals(string) is ordinal and case-sensitive. If several versions share a
            // name, the first one in enumeration order wins.
            return Libraries.FirstOrDefault( library => library.Name.Equals(libraryName));
        }
    }
}
