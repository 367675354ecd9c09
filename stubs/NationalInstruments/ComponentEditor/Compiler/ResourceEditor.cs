// Stand-in for the host framework's ResourceEditor: puts resources into a built file. Plain: it keeps each resource
// (type, id, language, data) in memory, in the order given, and Commit writes them after the file's contents as
// records (type, id, language and length as 32-bit little-endian numbers, then the data).
using System;
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.ComponentEditor.Compiler
{
    public class ResourceEditor
    {
        private readonly List<Resource> _resources = new List<Resource>();

        public ResourceEditor(string filePath)
        {
            FilePath = filePath;
        }

        public enum ResourceType
        {
            RT_ICON = 3,
            RT_RCDATA = 10,
            RTGroupIcon = 14,
            RT_VERSION = 16,
        }

        public string FilePath { get; }

        /// <summary>Sets the resource of this type, id and language (replacing one set before).</summary>
        public void UpdateResource(ResourceType type, IntPtr id, ushort language, byte[] data)
        {
            _resources.RemoveAll(r => r.Type == type && r.Id == id.ToInt64() && r.Language == language);
            _resources.Add(new Resource(type, id.ToInt64(), language, data));
        }

        /// <summary>Writes the resources into the file.</summary>
        public void Commit()
        {
            using (var writer = new BinaryWriter(new FileStream(FilePath, FileMode.Append, FileAccess.Write)))
            {
                foreach (var resource in _resources)
                {
                    writer.Write((int)resource.Type);
                    writer.Write((int)resource.Id);
                    writer.Write((int)resource.Language);
                    writer.Write(resource.Data.Length);
                    writer.Write(resource.Data);
                }
            }
        }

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
