// Stand-in for DufImplementation (outside library not served by any registry): the reader of DUF
// files. The file is opened at construction and closed by Dispose; decoding the DUF format needs
// the library itself, so a load ends with a NotSupportedException and queues no entity.
using System;
using System.Collections.Concurrent;
using System.IO;
using Deswik.Entities;
using Deswik.Serialization;

namespace Deswik.Duf
{
    public class DufImplementation : IDisposable
    {
        private FileStream _file;

        public DufImplementation(string path, Deswik.Entities.Cad.Activator activator, Upgrader upgrader)
        {
            _file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Would queue the entities of the latest revision that pass the filter, as they are read.
        /// </summary>
        public void LoadFromLatestWithConcurrentQueue(ConcurrentQueue<BaseEntity> loadedItems, GuidReferences guidReferences, FilterCriteria filter)
        {
            throw new NotSupportedException("Reading DUF files needs the DUF library, which this build does not include.");
        }

        public void Dispose()
        {
            _file?.Dispose();
            _file = null;
        }
    }
}
