// Stand-in for the host framework's RefnumAttributes: the attributes that mark refnum classes, their
// events and the events' codes.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public static class RefnumAttributes
    {
        public const string RefnumAttributeName = "NI.Refnum";
        public const string EventsAttributeName = "NI.Events";
        public const string IsEventAttributeName = "NI.IsEvent";
        public const string EventCodeAttributeName = "NI.RefnumEventCode";
        public const string UdrNamespaceAttributeName = "NI.UdrNamespace";
        public const string UdrClassAttributeName = "NI.UdrClass";
        public const string ExcludeFromEventRegisterNodeAttributeName = "NI.ExcludeFromEventRegisterNode";

        /// <summary>Marks the type being built as a refnum (or tag) class.</summary>
        public static void AddRefnumAttributes(this NIAttributedBaseBuilder builder, RefnumOrTag refnumOrTag) =>
            builder.AddAttribute(RefnumAttributeName, refnumOrTag, true);

        /// <summary>Gives an event being built its event code (kept as the int of the same bits).</summary>
        public static void AddRefnumEventCode(NIAttributedBaseBuilder eventBuilder, uint eventCode) =>
            eventBuilder.AddAttribute(EventCodeAttributeName, unchecked((int)eventCode), true);

        public static bool HasRefnumAttribute(this NIType type) => type.TryGetAttributeValue(RefnumAttributeName) != null;

        /// <summary>Whether the refnum names its user-defined refnum namespace and class.</summary>
        public static bool HasRefnumUdrNamespaceAndClassAttributes(this NIType type) =>
            type.TryGetAttributeValue(UdrNamespaceAttributeName) != null && type.TryGetAttributeValue(UdrClassAttributeName) != null;

        /// <summary>The events the refnum class has (each a function type marked as an event).</summary>
        public static IEnumerable<NIType> GetEvents(this NIType type) => type.GetAttributeValue(EventsAttributeName).Value as NIType[] ?? new NIType[0];

        public static bool HasMemberEvent(this NIType type) => type.GetEvents().Any();

        public static bool IsEvent(this NIType type) => type.GetAttributeValue(IsEventAttributeName).Value as bool? ?? false;

        public static bool HasRefnumEventCode(NIType eventType) => eventType.TryGetAttributeValue(EventCodeAttributeName) != null;

        public static int GetRefnumEventCode(NIType eventType) => (int)eventType.GetAttributeValue(EventCodeAttributeName).Value;

        /// <summary>Whether an event parameter shows on the register for events node.</summary>
        public static bool IncludeParameterInEventRegisterNode(NIType parameter) => parameter.TryGetAttributeValue(ExcludeFromEventRegisterNodeAttributeName) == null;
    }
}
