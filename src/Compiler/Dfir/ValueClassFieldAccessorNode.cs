using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// Factory type for a class node that accesses 1 or more fields of a value type.
    /// </summary>
    public sealed class ValueClassFieldAccessorNode : Node, IPropertyNode
	{
		/// <summary>
		/// The instance input and output are created first in the constructor, so they always sit
		/// at terminal indices 0 and 1 and property item terminals follow them.
		/// </summary>
		private const int InstanceInTerminalIndex = 0;
		private const int InstanceOutTerminalIndex = 1;

		/// <summary>
		/// Cached combined access action of all property items; null means it must be recomputed,
		/// and every addition of a property item clears it.
		/// </summary>
		private NIFieldAccessPolicies? _actionCache;
		private readonly List<PropertyItemTerminalWrapper> _propertyItems = new List<PropertyItemTerminalWrapper>();

		#region Construction

		/// <summary>
		/// Create a <see cref="ValueClassFieldAccessorNode"/>
        /// </summary>
        /// <param name="owner">The diagram in which the node resides.</param>
        /// <param name="instance">The instance of the property node. </param>
        /// <returns>The newly created node.</returns>
        public static ValueClassFieldAccessorNode Create(Diagram owner, PropertyNodeInstance instance)
        {
            return new ValueClassFieldAccessorNode(owner, instance);
        }

        private ValueClassFieldAccessorNode(Diagram owner, PropertyNodeInstance instance) : base(owner)
        {
            // Checked before any terminal is created, so a non-value-type instance throws
            // ArgumentException and no node is built.
            VerifyInstanceIsValueType(instance);
            Instance = instance;
            // Input must be created before output so that the fixed indices 0 and 1 match
            // InstanceInTerminalIndex and InstanceOutTerminalIndex.
            CreateTerminal(Direction.Input, InstanceDataType);
            CreateTerminal(Direction.Output, InstanceDataType);
        }

        private ValueClassFieldAccessorNode(Diagram newParentNode, ValueClassFieldAccessorNode accessorToCopy, NodeCopyInfo copyInfo)
            : base(newParentNode, accessorToCopy, copyInfo)
        {
            Instance = accessorToCopy.Instance;
            // The base copy constructor has already copied the terminals, so property items are
            // re-bound to the copied terminals in the same order, starting at the helper's offset.
            int terminalIndex = PropertyNodeInterfaceHelpers.PropertyItemsTerminalOffset(this);
            foreach (PropertyItemTerminalWrapper propertyItem in accessorToCopy.PropertyItems)
            {
                // Going through CopyPropertyItem rather than adding the source wrapper keeps each
                // item tied to this node and to its own copied terminal.
                CopyPropertyItem(Terminals[terminalIndex], propertyItem);
                terminalIndex++;
            }
        }

        /// <summary>
        /// Adds a property item with a new terminal to this node.
        /// </summary>
        /// <param name="action">The access action of the property item.</param>
        /// <param name="dataType">The data type of the new terminal.</param>
        /// <param name="path">The path of the property.</param>
        /// <returns>The added property item.</returns>
        public PropertyItemTerminalWrapper AddPropertyItem(NIFieldAccessPolicies action, NIType dataType, PropertyPath path)
        {
            // The terminal direction follows the action, so a read item gets an output terminal
            // and a write item gets an input terminal as the helper decides.
            Terminal terminal = CreateTerminal(PropertyNodeInterfaceHelpers.GetPropertyItemDirectionFromAction(action), dataType);
            var propertyItem = new PropertyItemTerminalWrapper(this, new PropertyItem(path), terminal, action);
            return AddPropertyItem(propertyItem);
        }

		#endregion

		#region Overrides

		/// <inheritdoc />
		public override bool CausesDfirRootInvariantSideEffects
		{
			get { return false; }
		}

		/// <inheritdoc />
		public override bool CausesRuntimeSideEffects
		{
			get { return false; }
		}

		/// <inheritdoc />
		public override bool IsYielding
		{
			get { return false; }
		}

		/// <inheritdoc />
		public override bool ReliesOnDfirRootInvariantState
		{
			get { return false; }
		}

		/// <inheritdoc />
		public override bool ReliesOnRuntimeState
		{
			get { return false; }
		}

		#endregion

		#region IPropertyNode Implementation

		/// <inheritdoc />
		public NIType InstanceDataType
		{
			get { return Instance.Type; }
			// The type always comes from Instance, so it can only change by replacing Instance.
			set { throw CreateUnsupportedException("Changing instance data type"); }
		}

		/// <inheritdoc />
		public NIType CallingScopeDeclaringType
		{
			get { return DfirRoot.GetDeclaringType(); }
		}

		/// <summary>Does the node have an instance in terminal?</summary>
		public bool HasInstanceInTerminal
		{
			// Always true for a constructed node, because the constructor always creates the
			// instance terminals.
			get { return InstanceInTerminal != null; }
		}

		/// <summary>Does the node have an instance out terminal?</summary>
		public bool HasInstanceOutTerminal
		{
			get { return InstanceOutTerminal != null; }
		}

		/// <summary>Instance in terminal.</summary>
		public Terminal InstanceInTerminal
		{
			get { return Terminals[InstanceInTerminalIndex]; }
		}

		/// <summary>Instance out terminal.</summary>
		public Terminal InstanceOutTerminal
		{
			get { return Terminals[InstanceOutTerminalIndex]; }
		}

		/// <summary>Are the sub-item terminals supported by this node? This is used in scenarios (eg: EzEventRegistration and ClassProperty) where the node is parameterized by a type but the terminal is of as that type not a refnum to that type.
		/// This should never be set true with HasErrorTerminals property.
		/// </summary>
		public bool HasSubItemTerminal
		{
			get { return false; }
			set
			{
				throw CreateUnsupportedException("Sub item terminals");
			}
		}

		/// <summary>sub-item terminal.</summary>
		public Terminal SubItemTerminal
		{
			get { return null; }
		}

		/// <summary>Does the node have error terminals? This node never has them.
		/// This should never be set true with HasSubItemTerminal property.
		/// </summary>
		public bool HasErrorTerminals
		{
			get { return false; }
			set
			{
				throw CreateUnsupportedException("Error terminals");
			}
		}

		/// <summary>Error support in terminal.</summary>
		public Terminal ErrorInTerminal
		{
			get { return null; }
		}

		/// <summary>Error support out terminal.</summary>
		public Terminal ErrorOutTerminal
		{
			get { return null; }
		}

		/// <inheritdoc />
		public bool PullInstanceTypeFromConnectedTerminal
		{
			get { return false; }
		}

		/// <inheritdoc />
		public NIFieldAccessPolicies Action
		{
			get
			{
				if (!_actionCache.HasValue)
				{
					// Computed lazily from the current property items; the result stays valid
					// until AddPropertyItem clears the cache.
					_actionCache = this.ComputeAction();
				}
            
				return _actionCache.Value;
			}
		}

		/// <inheritdoc />
		public PropertyNodeMode Mode
		{
			get { return Instance.Mode; }
		}

		/// <summary>
		/// Property items added to this node.
		/// </summary>
		public EnumerableView<PropertyItemTerminalWrapper> PropertyItems
		{
			// Wrapping the list stops callers from adding items without clearing the action cache.
			get { return new EnumerableView<PropertyItemTerminalWrapper>(_propertyItems); }
		}

		/// <inheritdoc />
		public bool IsPlaceholder
		{
			get { return false; }
		}

        /// <summary>
        /// Adjust properties based on the type of the instance input. This allows generic properties to accept concrete values.
        /// </summary>
        public bool AdaptPropertiesToType
        {
            get { return false; }
            set { throw CreateUnsupportedException(nameof(AdaptPropertiesToType)); }
        }

        #endregion

        /// <summary>
        /// Gets or sets the instance of this property node.
        /// </summary>
        public PropertyNodeInstance Instance { get; set; }

        /// <summary>
        /// Validate the instance type when creating the node in the GDE.
        /// </summary>
        /// <param name="instanceType">The instance type to validate.</param>
        /// <returns>The validated type or <see langword="null"/> if no change is needed.</returns>
        public NIType? ValidateInstanceType(NIType instanceType)
        {
            // Returning null means every instance type is accepted unchanged here; value-type
            // checking happens only at construction.
            return null;
        }

        /// <inheritdoc />
        public void ToggleHasSubItemTerminal(bool hasSubItemTerminal, NIType terminalType)
        {
            throw CreateUnsupportedException(nameof(ToggleHasSubItemTerminal));
        }

        #region Comparing

        /// <inheritdoc />
        public override bool IsFunctionallyEquivalentTo(Node compareAgainst)
        {
            if (!base.IsFunctionallyEquivalentTo(compareAgainst))
            {
                return false;
            }

            // The cast relies on the base comparison having already returned false for nodes of a
            // different type.
            var otherAccessor = (ValueClassFieldAccessorNode)compareAgainst;
            return this.PropertyNodeInterfaceFieldsFunctionallyEquivalent(otherAccessor);
        }

		#endregion

		#region Copying and Cloning

		/// <summary> Copies an instance of this class to a different <see cref="Diagram" />. </summary>
		/// <param name="newParentNode">The <see cref="Node" /> to which the newly copied Node should be added. Must be non-null</param>
		/// <param name="copyInfo">Cached copy information that can be used by the method to ease the process of copying a hierarchy of terminals, directions, structures, etc.</param>
		protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            return new ValueClassFieldAccessorNode((Diagram)newParentNode, this, copyInfo);
        }

		#endregion

        #region Visitor

        /// <inheritdoc />
        public override void AcceptVisitor(INodeVisitor visitor)
		{
			// Visitors without the native target extensions fall back to the base node handling.
			if (visitor is INodeVisitorNativeTargetExtensions nativeVisitor)
			{
				nativeVisitor.VisitClassFieldAccessor(this);
			}
			else
			{
				base.AcceptVisitor(visitor);
			}
		}

		#endregion

        private void CopyPropertyItem(Terminal terminal, PropertyItemTerminalWrapper propertyItem)
        {
            var copiedItem = new PropertyItemTerminalWrapper(this, propertyItem.Property, terminal, propertyItem.Action);
            AddPropertyItem(copiedItem);
        }

        private PropertyItemTerminalWrapper AddPropertyItem(PropertyItemTerminalWrapper terminalWrapper)
        {
            // Cleared before the item is added so the next read of Action includes the new item.
            _actionCache = null;
            _propertyItems.Add(terminalWrapper);
            return terminalWrapper;
        }

        private static NotSupportedException CreateUnsupportedException(string unsupportedItem)
        {
            // Invariant culture keeps the message identical on every locale, for example
            // "ValueClassFieldAccessorNode does not support Error terminals".
            return new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "{0} does not support {1}", nameof(ValueClassFieldAccessorNode), unsupportedItem));
        }

        private static void VerifyInstanceIsValueType(PropertyNodeInstance instance)
        {
            if (!instance.Type.IsValueType())
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} only supports value types for {1}.", nameof(ValueClassFieldAccessorNode), nameof(instance)));
            }
        }
    }
}
