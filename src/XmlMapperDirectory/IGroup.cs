/*
 * A group of files read together, with the errors met while reading it, and one of its files:
 * name, full path, content and attributes.
 */
using System;
using System.Collections.Generic;
using XmlMapper.Dto;

namespace XmlMapperDirectory
{
    public interface IGroup
    {
        string Id { get; }
        IEnumerable<GroupFile> Files { get; }
        IEnumerable<Tuple<string, Exception, IXmlMap>> Errors { get; }
        void MoveToOldDirectory();
    }

    public class GroupFile
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public byte[] Content { get; set; }
        public Dictionary<string, object> Attributes { get; set; }
    }
}
