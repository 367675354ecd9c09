using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Compiler;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>Compiling classes and typedefs given in the start's class files through the plug-in as the host composes it.</summary>
    public class CompileClassTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own folder and host, and
        /// Dispose removes them.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j3-" + Guid.NewGuid().ToString("N"));
        private readonly PluginHost _host = new PluginHost(typeof(NativeTargetCompiler).Assembly);

        public CompileClassTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "Shape.gcls"), "field name string \"shape\"\nfield sides i32 4\n");
            File.WriteAllText(Path.Combine(_folder, "Area.vi"), "control side dbl 0\nindicator area dbl 1\nprim times Multiply\nwire side times.X times.Y\nwire times.2 area\n");
            File.WriteAllText(Path.Combine(_folder, "Square.gcls"), "parent Shape.gcls\nfield side dbl 2.5\nmember Area.vi\n");
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// This overwrites any file of that name, so a test may redefine Square.gcls for itself.
        /// </summary>
        private ClassFile Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(_folder, name), text);
            return ClassFile.Read(Path.Combine(_folder, name));
        }

        /// <summary>
        /// Gives a separate mapping, so a test can change entries without changing the signature's
        /// own.
        /// </summary>
        private static ClassRuntimeNameMapping Mapping(CompileSignature signature)
        {
            var mapping = new ClassRuntimeNameMapping();
            ((ISignatureWithClassRuntimeNameMapping)signature).SignatureClassRuntimeNameMapping.CopyMappingsTo(mapping);
            return mapping;
        }

        [Fact]
        public void NamesWithMarkupCharacters_AreEscapedInTheClassXml()
        {
            File.WriteAllText(Path.Combine(_folder, "Get&Set.vi"), "indicator y dbl 0\n");
            Write("R&D.gcls", "field x dbl 1.5\nmember Get&Set.vi\n");
            // Kid's parent R&D is compiled first, so results[0] is R&D.
            var results = CompileClassCommand.Compile(_host, Write("Kid.gcls", "parent R&D.gcls\n"));

            // XDocument.Parse fails on an unescaped '&', so parsing at all shows the names were
            // escaped. Reading them back unescapes them.
            var items = XDocument.Parse(results[0].ClassData).Descendants("Item").Select(i => (string)i.Attribute("Name"));
            Assert.Equal(new[] { "R&D.ctl", "Get&Set.gvi" }, items);
            Assert.Equal("Application::R&D.gcls", XDocument.Parse(results[1].ClassData).Descendants("Property").Last().Value);
        }

        [Fact]
        public void ClassWithParentAndMember_CompilesParentFirst_TheEngineKeepsItsDataAndTheMemberKnowsItsClass()
        {
            var results = CompileClassCommand.Compile(_host, ClassFile.Read(Path.Combine(_folder, "Square.gcls")));

            // The parent comes first, then the class, then its members. A member's runtime name is
            // the class's runtime name, a backslash, and the member with .gvi.
            Assert.Equal(new[] { "Application::Shape.gcls", "Application::Square.gcls", "Application::Square.gcls\\Area.gvi" }, results.Select(r => r.SpecAndQName.RuntimeName));
            Assert.All(results, r => Assert.True(r.Succeeded, r.Failure));
            var square = results[1];
            Assert.IsType<NativeTypeBuiltPackage>(square.Package);
            // Class data holds only the class's own field, side, not the parent's, followed by its
            // default value text.
            Assert.Contains("{\"kind\":\"Cluster\",\"fields\":[{\"name\":\"side\",\"type\":{\"kind\":\"Double\"}}]}\ndefault: AAAAAAAABEA=", square.ClassData);
            Assert.Contains("<Item Name=\"Area.gvi\" Type=\"VI\">", square.ClassData);
            Assert.Contains("<Property Name=\"NI.LVClass.ParentClassNameNCG\" Type=\"Str\">Application::Shape.gcls</Property>", square.ClassData);
            var signature = Assert.IsType<NativeTypeCompileSignature>(square.Signature);
            Assert.Equal("Application::Shape.gcls", signature.DynamicApiInformation.Parent.RuntimeName);
            // AncestorsFirst puts Shape before Square.
            Assert.Equal(new[] { "Shape.gcls -> Application::Shape.gcls", "Square.gcls -> Application::Square.gcls" }, square.RuntimeNames(square.Type.AncestorsFirst()));
            Assert.IsType<NativeVIBuiltPackage>(results[2].Package);
            Assert.Equal("Application::Square.gcls", results[2].DeclaringClass);
        }

        [Fact]
        public void MemberWithItsClassAsInput_IsADynamicApiMethod_AndOneWithout_IsStatic()
        {
            // Grow takes a Square as input, so it becomes a dynamic API. Area takes none, so it
            // stays static.
            File.WriteAllText(Path.Combine(_folder, "Grow.vi"), "control self class<Square.gcls> 0\nindicator shape class<Shape.gcls> 1\nwire self shape\n");

            var results = CompileClassCommand.Compile(_host, Write("Square.gcls", "parent Shape.gcls\nmember Area.vi\nmember Grow.vi\n"));

            Assert.All(results, r => Assert.True(r.Succeeded, r.Failure));
            var square = results[1];
            var methods = Assert.IsType<NativeTypeCompileSignature>(square.Signature).DynamicApiInformation.DynamicApis.Select(a => a.RuntimeName);
            Assert.Equal(new[] { "Application::Square.gcls\\Grow.gvi\\<DynamicApi>" }, methods);
            // The lazy match pairs each item name with the next IsStaticMethod value, so each item
            // takes its own flag.
            var isStatic = Regex.Matches(square.ClassData, "Name=\"(\\w+\\.gvi)\"[\\s\\S]*?IsStaticMethod\" Type=\"Bool\">(\\w+)").Cast<Match>();
            Assert.Equal(new[] { "Area.gvi True", "Grow.gvi False" }, isStatic.Select(m => m.Groups[1].Value + " " + m.Groups[2].Value));
        }

        [Fact]
        public void Typedef_GivesAnEmptyPackageAndATypedefSignature_WithoutClassData()
        {
            // A typedef file gives exactly one result.
            var result = CompileClassCommand.Compile(_host, Write("Point.ctl", "typedef cluster<x:i32,y:i32> {1,2}\n")).Single();

            Assert.True(result.Succeeded);
            Assert.Equal(typeof(EmptyBuiltPackage), result.Package.GetType());
            Assert.True(Assert.IsType<NativeTypeCompileSignature>(result.Signature).IsTypedef());
            Assert.Null(result.ClassData);
            // A typedef gets no runtime name, shown as "none".
            Assert.Equal(new[] { "Point.ctl -> none" }, result.RuntimeNames(new[] { result.Type }));
        }

        [Fact]
        public void PredictedSignature_KeepsTheParentsPreviousRuntimeName_ButTheClassTakesItsOwn_AndDropsOthers()
        {
            var square = ClassFile.Read(Path.Combine(_folder, "Square.gcls"));
            var compiled = CompileClassCommand.Compile(_host, square)[1];
            var previous = new ClassRuntimeNameMapping();
            previous[new QualifiedName("Shape.gcls")] = "Old::Shape.gcls";
            previous[new QualifiedName("Square.gcls")] = "Old::Square.gcls";
            previous[new QualifiedName("Other.gcls")] = "Old::Other.gcls";

            // The previous mapping gives the parent "Old::" names, the class one too, and adds an
            // unrelated Other.gcls.
            var predicted = Mapping(_host.Compiler.PredictCompileSignature(compiled.Root,
                new NativeTypeCompileSignature(square.Type, square.QualifiedName, DynamicApiInformation.None, previous)));

            // The prediction keeps the parent's old name, gives the class the name it compiles to,
            // and keeps nothing for other classes.
            Assert.Equal("Old::Shape.gcls", predicted[new QualifiedName("Shape.gcls")]);
            Assert.Equal("Application::Square.gcls", predicted[new QualifiedName("Square.gcls")]);
            Assert.False(predicted.TryGetValue(new QualifiedName("Other.gcls"), out _));
            // The compiled signature itself still names the parent as compiled.
            Assert.Equal("Application::Shape.gcls", Mapping(compiled.Signature)[new QualifiedName("Shape.gcls")]);
        }

        [Fact]
        public void Signature_IsEqualForTheSameClass_AndChangesWithAFieldTheParentOrARuntimeName()
        {
            // Last() is the class's own result because its parent comes first. Each call rewrites
            // the same file.
            CompileSignature SignatureOf(string file, string text) => CompileClassCommand.Compile(_host, Write(file, text)).Last().Signature;
            var original = SignatureOf("Circle.gcls", "parent Shape.gcls\nfield radius dbl\n");
            var same = SignatureOf("Circle.gcls", "parent Shape.gcls\nfield radius dbl\n");
            var otherField = SignatureOf("Circle.gcls", "parent Shape.gcls\nfield radius sgl\n");
            var noParent = SignatureOf("Circle.gcls", "field radius dbl\n");
            var renamedMapping = Mapping(original);
            renamedMapping[new QualifiedName("Shape.gcls")] = "Other::Shape.gcls";
            var circle = (NativeTypeCompileSignature)original;
            // The same type, name and APIs, with only the parent's runtime name changed.
            var renamed = new NativeTypeCompileSignature(circle.SignatureType, circle.FunctionName, circle.DynamicApiInformation, renamedMapping);

            Assert.Equal(original, same);
            // Equal signatures must give equal hash codes for use as keys.
            Assert.Equal(original.GetHashCode(), same.GetHashCode());
            Assert.NotEqual(original, otherField);
            Assert.NotEqual(original, noParent);
            Assert.NotEqual(original, renamed);
            // Mappings compare by content, so a fresh copy of the same mapping gives an equal
            // signature.
            Assert.Equal(original, new NativeTypeCompileSignature(circle.SignatureType, circle.FunctionName, circle.DynamicApiInformation, Mapping(original)));
        }
    }
}
