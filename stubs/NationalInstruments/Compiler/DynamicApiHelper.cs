// Stand-in for the host framework's DynamicApiHelper: names of dynamic APIs and of their dynamic methods.
using NationalInstruments.Core;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public static class DynamicApiHelper
    {
        /// <summary>The identifier put after a method's name to name its dynamic API.</summary>
        public const string DynamicApiSuffix = "<DynamicApi>";

        /// <summary>The identifier put after an API's name to name its dynamic method.</summary>
        public const string DynamicMethodSuffix = "<DynamicMethod>";

        public static ExtendedQualifiedName CreateDynamicApiNameFromMethodName(ExtendedQualifiedName methodName) =>
            ExtendedQualifiedName.CreateDefinitionName(QualifiedName.Join(methodName.Name, new QualifiedName(DynamicApiSuffix)), methodName.ComponentName);

        /// <summary>The dynamic method of a dynamic API, built with the API's build spec.</summary>
        public static SpecAndQName CreateDynamicMethodSpecAndQNameFromApiSpecAndQName(SpecAndQName api) =>
            new SpecAndQName(api.BuildSpec, ExtendedQualifiedName.CreateDefinitionName(
                QualifiedName.Join(api.QualifiedName.Name, new QualifiedName(DynamicMethodSuffix)), api.QualifiedName.ComponentName));
    }
}
