// Stand-in for the host framework's value converter namespace, which the plug-in's ActiveX files import but use nothing of.
namespace NationalInstruments.DataTypes.ValueConverters
{
    internal static class ValueConverterNamespace
    {
    }
}
