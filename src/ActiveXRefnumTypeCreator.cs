/*
 * Builds NIType descriptions of an ActiveX object from native type information: a reference class
 * carrying fields for properties, function names for methods and events, plus standalone function
 * types for each method. The constructors fix the omid info and the interface guid to expose.
 * CreateActiveXType builds the class through CreateRefnumBuilder, which caches one builder per
 * omid info. GetNITypeBuilderFromTdrPointer turns each native type record into a builder,
 * recursing into CreateRefnumBuilder for ActiveX refnums and handing other types to NativeMarshal.
 * Type information objects fetched from NativeActiveXLibrary are disposed by using blocks once
 * their members have been read.
 */
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// One instance is tied to a single omid info and interface guid, and its builder cache lives
    /// as long as the instance.
    /// </summary>
    internal class ActiveXRefnumTypeCreator
    {
        /// <summary>
        /// Converts every non-ActiveX native type met in properties, parameters and events into an
        /// NIType.
        /// </summary>
        private NativeMarshal _marshaler;
        private readonly ActiveXOmidInfo _activeXOmidInfo;
        /// <summary>
        /// Used only for the top-level type; nested ActiveX references pass Guid.Empty and fall
        /// back to their own omid's interface guid.
        /// </summary>
        private readonly Guid _activeXInterfaceTypeToExpose;

        /// <summary>
        /// Resolves the omid info from the native data type, then exposes that omid's own
        /// InterfaceGuid through the second constructor.
        /// </summary>
        public ActiveXRefnumTypeCreator(NativeDataType nativeDataType, IJsonTypeSerialization serializer)
            : this(NativeActiveXLibrary.Instance.GetActiveXOmidInfoFromNativeDataType(nativeDataType), serializer)
        {
        }

        /// <summary>
        /// Chains to the three-argument constructor with the omid's default interface guid.
        /// </summary>
        public ActiveXRefnumTypeCreator(ActiveXOmidInfo info, IJsonTypeSerialization serializer)
            : this(info, info.InterfaceGuid, serializer)
        {
        }

        public ActiveXRefnumTypeCreator(ActiveXOmidInfo info, Guid interfaceInfo, IJsonTypeSerialization serializer)
        {
            _activeXOmidInfo = info;
            _activeXInterfaceTypeToExpose = interfaceInfo;
            // The marshaler is bound to the execution library, while
            // GetNITypeBuilderFromTdrPointer wraps type records with the compiler library
            // instance.
            _marshaler = new NativeMarshal((NativeDataLibrary)NativeExecutionLibrary.Instance, serializer);
        }

        /// <summary>
        /// Keyed by omid info alone, so a later lookup of the same omid returns the first builder
        /// whatever interface guid is then requested.
        /// </summary>
        private readonly Dictionary<ActiveXOmidInfo, NITypeBuilder> _typeCache = new Dictionary<ActiveXOmidInfo, NITypeBuilder>();

        /// <summary>
        /// Creates an ActiveX NIType for the the ActiveX control diagram constant.
        /// </summary>
        public NIType CreateActiveXType()
        {
            // Repeated calls reuse the cached class builder and only call CreateType again.
            return CreateRefnumBuilder(_activeXOmidInfo, _activeXInterfaceTypeToExpose).CreateType();
        }

        /// <summary>
        /// Creates an NITypes for each of the methods and properties for the ActiveXcontrol diagram constant.
        /// </summary>
        public IList<NIType> CreateActiveXMethodTypes(NIType declaringType)
        {
            // The type information is disposed when the loop ends, so each method's function type
            // must be fully built inside it.
            using (ActiveXTypeInformation activeXTypeInformation = NativeActiveXLibrary.Instance.GetActiveXTypeInformation(_activeXOmidInfo))
            {
                List<NIType> nITypeList = new List<NIType>();
                foreach (MethodInformation methodStruct in activeXTypeInformation.MethodInformationList)
                {
                    // These builders are separate from the name-only functions that
                    // AddMethodNamesToClassType defines on the class.
                    NIFunctionBuilder functionBuilder = PFTypes.Factory.DefineFunction(methodStruct.LongName);
                    CreateActiveXMethod(methodStruct, functionBuilder);
                    // The caller chooses the declaring type, usually the type returned by
                    // CreateActiveXType.
                    functionBuilder.SetDeclaringType(declaringType);
                    nITypeList.Add(functionBuilder.CreateType());
                }
                return nITypeList;
            }
        }

        private NITypeBuilder CreateRefnumBuilder(ActiveXOmidInfo omidInfo)
        {
            // Guid.Empty tells the two-argument overload to expose the omid's own interface guid.
            return CreateRefnumBuilder(omidInfo, Guid.Empty);
        }

        private NITypeBuilder CreateRefnumBuilder(ActiveXOmidInfo omidInfo, Guid activeXInterfaceTypeToExpose)
        {
            NITypeBuilder nITypeBuilder;

            // A cache hit returns the builder as it stands, even if its members are still being
            // filled further up the call stack.
            if (!_typeCache.TryGetValue(omidInfo, out nITypeBuilder))
            {
                NIClassBuilder classBuilder = PFTypes.Factory.DefineReferenceClass(omidInfo.ClassName);
                // For example, the top-level call passes _activeXInterfaceTypeToExpose, which wins
                // when non-empty, while a nested refnum passes Guid.Empty and gets
                // omidInfo.InterfaceGuid.
                Guid interfaceGuid = activeXInterfaceTypeToExpose == Guid.Empty ? omidInfo.InterfaceGuid : activeXInterfaceTypeToExpose;
                ActiveXNITypeHelper.AddActiveXRefnumAttributes(classBuilder, omidInfo.LibraryName, omidInfo.TypeLibraryGuid,
                                                                omidInfo.MajorVersion, omidInfo.MinorVersion, interfaceGuid, omidInfo.CoClassGuid);
                // Cached before members are added so a property or parameter that refers back to
                // this same class finds this builder instead of recursing without end.
                _typeCache[omidInfo] = classBuilder;
                // The interface must be attached first, because CreateEvents reads
                // classBuilder.InterfaceBuilders to type the control reference parameter.
                using (ActiveXTypeInformation iface = AddImplementingInterface(omidInfo, interfaceGuid, classBuilder))
                {
                    CreateProperties(classBuilder, iface);
                    AddMethodNamesToClassType(classBuilder, iface);
                    CreateEvents(classBuilder, iface);
                }
                nITypeBuilder = classBuilder;
            }
            return nITypeBuilder;
        }

        private ActiveXTypeInformation AddImplementingInterface(ActiveXOmidInfo omidInfo, Guid interfaceGuid, NIClassBuilder classBuilder)
        {
            ActiveXTypeInformation activeXTypeInformation;
            // A coclass takes its members from the interface: the interface becomes its own cached
            // reference class, and the coclass is marked as implementing it.
            if (omidInfo.CoClassGuid != Guid.Empty)
            {
                // If the type defines a coclass, add the reverse implements interface relationship
                ActiveXOmidInfo interfaceOmid = NativeActiveXLibrary.Instance.GetActiveXOmidInfoFromInterfaceGuid(omidInfo.TypeLibraryGuid,
                                                                                                                  omidInfo.MajorVersion,
                                                                                                                  omidInfo.MinorVersion,
                                                                                                                  interfaceGuid);
                // Recursion through the cache; the interface omid gets its own builder entry,
                // separate from the coclass entry.
                NITypeBuilder interfaceBuilder = CreateRefnumBuilder(interfaceOmid);
                classBuilder.DefineImplementedInterfaceFromExisting((NIClassBuilder)interfaceBuilder);
                activeXTypeInformation = NativeActiveXLibrary.Instance.GetActiveXTypeInformation(interfaceOmid);
            }
            else
            {
                // If the class has no coclass, just provide the ActiveXTypeInformation object for the original OmidInfo class
                activeXTypeInformation = NativeActiveXLibrary.Instance.GetActiveXTypeInformation(omidInfo);
            }
            // The caller owns the returned object and disposes it.
            return activeXTypeInformation;
        }

        private void CreateProperties(NIClassBuilder classBuilder, ActiveXTypeInformation activeXTypeInformation)
        {
            foreach (PropertyInformation propertyStruct in activeXTypeInformation.PropertyInformationList)
            {
                // A property whose type is itself an ActiveX refnum becomes another cached
                // reference class.
                NITypeBuilder propertyType = GetNITypeBuilderFromTdrPointer(propertyStruct.PropertyTdr);
                NIFieldBuilder fieldBuilder = classBuilder.DefineField(propertyType, propertyStruct.DataName, propertyStruct.ReadWritePolicy);
                if (MarshalingHelper.IsPropertyOfEnumType(propertyStruct))
                {
                    ActiveXNITypeHelper.AddEnumTypeAttribute(fieldBuilder);
                }
            }
        }

        private void AddMethodNamesToClassType(NIClassBuilder classBuilder, ActiveXTypeInformation activeXTypeInformation)
        {
            foreach (MethodInformation methodStruct in activeXTypeInformation.MethodInformationList)
            {
                // Only names are registered on the class here; full signatures come from
                // CreateActiveXMethodTypes.
                PFTypes.Factory.DefineFunction(methodStruct.LongName, classBuilder);
            }
        }

        private void CreateActiveXMethod(MethodInformation methodInformation, NIFunctionBuilder functionBuilder)
        {
            // The first entry in a method's parameter list describes the return value, and later
            // entries are the real parameters.
            int parameterIndex = 0;
            foreach (ParameterInformation parameterStruct in methodInformation.ParameterInformationList)
            {
                NITypeBuilder parameterType = GetNITypeBuilderFromTdrPointer(parameterStruct.ParameterTdr);
                if (parameterIndex == 0)
                {
                    NITypeBuilder typeBuilder = parameterType;
                    if (MarshalingHelper.IsParameterOfEnumType(parameterStruct))
                    {
                        // For an enum return, the attribute goes on a new attributed builder made
                        // from the created type, not on the builder returned for the parameter
                        // type.
                        typeBuilder = parameterType.CreateType().DefineAttributed();
                        ActiveXNITypeHelper.AddEnumTypeAttribute(typeBuilder);
                    }
                    functionBuilder.SetReturnTypeBuilder(typeBuilder);
                }
                else
                {
                    NIParameterPassingRule outputPassingRule, inputPassingRule;
                    // Turns the parameter's direction and Required flag into passing rules for the
                    // input and output sides.
                    GetParameterPassingRules(parameterStruct, out inputPassingRule, out outputPassingRule);
                    NIParameterBuilder parameterBuilder = functionBuilder.DefineParameter(parameterType, parameterStruct.LongName, inputPassingRule, outputPassingRule);
                    if (MarshalingHelper.IsParameterOfEnumType(parameterStruct))
                    {
                        ActiveXNITypeHelper.AddEnumTypeAttribute(parameterBuilder);
                    }
                }
                parameterIndex++;
            }
        }

        private void CreateEvents(NIClassBuilder classBuilder, ActiveXTypeInformation activeXTypeInformation)
        {
            foreach (EventInformation eventStruct in activeXTypeInformation.EventInformationList)
            {
                NIEventBuilder eventBuilder = classBuilder.DefineEvent(eventStruct.LongName, NIAccessScope.Public);
                // The event code is cast to uint when it is stored as a refnum attribute.
                RefnumAttributes.AddRefnumEventCode(eventBuilder, (uint)eventStruct.EventCode);
                eventBuilder.AddAttribute("NI_FilterEvent", eventStruct.IsFilterEvent, true);
                int parameterIndex = 0;
                foreach (ParameterInformation parameterStruct in eventStruct.ParameterInformationList)
                {
                    NITypeBuilder parameterType;
                    // Only the fourth parameter, when named CtlRef, is swapped for the control's
                    // type; every other parameter keeps its marshaled type.
                    if (IsActiveXInterfaceTypeParameter(parameterStruct, parameterIndex))
                    {
                        // The ActiveXCtlRef parameter is the control to which the event belongs.
                        // Event clusters can have multiple ActiveXEvents, each one with a separate
                        // event code, so a UInt32 Index parameter is defined ahead of it to
                        // distinguish them, and the ActiveXCtlRef is typed as the control's interface.
                        eventBuilder.DefineParameter(PFTypes.UInt32.DefineAttributed(), "Index", NIParameterPassingRule.NotAllowed, NIParameterPassingRule.Optional);
                        // Uses the first implemented interface when AddImplementingInterface added
                        // one (the coclass case), otherwise the class itself.
                        parameterType = classBuilder.InterfaceBuilders.Any() ? classBuilder.InterfaceBuilders.First() : classBuilder;
                    }
                    else
                    {
                        parameterType = GetNITypeBuilderFromTdrPointer(parameterStruct.ParameterTdr);
                    }
                    NIParameterPassingRule outputPassingRule, inputPassingRule;
                    GetParameterPassingRules(parameterStruct, out inputPassingRule, out outputPassingRule);
                    eventBuilder.DefineParameter(parameterType, parameterStruct.LongName, inputPassingRule, outputPassingRule);
                    parameterIndex++;
                }
            }
        }

        private static bool IsActiveXInterfaceTypeParameter(ParameterInformation parameterStruct, int parameterIndex)
        {
            // The name must match CtlRef exactly, using ordinal, case-sensitive comparison, and
            // the position is zero-based, so 3 is the fourth parameter.
            return parameterStruct.DataName.Equals("CtlRef") && parameterIndex == 3;
        }

        /// <summary>
        /// Gets the parameter passing rules given the parameter (for an ActiveX reference control)
        /// </summary>
        private static void GetParameterPassingRules(ParameterInformation parameter, out NIParameterPassingRule inputPassingRule, out NIParameterPassingRule outputPassingRule)
        {
            // Both sides start as NotAllowed, so a parameter with no recognised direction keeps
            // both rules NotAllowed after the error is logged.
            inputPassingRule = NIParameterPassingRule.NotAllowed;
            outputPassingRule = NIParameterPassingRule.NotAllowed;
            if (MarshalingHelper.IsInputOutputParameter(parameter))
            {
                // Example: a required in/out parameter gets Required input and Recommended output,
                // while an optional one gets Optional on both sides.
                inputPassingRule = parameter.Required ? NIParameterPassingRule.Required : NIParameterPassingRule.Optional;
                outputPassingRule = parameter.Required ? NIParameterPassingRule.Recommended : NIParameterPassingRule.Optional;
            }
            else if (MarshalingHelper.IsInputParameter(parameter))
            {
                inputPassingRule = parameter.Required ? NIParameterPassingRule.Required : NIParameterPassingRule.Optional;
            }
            else if (MarshalingHelper.IsOutputParameter(parameter))
            {
                outputPassingRule = parameter.Required ? NIParameterPassingRule.Recommended : NIParameterPassingRule.Optional;
            }
            else
            {
                // Logs without throwing, so the parameter is still defined with both rules
                // NotAllowed.
                Log.ReportErrorInternal(3412649431, "Invalid parameter direction.".NotLocalized());
            }
        }

        private NITypeBuilder GetNITypeBuilderFromTdrPointer(TdrPointer tdrPointer)
        {
            NITypeBuilder returnBuilder;
            try
            {
                NativeDataType nativeDataType = new NativeDataType(tdrPointer, (NativeDataLibrary)Compiler.NativeCompilerLibrary.Instance);
                // Only ActiveX-flavored refnums take the class-building path; refnums of other
                // flavors go to the marshaler like any other type.
                if (nativeDataType.NativeTypeCode == NativeTypeCode.Refnum && nativeDataType.RefnumFlavor == NativeDataLibrary.RefnumFlavor.ActiveX)
                {
                    // Check for and handle the ActiveX case, where we need to construct a new NIType.
                    returnBuilder = CreateRefnumBuilder(NativeActiveXLibrary.Instance.GetActiveXOmidInfoFromNativeDataType(nativeDataType));
                }
                else
                {
                    // Otherwise, let the Marhsaler do its thing.
                    returnBuilder = _marshaler.GetNIType(nativeDataType).DefineAttributed();
                }
                // Runs only after a builder was obtained; if anything above throws, this step is
                // skipped.
                nativeDataType.SetTdrToNull();
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3856375334, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                // The exception is logged and rethrown with its original stack; exceptions the
                // helper declines to catch pass through unlogged.
                throw;
            }
            return returnBuilder;
        }
    }
}
