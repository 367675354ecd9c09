using System;
using System.Linq;
using NationalInstruments.NativeTarget.Runtime;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.ActiveX
{
    [Collection("Type library registry")]
    public class NativeActiveXLibraryTests
    {
        private static readonly Guid IGreeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000001");
        private static readonly Guid IPolite = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000002");
        private static readonly Guid Greeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-0000000000c1");

        [Fact]
        public void LibraryInformation_ListsInterfacesAndClasses_AndAnUnloadableLibraryIsALoadError()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.2", TypeLibraryRegistry.GreeterDescription);
            // Library information is disposable. The using releases it even when an assertion
            // fails.
            using (var information = NativeActiveXLibrary.Instance.LoadActiveXTypeLibraryInfo(library, 1, 2))
            {
                Assert.Equal(3, information.NumberOfClasses);
                var classes = information.ClassInformationList.ToList();
                Assert.Equal(new[] { "IGreeter", "IPolite", "Greeter" }, classes.Select(c => c.ClassName));
                // LibraryName here is the bare registered name, without the " Version x.y" that
                // the manager adds.
                Assert.All(classes, c => Assert.Equal("Greeter Library", c.LibraryName));
                Assert.All(classes, c => Assert.Equal((library, 1, 2), (c.TypeLibraryGuid, c.MajorVersion, c.MinorVersion)));
                // An interface entry has an empty coclass guid.
                Assert.Equal((IGreeter, Guid.Empty), (classes[0].InterfaceGuid, classes[0].CoClassGuid));
                // A class gives its default interface and every interface it implements.
                Assert.Equal((IGreeter, Greeter), (classes[2].InterfaceGuid, classes[2].CoClassGuid));
                Assert.Equal(new[] { IGreeter, IPolite }, classes[2].ImplementedInterfaces);
            }

            // Not registered; registered without its file; another version of a registered one.
            Assert.Throws<ActiveXTypeLibraryLoadException>(() => NativeActiveXLibrary.Instance.LoadActiveXTypeLibraryInfo(Guid.NewGuid(), 1, 0));
            Guid fileless = Guid.NewGuid();
            TypeLibraryRegistry.Register(fileless, "1.0", "Fileless").AddPath("0", "win32", "/no/such/file.tlb");
            Assert.Throws<ActiveXTypeLibraryLoadException>(() => NativeActiveXLibrary.Instance.LoadActiveXTypeLibraryInfo(fileless, 1, 0));
            // Version 1.2 is registered but 1.0 is asked for, so the version must match exactly.
            Assert.Throws<ActiveXTypeLibraryLoadException>(() => NativeActiveXLibrary.Instance.LoadActiveXTypeLibraryInfo(library, 1, 0));
        }

        [Fact]
        public void TypeInformation_GivesPropertiesMethodsAndEvents_WithTheReturnValueAsParameterZero()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            // A lookup by interface guid gives the interface itself, with an empty coclass guid.
            var greeter = NativeActiveXLibrary.Instance.GetActiveXOmidInfoFromInterfaceGuid(library, 1, 0, IGreeter);
            Assert.Equal(("IGreeter", Guid.Empty), (greeter.ClassName, greeter.CoClassGuid));
            using (var information = NativeActiveXLibrary.Instance.GetActiveXTypeInformation(greeter))
            {
                var properties = information.PropertyInformationList.ToList();
                Assert.Equal(new[] { "Name", "Mood", "Friend" }, properties.Select(p => p.DataName));
                Assert.Equal("whom to greet", properties[0].HelpDescription);
                // Name is read-write (Default), Mood is read-only, and Friend is write-only.
                Assert.Equal(new[] { DataTypes.NIFieldAccessPolicies.Default, DataTypes.NIFieldAccessPolicies.Read, DataTypes.NIFieldAccessPolicies.Write },
                    properties.Select(p => p.ReadWritePolicy).ToArray());
                Assert.Equal(new[] { false, true, false }, properties.Select(p => p.IsPropertyOfEnumType()));

                // The class-typed property is an ActiveX refnum whose class the engine gives back.
                using (var friend = new NativeDataType(properties[2].PropertyTdr, NativeExecutionLibrary.Instance))
                {
                    Assert.Equal(NativeDataLibrary.RefnumFlavor.ActiveX, friend.RefnumFlavor);
                    var friendClass = NativeActiveXLibrary.Instance.GetActiveXOmidInfoFromNativeDataType(friend);
                    Assert.Equal(("Greeter", Greeter, IGreeter), (friendClass.ClassName, friendClass.CoClassGuid, friendClass.InterfaceGuid));
                    Assert.Equal(new[] { IGreeter, IPolite }, friendClass.ImplementedInterfaces);
                    friend.SetTdrToNull();
                }

                var greet = information.MethodInformationList.First();
                Assert.Equal("says hello", greet.HelpDescription);
                var parameters = greet.ParameterInformationList.ToList();
                // The return value is parameter zero and counts as required. Only the optional
                // inout "times" is not required.
                Assert.Equal(new[] { "return value", "who", "times", "mood" }, parameters.Select(p => p.LongName));
                // Mood carries the enum flag as well as its direction.
                Assert.Equal(new[] { ParameterFlags.ParameterOut, ParameterFlags.ParameterIn, ParameterFlags.ParameterInOut, ParameterFlags.ParameterOut | ParameterFlags.ParameterIsEnumType },
                    parameters.Select(p => p.ParameterFlags).ToArray());
                Assert.Equal(new[] { true, true, false, true }, parameters.Select(p => p.Required));
                Assert.Equal(NativeTypeCode.String, new NativeDataType(parameters[0].ParameterTdr, NativeExecutionLibrary.Instance).NativeTypeCode);
                // The void method still has the return-value slot as its single parameter.
                Assert.Single(information.MethodInformationList.Last().ParameterInformationList);

                var greeted = information.EventInformationList.Single();
                // The manager's refnum event code (7 in the manager test) comes from here.
                Assert.Equal(("Greeted", 7, true), (greeted.LongName, greeted.EventCode, greeted.IsFilterEvent));
                // The control an event belongs to comes fourth, before the event's own data.
                Assert.Equal(new[] { "Source", "Type", "Time", "CtlRef", "who" }, greeted.ParameterInformationList.Select(p => p.DataName));

                // This disposes early on purpose. It empties the lists and clears items already
                // taken, like greet, and the using's second Dispose must then do no harm.
                information.Dispose();
                Assert.Empty(information.PropertyInformationList);
                Assert.Null(greet.LongName);
            }
        }
    }
}
