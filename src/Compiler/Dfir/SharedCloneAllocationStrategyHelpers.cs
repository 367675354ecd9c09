using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// Contains methods to get or set the fields in this namespace used for backend compiling to get shared clone allocators for passing
    /// the shared clone allocator from the native instance of a reentrant VI to its subVIs.
    /// </summary>
    internal static class SharedCloneAllocationStrategyHelpers
    {
        /// <summary>
        /// One named attribute shared by all method calls in a DFIR root.
        /// </summary>
        private static readonly AttributeDescriptor ShouldPreallocateAttributeDescriptor = new AttributeDescriptor("MethodCallShouldPreallocate", true);

        #region ShouldPreallocate

        /// <summary>
        /// Gets the value of ShouldPreallocate.
        /// </summary>
        /// <param name="methodCall">The method call.</param>
        /// <returns>True if ShouldPreallocate is set, false if not.</returns>
        public static bool GetShouldPreallocate(this MethodCall methodCall)
        {
            // Returns false without creating the token when no call under this root has ever been
            // marked.
            return GetAttributeValueIfCreated(methodCall);
        }

        /// <summary>
        /// Sets the value of ShouldPreallocate to true.
        /// </summary>
        /// <param name="methodCall">The method call.</param>
        public static void SetShouldPreallocate(this MethodCall methodCall)
        {
            // Only sets the flag to true. No helper here clears it.
            var token = GetOrCreatePreallocateToken(methodCall);
            methodCall.SetAttribute(token, true);
        }

        private static SparseAttributeToken<bool> GetOrCreatePreallocateToken(Node node)
        {
            // The token lives on the DfirRoot, so it is created once per root and shared by every
            // node in it.
            return node.DfirRoot.GetOrCreateNamedSparseAttributeToken<bool>(ShouldPreallocateAttributeDescriptor);
        }

        private static bool GetAttributeValueIfCreated(Node node)
        {
            // This check keeps a read from creating the token, so querying never adds attribute
            // storage to the root.
            if (!node.DfirRoot.HasNamedBaseAttributeToken(ShouldPreallocateAttributeDescriptor))
            {
                return false;
            }

            var token = node.DfirRoot.GetNamedSparseAttributeToken<bool>(ShouldPreallocateAttributeDescriptor);
            return token.GetAttribute(node);
        }
        #endregion
    }
}
