// Stand-in for the host framework's EnvoyCreateInfo: how to make a new item: its definition kind and name.
using NationalInstruments.Core;

namespace NationalInstruments.SourceModel.Envoys
{
    public class EnvoyCreateInfo
    {
        private EnvoyCreateInfo(BindingKeyword bindingKeyword, QualifiedName name)
        {
            BindingKeyword = bindingKeyword;
            Name = name;
        }

        public BindingKeyword BindingKeyword { get; }

        public QualifiedName Name { get; }

        public static EnvoyCreateInfo CreateForNew(BindingKeyword bindingKeyword, QualifiedName name) => new EnvoyCreateInfo(bindingKeyword, name);
    }
}
