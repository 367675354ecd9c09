// Stand-in for the host framework's MessageDescriptor: identifies a message by resource dictionary and key.
namespace NationalInstruments.SourceModel
{
    public class MessageDescriptor
    {
        public MessageDescriptor(string resourceDictionaryName, string messageKey)
        {
            ResourceDictionaryName = resourceDictionaryName;
            MessageKey = messageKey;
        }

        public string ResourceDictionaryName { get; }

        public string MessageKey { get; }

        public override string ToString() => ResourceDictionaryName + ":" + MessageKey;
    }
}
