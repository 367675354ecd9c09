// Stand-in for the host framework's ResourceEditor: puts resources into an output file. Plain: it keeps each
// resource (type, id, language, data) in memory, in the order given, for the file builder to write out.
using System;
using System.Collections.Generic;

namespace NationalInstruments.ComponentEditor.Compiler
{
    public class ResourceEditor
    {
        private readonly List<Resource> _resources = new List<Resource>();

        public enum ResourceType
        {
            RT_ICON = 3,
            RTGroupIcon = 14,
            RT_VERSION = 16,
            RT_RCDATA = 10,
        }

        /// <summary>Sets the resource of this type, id and language (replacing one set before).</summary>
        public void UpdateResource(ResourceType type, IntPtr id, ushort language, byte[] data)
        {
            _resources.RemoveAll(r => r.Type == type && r.Id == id.ToInt64() && r.Language == language);
            _resources.Add(new Resource(type, id.ToInt64(), language, data));
        }

        public IReadOnlyList<Resource> Resources => _resources;

        public sealed class Resource
        {
            public Resource(ResourceType type, long id, ushort language, byte[] data)
            {
                Type = type;
                Id = id;
                Language = language;
                Data = data;
            }

            public ResourceType Type { get; }

            public long Id { get; }

            public ushort Language { get; }

            public byte[] Data { get; }
        }
    }
}
