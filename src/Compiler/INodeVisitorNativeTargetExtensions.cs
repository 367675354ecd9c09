/*
 * Extends the general node visitor with one visit method for each node kind specific to the native
 * target: timed loops and their ears, runtime TMI nodes, class field accessors and the legacy node
 * kinds.
 */
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.Dfir;
using NationalInstruments.Compiler;
using System.Threading.Tasks;

namespace NationalInstruments.NativeTarget.Compiler
{
    internal interface INodeVisitorNativeTargetExtensions : INodeVisitor
    {
        /// <summary>
        /// Timed loops have both an awaitable and a synchronous visit, and an implementer must
        /// supply both.
        /// </summary>
        Task VisitNativeTimedLoopAsync(NativeTimedLoop nativeTimedLoop);
        void VisitNativeTimedLoop(NativeTimedLoop nativeTimedLoop);
        void VisitNativeTimedLoopEar(NativeTimedLoopEar nativeTimedLoopEar);
        void VisitGetRuntimeTmiNode(GetRuntimeTmiNode getRuntimeTmiNode);
        void VisitClassFieldAccessor(ValueClassFieldAccessorNode fieldAccessor);
        void VisitLegacyBase(LegacyBase legacyBase);
        void VisitLegacyNode(LegacyNode legacyNode);
        void VisitLegacyPrimitive(LegacyPrimitive legacyPrimitive);
    }
}
