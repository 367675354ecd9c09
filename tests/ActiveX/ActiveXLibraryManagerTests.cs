using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.ActiveX
{
    [Collection("Type library registry")]
    public class ActiveXLibraryManagerTests
    {
        /// <summary>
        /// The tests expect these fixed ids in TypeLibraryRegistry.GreeterDescription: two
        /// interfaces and the class.
        /// </summary>
        private static readonly Guid IGreeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000001");
        private static readonly Guid IPolite = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000002");
        private static readonly Guid Greeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-0000000000c1");

        /// <summary>
        /// Each test builds its own host. A host built after a registration sees that registration,
        /// as the 2.0 step below relies on.
        /// </summary>
        private static CompositionHost NewHost() => new CompositionHost(typeof(ActiveXLibraryManager).Assembly);

        [Fact]
        public void FindLibrary_TakesTheNewestVersion_OrTheExactOne_OrTheName()
        {
            Guid library = Guid.NewGuid();
            // Version text is hex, so "1.a" is 1.10. It is newer than both 1.9 and 1.2, whatever
            // the registration order.
            foreach (string version in new[] { "1.9", "1.a", "1.2" })
            {
                TypeLibraryRegistry.RegisterDescription("Versions", version, TypeLibraryRegistry.GreeterDescription, library);
            }
            using (var host = NewHost())
            {
                var manager = host.GetActiveXLibraryManager();
                Assert.Equal((1, 10), (manager.FindLibrary(library).MajorVersion, manager.FindLibrary(library).MinorVersion));
                // With a version given, only that exact version matches, so the unregistered 2.0
                // gives null, as does an unknown guid.
                Assert.Equal("Versions Version 1.9", manager.FindLibrary(library, 1, 9).Name);
                Assert.Null(manager.FindLibrary(library, 2, 0));
                Assert.Null(manager.FindLibrary(Guid.NewGuid()));
                // Lookup by name uses the full "<name> Version <version text>", not the bare
                // registered name.
                Assert.Equal(library, manager.FindLibraryFromName("Versions Version 1.2").TypeLibraryGuid);
                // Every registered version is listed, not only the newest.
                Assert.Equal(3, manager.Libraries.Count(l => l.TypeLibraryGuid == library));
            }
            TypeLibraryRegistry.RegisterDescription("Versions", "2.0", TypeLibraryRegistry.GreeterDescription, library);
            using (var host = NewHost())
            {
                Assert.Equal(2, host.GetActiveXLibraryManager().FindLibrary(library).MajorVersion);
            }
        }

        [Fact]
        public void ClassRefnumType_HasTheClassMembers_AndLeadsBackToItsClass()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            using (var host = NewHost())
            {
                var manager = host.GetActiveXLibraryManager();
                var greeterLibrary = manager.FindLibrary(library);
                // Interfaces come before the class, in the order the description gives them.
                Assert.Equal(new[] { "IGreeter", "IPolite", "Greeter" }, greeterLibrary.ListClasses().Select(c => c.Name));
                var greeterClass = greeterLibrary.FindClass(IGreeter, Greeter);
                Assert.False(greeterClass.IsActiveXInterface);
                Assert.Equal(new[] { "IGreeter", "IPolite" }, greeterClass.Interfaces.Select(i => i.Name));

                NIType type = manager.CreateNITypeForActiveXClass(library, 1, 0, Greeter, IGreeter);
                Assert.True(type.IsActiveXRefnum());
                Assert.Equal("Greeter", type.GetName());
                Assert.Equal((library, 1, 0, Greeter, IGreeter), (type.GetTypeLibraryGuid(), type.GetTypeLibraryMajorVersion(), type.GetTypeLibraryMinorVersion(), type.GetCoClassGuid(), type.GetInterfaceGuid()));
                Assert.Equal("Greeter Library Version 1.0", type.GetTypeLibraryName());
                Assert.Equal("IGreeter", type.GetNameOfFirstInterface());
                Assert.Same(greeterClass, manager.FindActiveXClassForNIType(type));
                // An interface the class does not have gives NIType.Unset, not null or an
                // exception.
                Assert.Equal(NIType.Unset, manager.CreateNITypeForActiveXClass(library, 1, 0, Greeter, Guid.NewGuid()));

                // The default interface's properties are the class's fields; the enum one is marked.
                var fields = type.GetFields().ToList();
                Assert.Equal(new[] { "Name", "Mood", "Friend" }, fields.Select(f => f.GetName()));
                // Only the first two fields are compared here because the third is a refnum,
                // checked below.
                Assert.Equal(new[] { PFTypes.String, PFTypes.Int32 }, fields.Take(2).Select(f => f.GetDataType().GetAttributedType()));
                Assert.Equal(new[] { false, true, false }, fields.Select(ActiveXNITypeHelper.HasEnumTypeAttribute));
                // A property typed by a class of the library is that class's refnum.
                Assert.Equal((Greeter, IGreeter), (fields[2].GetDataType().GetCoClassGuid(), fields[2].GetDataType().GetInterfaceGuid()));

                // Events: the Index parameter comes before the control, which is typed as the class's interface.
                var greeted = type.GetEvents().Single();
                Assert.Equal("Greeted", greeted.GetName());
                Assert.Equal(7, RefnumAttributes.GetRefnumEventCode(greeted));
                // The native event list has no Index parameter, so the manager adds it between
                // Time and CtlRef.
                Assert.Equal(new[] { "Source", "Type", "Time", "Index", "CtlRef", "who" }, greeted.GetParameters().Select(p => p.GetName()));
                // Element 4 is CtlRef.
                Assert.Equal("IGreeter", greeted.GetParameters().ElementAt(4).GetDataType().GetName());
            }
        }

        [Fact]
        public void Methods_TakeParameterZeroAsTheReturnValue_AndEnumsGiveTheirMembers()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            using (var host = NewHost())
            {
                var manager = host.GetActiveXLibraryManager();
                var greeterClass = manager.FindLibrary(library).FindClass(IGreeter, Greeter);
                var methods = greeterClass.CreateMethods(IGreeter).ToList();
                // The native list for Greet starts with "return value", and the manager turns that
                // slot into the return type instead of a parameter.
                Assert.Equal(new[] { "Greet", "Rest" }, methods.Select(m => m.GetName()));
                var greet = methods[0];
                Assert.Equal(PFTypes.String, greet.GetReturnType().GetAttributedType());
                Assert.Equal(PFTypes.Void, methods[1].GetReturnType().GetAttributedType());
                Assert.Equal("Greeter", greet.GetDeclaringType().GetName());
                var parameters = greet.GetParameters().ToList();
                Assert.Equal(new[] { "who", "times", "mood" }, parameters.Select(p => p.GetName()));
                // in gives (Required, NotAllowed), optional inout gives (Optional, Optional), and
                // out gives (NotAllowed, Recommended).
                Assert.Equal(
                    new[] { (NIParameterPassingRule.Required, NIParameterPassingRule.NotAllowed), (NIParameterPassingRule.Optional, NIParameterPassingRule.Optional), (NIParameterPassingRule.NotAllowed, NIParameterPassingRule.Recommended) },
                    parameters.Select(p => (p.GetInputParameterPassingRule(), p.GetOutputParameterPassingRule())));
                Assert.True(ActiveXNITypeHelper.HasEnumTypeAttribute(parameters[2]));

                var parameterEnum = manager.GetEnumInformationForParameter(parameters[2], greet);
                // The enum values 0, 1, 5 are not contiguous, so Values holds the numbers and
                // DisplayValues the names, index for index.
                Assert.Equal(new[] { "Calm", "Glad", "Cross" }, parameterEnum.DisplayValues);
                Assert.Equal(new object[] { 0, 1, 5 }, parameterEnum.Values);
                Assert.Equal(PFTypes.Int32, parameterEnum.UnderlyingTypeOfEnum);

                NIType type = greeterClass.CreateActiveXType(IGreeter);
                // Field 1 is Mood, the property marked as an enum.
                var propertyEnum = manager.GetEnumInformationForProperty(type.GetFields().ElementAt(1), type);
                Assert.Equal(3, propertyEnum.NumberOfEnumMembers);
                Assert.Equal("Cross", propertyEnum.DisplayValues.Last());

                // The polite interface's method returns an enum.
                var bow = manager.CreateMethodsForActiveXClass(greeterClass, IPolite).Single();
                Assert.True(ActiveXNITypeHelper.HasEnumTypeAttribute(bow.GetReturnType()));
            }
        }
    }
}
