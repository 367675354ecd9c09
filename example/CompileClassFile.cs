using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NativeTargetExample
{
    /// <summary>
    /// A class or a typedef in the start's plain text form (README, "Class files"): the class's private data fields
    /// (name, type, default value), its parent class (another class file) and its member VIs (VI files); or a typedef's
    /// type. <see cref="BuildDfir"/> builds the type root as the host builds it from a class's source.
    /// </summary>
    public sealed class ClassFile
    {
        private static readonly NIType _gobject = PFTypes.Factory.DefineClass(NITypeQueryExtensions.GObjectClassName).CreateType();
        private readonly List<Tuple<string, NIType, string>> _fields = new List<Tuple<string, NIType, string>>();
        private readonly List<ViFile> _members = new List<ViFile>();
        private NIType _type;

        private ClassFile(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }

        /// <summary>The class's name ("class" line, else the file name with .gcls; a typedef's with .ctl).</summary>
        public string Name { get; private set; }

        public ExtendedQualifiedName QualifiedName => ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(Name), ViFile.ComponentName);

        public ClassFile Parent { get; private set; }

        /// <summary>The type a typedef names; unset for a class.</summary>
        public NIType TypedefOf { get; private set; } = NIType.Unset;

        public bool IsTypedef => !TypedefOf.IsUnset();

        public IEnumerable<ViFile> Members => _members;

        /// <summary>The name of a member VI under the class: the class's name, then the VI's.</summary>
        public ExtendedQualifiedName MemberName(ViFile member) =>
            ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(new[] { Name, member.Name }), ViFile.ComponentName);

        /// <summary>The class's parents, the farthest first, and the class itself.</summary>
        public IEnumerable<ClassFile> AncestorsFirst() => (Parent?.AncestorsFirst() ?? Enumerable.Empty<ClassFile>()).Concat(new[] { this });

        /// <summary>The class's type (with its fields, parent and member function names) or the typedef.</summary>
        public NIType Type
        {
            get
            {
                if (_type.IsUnset())
                {
                    if (IsTypedef)
                    {
                        _type = TypedefOf.MakeTypedef(Name, ViFile.ComponentName);
                    }
                    else
                    {
                        var builder = new NIClassBuilder(Name, false) { ComponentName = ViFile.ComponentName, BaseType = Parent?.Type ?? _gobject };
                        _fields.ForEach(f => builder.DefineField(f.Item2, f.Item1));
                        _type = builder.CreateType().WithAttribute("FunctionNames", _members.Select(m => m.Name).ToArray());
                    }
                }
                return _type;
            }
        }

        /// <summary>The default value of the private data (a cluster of the fields' values) or of the typedef; null when none is given.</summary>
        public object DefaultValue { get; private set; }

        /// <summary>Reads a class file, the file of its parent and those of its member VIs.</summary>
        public static ClassFile Read(string path) => Read(path, new HashSet<string>());

        private static ClassFile Read(string path, HashSet<string> reading)
        {
            var file = new ClassFile(path);
            if (!reading.Add(file.Path))
            {
                throw new FormatException(file.Path + ": the class derives from itself.");
            }
            string folder = System.IO.Path.GetDirectoryName(file.Path);
            string typedefDefault = null;
            int number = 0;
            foreach (var text in File.ReadAllLines(file.Path))
            {
                number++;
                var tokens = FlattenText.Split(text.Split('#')[0].Trim(), ' ').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
                if (tokens.Count == 0)
                {
                    continue;
                }
                string Arg(int index) => index < tokens.Count ? tokens[index] : throw new FormatException(file.Path + ":" + number + ": '" + tokens[0] + "' needs " + index + " argument(s).");
                try
                {
                    switch (tokens[0])
                    {
                        case "class": file.Name = Arg(1); break;
                        case "parent": file.Parent = Read(System.IO.Path.Combine(folder, Arg(1)), reading); break;
                        case "field": file._fields.Add(Tuple.Create(Arg(1), FlattenText.ParseType(Arg(2)), tokens.Count > 3 ? tokens[3] : null)); break;
                        case "member":
                            file._members.Add(ViFile.Read(System.IO.Path.Combine(folder, Arg(1))));
                            file._members.Last().ClassType = name => file.AncestorsFirst().FirstOrDefault(c => c.Name == name)?.Type;
                            break;
                        case "typedef":
                            file.TypedefOf = FlattenText.ParseType(Arg(1));
                            typedefDefault = tokens.Count > 2 ? tokens[2] : null;
                            break;
                        default: throw new FormatException("unknown line '" + tokens[0] + "'");
                    }
                }
                catch (Exception e) when ((e is FormatException || e is IOException) && !e.Message.StartsWith(file.Path, StringComparison.Ordinal))
                {
                    throw new FormatException(file.Path + ":" + number + ": " + e.Message);
                }
            }
            if (file.IsTypedef && (file.Parent != null || file._fields.Count > 0 || file._members.Count > 0))
            {
                throw new FormatException(file.Path + ": a typedef has no parent, fields or members.");
            }
            file.Name = file.Name ?? System.IO.Path.GetFileNameWithoutExtension(path) + (file.IsTypedef ? ".ctl" : ".gcls");
            if (file.IsTypedef)
            {
                file.DefaultValue = typedefDefault == null ? null : FlattenText.ParseValue(typedefDefault, file.TypedefOf);
            }
            else if (file._fields.Any(f => f.Item3 != null))
            {
                if (file._fields.Any(f => f.Item3 == null))
                {
                    throw new FormatException(file.Path + ": give every field a default value, or none.");
                }
                file.DefaultValue = new DynamicCluster(file._fields.Select(f => f.Item1), file._fields.Select(f => FlattenText.ParseValue(f.Item3, f.Item2)));
            }
            reading.Remove(file.Path);
            return file;
        }

        /// <summary>
        /// Builds the type root named <paramref name="specAndQName"/>: what it defines (type, default value, member
        /// functions, parent), and the parent class as a signature dependency.
        /// </summary>
        public DfirRoot BuildDfir(SpecAndQName specAndQName)
        {
            var root = DfirRoot.Create(specAndQName);
            root.RuntimeType = DfirRootRuntimeType.TypeType;
            SpecAndQName parent = null;
            if (Parent != null)
            {
                var spec = specAndQName.BuildSpec;
                parent = new SpecAndQName(spec.TargetCompiler.CreateChildBuildSpec(spec, Parent.QualifiedName), Parent.QualifiedName);
                root.AddDependencies(root, null, new[] { new SignatureDependency(parent, Parent.Type) });
            }
            var functions = _members.ToDictionary(m => m.Name, m => MemberFunction(m, specAndQName.BuildSpec));
            TypeDefinitionHelper.SetTypeDefinition(root, Type, DefaultValue, functions, parent);
            return root;
        }

        /// <summary>A member VI's function type: its connector pane's parameters; static when no class is among its inputs.</summary>
        private NIType MemberFunction(ViFile member, BuildSpec spec)
        {
            var parameters = member.BuildDfir(new SpecAndQName(spec, MemberName(member))).MethodType.GetParameters();
            var function = PFTypes.Factory.DefineFunction(member.Name);
            function.IsStatic = !parameters.Any(p => p.IsInputParameter() && p.GetDataType().IsClass());
            foreach (var p in parameters)
            {
                function.DefineParameter(p.GetDataType(), p.GetName(), p.GetInputParameterPassingRule(), p.GetOutputParameterPassingRule());
            }
            return function.CreateType();
        }

        /// <summary>Builds member VI <paramref name="member"/>'s root: declared by the class, which it depends on.</summary>
        public DfirRoot BuildMemberDfir(ViFile member, SpecAndQName specAndQName)
        {
            var root = member.BuildDfir(specAndQName);
            root.DeclaringType = Type;
            var spec = specAndQName.BuildSpec;
            root.AddDependencies(root, null, new[] { new SignatureDependency(new SpecAndQName(spec.TargetCompiler.CreateChildBuildSpec(spec, QualifiedName), QualifiedName), Type) });
            return root;
        }
    }
}
