// Stand-in for the host framework's IRuntimeEntityIdentity: the identity of an item built for and run on a target.
namespace NationalInstruments.ExecutionFramework
{
    public interface IRuntimeEntityIdentity
    {
        /// <summary>The name the runtime engine knows the item by.</summary>
        string RuntimeName { get; }

        /// <summary>The name the editor shows for the item.</summary>
        string EditorName { get; }

        /// <summary>The name of the component the item belongs to ("" when none).</summary>
        string ComponentName { get; }
    }
}
