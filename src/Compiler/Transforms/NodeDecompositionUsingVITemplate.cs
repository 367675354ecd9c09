/*
 * Runs a template-based decomposition over a diagram. For each node of type T, the
 * IVITemplateInstance first decides whether the node qualifies, and the named .gvi template is
 * then loaded through the compiler support. The instance adapts that template to the node, and the
 * node is replaced by a method call to the result. Failures put a message on the primitive and
 * call CancelCompilation, which throws in the native support and aborts the compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.IDE;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.SourceModel;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// General node decomposition based on an implementation in a .gvi.
    /// </summary>
    public class NodeDecompositionUsingVITemplate<T> : INodeDecompositionUsingVITemplate where T : Node
    {
        ///<summary>
        /// Creates an instance of <see cref="NodeDecompositionUsingVITemplate{T}"/>
        /// </summary>
        public NodeDecompositionUsingVITemplate(IVITemplateInstance<T> instance, ICompilerSupportForVITemplate compilerSupport)
        {
            _instance = instance;
            _compilerSupport = compilerSupport;
        }

        ///<summary>
        /// Creates an instance of <see cref="NodeDecompositionUsingVITemplate{T}"/>
        /// </summary>
        public NodeDecompositionUsingVITemplate(IVITemplateInstance<T> instance, BuildSpec buildSpec, ITemplateRepository templateRepository)
            : this(instance, new NativeCompilerSupportForVITemplate(templateRepository))
        {
        }

        /// <summary>
        /// The name of the decomposition
        /// </summary>
        public string DecompositionName
        {
            // For example, a CosineDecomposition instance gives the name
            // NodeDecompositionUsingVITemplate(CosineDecomposition).
            get { return LocalizationHelpers.NotLocalized("NodeDecompositionUsingVITemplate(") + _instance.GetType().Name + ")"; }
        }

        /// <summary>
        /// Replaces each primitive based on _instance.IsValidState()
        /// </summary>
        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // The nodes are copied into a list before the loop, so the loop can remove nodes
            // without enumerating a diagram it is changing.
            var nodes = dfirRoot.BlockDiagram.GetAllNodes().OfType<T>().ToList();

            foreach (var prim in nodes)
            {
                PolymorphicDecomposition.DecomposeArrayOperation(prim);

                var implementation = await DecomposeAsync(prim);
                if (implementation != null)
                {
                    // A non-null result means HandleReplacementAsCall has already rewired each
                    // connected terminal to the new method call, so the original node can now be
                    // removed. A null result leaves the node in place.
                    prim.RemoveFromGraphWithUnwire();
                }
            }
        }

        /// <summary>
        /// Replaces the specified node based on _instance.IsValidState()
        /// </summary>
        public async Task<IEnumerable<Node>> DecomposeAsync(T node)
        {
            Verifier.VerifyArgumentIsNotNull(node, "node");
            // False means the node should not be decomposed, or an invalid signature has already
            // been handled. In either case the node stays unchanged.
            if (!_instance.IsValidState(node, _compilerSupport))
            {
                return null;
            }

            // The template is looked up by name for the node's own diagram. A null result means it
            // could not be obtained.
            var template = await _compilerSupport.GetImplementationAsync(new QualifiedName(_instance.VITemplateNameString), node.ParentDiagram);
            if (template == null)
            {
                if (node is Primitive)
                {
                    VITemplateErrorSupport.CreateImplementationError(node as Primitive);
                }
                _compilerSupport.CancelCompilation();
                return null;
            }
            else
            {
                try
                {
                    // UpdateImplementation may return the same root or a different one. A failed
                    // VerifyInImplementation check arrives here as ArgumentException.
                    template = _instance.UpdateImplementation(node, template);
                }
                catch (ArgumentException e)
                {
                    if (node is Primitive)
                    {
                        VITemplateErrorSupport.CreateImplementationError(node as Primitive, e.Message);
                    }

                    _compilerSupport.CancelCompilation();
                    return null;
                }
            }

            IEnumerable<Node> replacementNodes;
            // Rewires the node's connected terminals to a new call of the template and hands back
            // that single call node as the replacement.
            TemplateHelper.HandleReplacementAsCall(node, template, out replacementNodes);
            return replacementNodes;
        }

        private readonly IVITemplateInstance<T> _instance;
        private readonly ICompilerSupportForVITemplate _compilerSupport;
    }
}
