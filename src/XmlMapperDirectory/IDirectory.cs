/*
 * A source of groups of files, such as a folder or a remote service, that is opened, walked group by
 * group and disposed.
 */
using System;
using System.Collections.Generic;

namespace XmlMapperDirectory
{
    public interface IDirectory : IEnumerable<IGroup>, IDisposable
    {
        string Id { get; }
        void CreateOldDirectory();
    }
}
