/*
 * Base of a group: keeps a copy of every file added and the errors recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using XmlMapper.Dto;

namespace XmlMapperDirectory
{
    public abstract class AbstractGroup : IGroup
    {
        private readonly List<GroupFile> _files = new List<GroupFile>();
        protected readonly List<Tuple<string, Exception, IXmlMap>> ErrorsMutable = new List<Tuple<string, Exception, IXmlMap>>();

        public string Id { get; protected set; }
        public string Name { get; protected set; }
        public IDirectory Directory { get; protected set; }
        public IEnumerable<GroupFile> Files { get { return _files; } }
        public IEnumerable<Tuple<string, Exception, IXmlMap>> Errors { get { return ErrorsMutable; } }

        /// <summary>
        /// Copies the stream's bytes, since the caller may dispose it as soon as this returns.
        /// </summary>
        protected void AddFile(string name, string fullPath, Stream stream, Dictionary<string, object> attributes)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _files.Add(new GroupFile { Name = name, FullPath = fullPath, Content = copy.ToArray(), Attributes = attributes });
            }
        }

        public abstract void MoveToOldDirectory();
    }
}
