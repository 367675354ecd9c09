/*
 * Attaches internal-error messages to primitives whose template decomposition fails, and offers a
 * check that turns a failed condition inside UpdateImplementation into an ArgumentException.
 * DecomposeAsync catches that exception and passes its message to CreateImplementationError, so
 * the check's text ends up on the primitive.
 */
using System;
using System.Globalization;
using NationalInstruments.Dfir;
using NationalInstruments.SourceModel;


namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    internal static class VITemplateErrorSupport
    {
        /// <summary>
        /// Builds an InternalError message keyed by the primitive's resource name. The resource ID
        /// is formatted with the invariant culture, so the text does not depend on the machine's
        /// locale.
        /// </summary>
        public static DfirMessage CreateNodeError(Primitive prim, string shippingCategory) =>
            new DfirMessage(
                MessageSeverity.InternalError,
                prim.TypeSpecificData.ResourceName,
                new MessageDescriptor(shippingCategory, prim.ResourceId.ToString(CultureInfo.InvariantCulture)));

        public static void CreateTypeSignatureError(Primitive prim) =>
            DfirMessageHelper.SetDfirMessage(
                prim,
                CreateNodeError(
                    prim,
                    "Internal compiler error: invalid type signature"));

        public static void CreateImplementationError(Primitive prim) =>
            DfirMessageHelper.SetDfirMessage(
                prim,
                CreateNodeError(
                    prim,
                    "Internal compiler error: missing implementation for node decomposition"));

        public static void CreateImplementationError(Primitive prim, string message) =>
            DfirMessageHelper.SetDfirMessage(
            prim,
            CreateNodeError(
                prim,
                message));

        /// <summary>
        /// Throws on failure instead of returning false, so template adapters stop at the first
        /// problem. Only ArgumentException is caught in DecomposeAsync.
        /// </summary>
        public static void VerifyInImplementation(bool check, string message)
        {
            if (!check)
            {
                throw new ArgumentException(message);
            }
        }
    }
}
