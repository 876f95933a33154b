/*
 * Each test instance gets its own folder under the temp path, created in the constructor and
 * deleted with everything in it by Dispose, so each fact's rows.db starts new. One fact writes a
 * SampleRow whose struct holds a string and an array of nested structs, and reads the same values
 * back. The other writes a BinaryFormatter-serialized Hashtable through a byte-array row and
 * expects reading it as SampleRow to throw SerializationException.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using LORRAVIA.IO;
using Xunit;

namespace Tests.IO
{
    /// <summary>
    /// The blob columns of 004's Database: a struct member is written as a serialized blob and read
    /// back into the member; a blob naming another type is refused.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tcore-database-" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StructBlob_WrittenByTheDatabase_ReadsBack()
        {
            using (Database database = Database.open_at(Path.Combine(_folder, "rows.db"), true))
            {
                database.create_table<SampleRow>("rows");
                database.add_table_entries("rows", new SampleRow { uid = "a", sample = new Sample { name = "s", offsets = new[] { new Offset { dx = 1.5, dy = -2 } } } });

                Sample read = database.get_all_table_entries<SampleRow>("rows").Single().sample;

                Assert.Equal("s", read.name);
                Assert.Equal(1.5, read.offsets.Single().dx);
                Assert.Equal(-2, read.offsets.Single().dy);
            }
        }

        [Fact]
        public void BlobOfAnotherType_IsRefused()
        {
            byte[] hashtable;
            using (var memory = new MemoryStream())
            {
                new BinaryFormatter().Serialize(memory, new Hashtable { { "key", 1 } });
                hashtable = memory.ToArray();
            }

            using (Database database = Database.open_at(Path.Combine(_folder, "rows.db"), true))
            {
                database.create_table<SampleRow>("rows");
                // BytesRow has the same field names as SampleRow, uid and sample, so the Hashtable
                // bytes become the blob that is read back for sample.
                database.add_table_entries("rows", new BytesRow { uid = "a", sample = hashtable });

                // ToArray forces the read in case the entries are produced lazily, so the
                // exception is raised inside the lambda.
                Assert.Throws<SerializationException>(() => database.get_all_table_entries<SampleRow>("rows").ToArray());
            }
        }

        public class SampleRow
        {
            public string uid;
            public Sample sample;
        }

        public class BytesRow
        {
            public string uid;
            public byte[] sample;
        }

        [Serializable]
        public struct Sample
        {
            public string name;
            public Offset[] offsets;
        }

        [Serializable]
        public struct Offset
        {
            public double dx;
            public double dy;
        }
    }
}
