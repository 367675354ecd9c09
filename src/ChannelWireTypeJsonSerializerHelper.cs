/*
 * Tells the native execution JSON serialization which refnum types this helper covers, and what
 * runtime information those types get. Async channel types are claimed, and each is described as
 * an asynchronous channel refnum.
 */
using System.ComponentModel.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Runtime;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.NativeTarget
{
  /// <summary>
  /// Exported through MEF under the helper interface. With the Shared policy the container hands
  /// out a single instance, which works because the class holds no state.
  /// </summary>
  [Export(typeof(IRefnumNativeExecutionJSONSerializerHelper))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This is a helper class to get exported.")]
  internal sealed class ChannelWireTypeJsonSerializerHelper : IRefnumNativeExecutionJSONSerializerHelper
  {
    /// <summary>
    /// See interface definition.
    /// </summary>
    public bool HandlesRefnumType(NIType refnumType)
    {
      return refnumType.IsAsyncChannelType();
    }

    /// <summary>
    /// See interface definition.
    /// </summary>
    public RefnumNativeExecutionInformation GetNativeExecutionInformation(NIType refnumType)
    {
      // The refnumType argument is not consulted, so every type this helper accepts maps to the
      // same asynchronous channel refnum information.
      return RefnumNativeExecutionInformation.FormRefnumInfoForRefnum(RefnumKind.AsynchronousChannel);
    }
  }
}
