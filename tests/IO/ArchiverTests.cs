using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using LORRAVIA.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests.IO
{
    /// <summary>
    /// The project file of 004 (Archiver over Database, SQLite) as the persisters use it: files
    /// written through serialize_overwrite (block models, Slide3's project) and key/value rows
    /// (MeshIO's mesh data), read back after the file is opened again. The entry points that go
    /// through AlphaFS (save_transaction_with_backup, create_file_from_file, is_valid_archive)
    /// need the Win32 file API and do not run under Mono on Linux.
    /// </summary>
    public class ArchiverTests : IDisposable
    {
        private const string ProjectKey = "project";
        private const string MeshTable = "mesh_data";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tcore-archive-" + Guid.NewGuid().ToString("N"));

        public ArchiverTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static void WriteFile(Archiver archive, string key, string text)
        {
            using (var content = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            using (var stream = archive.serialize_overwrite(key))
            {
                content.CopyTo(stream);
            }
        }

        private static string ReadFile(Archiver archive, string key)
        {
            using (Stream stream = archive.deserialize(key))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void SavedProject_ReadsBack()
        {
            string location = Path.Combine(_folder, "model.rs3v3");
            byte[] settings = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

            using (Archiver archive = Archiver.open_at(location, true))
            {
                WriteFile(archive, ProjectKey, "<Project Name=\"Tunnel\"/>");
                archive.remove_arbitrary_value_table(MeshTable);
                archive.create_key_value_storage(MeshTable);
                archive.add_key_value_to_storage(MeshTable, "mesh/uid-1/settings", settings);
            }

            using (Archiver archive = Archiver.open_at(location, false))
            {
                Assert.True(archive.file_exists(ProjectKey));
                Assert.Equal("<Project Name=\"Tunnel\"/>", ReadFile(archive, ProjectKey));
                Assert.True(archive.get_raw_value_from_storage(MeshTable, "mesh/uid-1/settings", out byte[] read));
                Assert.Equal(settings, read);
                Assert.False(archive.get_raw_value_from_storage(MeshTable, "mesh/uid-2/settings", out _));
                Assert.Null(archive.deserialize("results"));
            }
        }

        [DllImport("libc")]
        private static extern int readlink(string path, byte[] target, int size);

        /// <summary>
        /// A saved archive holds no handle on its file once it is disposed, so the next save can
        /// copy its backup over the file.
        /// </summary>
        [Fact]
        public void SavedTwice_LeavesNoHandleOnTheFile()
        {
            string location = Path.Combine(_folder, "saved.rs3v3");
            for (int save = 0; save < 2; save++)
            {
                using (Archiver archive = Archiver.open_at(location, save == 0))
                {
                    WriteFile(archive, ProjectKey, "<Project Save=\"" + save + "\"/>");
                    // A collection during the save, as a large save has: the commands it collects
                    // leave their statements to the finalizer.
                    GC.Collect();
                }
            }

            var target = new byte[4096];
            var open = Directory.GetFiles("/proc/self/fd").Select(fd => Encoding.UTF8.GetString(target, 0, Math.Max(0, readlink(fd, target, target.Length))));
            Assert.DoesNotContain(Path.GetFullPath(location), open);
        }

        /// <summary>
        /// Data at or over the batch size is stored in numbered parts; it reads back whole, and a
        /// later, shorter value under the same key leaves none of the old parts behind.
        /// </summary>
        [Fact]
        public void BatchedData_ReadsBackWhole_AndAReplacementLeavesNoOldParts()
        {
            string location = Path.Combine(_folder, "batched.rs3v3");
            byte[] big = Enumerable.Range(0, 95).Select(i => (byte)(i * 7)).ToArray();
            string text = string.Concat(Enumerable.Repeat("0123456789", 7)) + "end";

            using (Archiver archive = Archiver.open_at(location, true))
            {
                archive.batch_size_in_bytes = 20;
                archive.create_key_value_storage(MeshTable);
                archive.add_key_value_to_storage(MeshTable, "nodes", big);
                WriteFile(archive, ProjectKey, text);

                Assert.True(archive.get_raw_value_from_storage(MeshTable, "nodes", out byte[] read));
                Assert.Equal(big, read);
                Assert.Equal(text, ReadFile(archive, ProjectKey));

                archive.add_key_value_to_storage(MeshTable, "nodes", new byte[] { 1, 2, 3 });
                WriteFile(archive, ProjectKey, "short");

                Assert.True(archive.get_raw_value_from_storage(MeshTable, "nodes", out read));
                Assert.Equal(new byte[] { 1, 2, 3 }, read);
                Assert.Equal("short", ReadFile(archive, ProjectKey));
            }
        }

        /// <summary>
        /// A value of exactly the batch size is one row, and it reads back without a part header.
        /// </summary>
        [Fact]
        public void ValueOfExactlyTheBatchSize_ReadsBackAsWritten()
        {
            string location = Path.Combine(_folder, "exact.rs3v3");
            byte[] value = Enumerable.Range(0, 20).Select(i => (byte)(i + 1)).ToArray();

            using (Archiver archive = Archiver.open_at(location, true))
            {
                archive.batch_size_in_bytes = 20;
                archive.create_key_value_storage(MeshTable);
                archive.add_key_value_to_storage(MeshTable, "nodes", value);

                Assert.True(archive.get_raw_value_from_storage(MeshTable, "nodes", out byte[] read));
                Assert.Equal(value, read);
            }
        }

        /// <summary>
        /// A lookup of several keys, the first of which has no rows, still finds the rows of the
        /// others (as the entity reader looks up its face maps).
        /// </summary>
        [Fact]
        public void LookupOfSeveralKeys_PastAMissingOne_FindsTheRest()
        {
            using (Database database = Database.open_at(Path.Combine(_folder, "rows.db"), true))
            {
                database.create_table<Row>("rows");
                database.add_table_entries("rows", new Row { uid = "a", part = 1 }, new Row { uid = "b", part = 2 });

                var found = database.get_values_by_column<Row, string>("rows", "uid", "missing", "b", "a").Select(r => r.part).ToArray();

                Assert.Equal(new[] { 2, 1 }, found);
            }
        }

        public class Row
        {
            public string uid;
            public int part;
        }

        /// <summary>
        /// A damaged file reports the database's error when it is opened; the persisters turn it
        /// into their load message.
        /// </summary>
        [Fact]
        public void DamagedFile_ReportsItsError()
        {
            string damaged = Path.Combine(_folder, "damaged.rs3v3");
            using (Archiver archive = Archiver.open_at(damaged, true))
            {
                archive.create_key_value_storage(MeshTable);
                archive.add_key_value_to_storage(MeshTable, "nodes", Encoding.UTF8.GetBytes(new string('x', 20000)));
            }
            byte[] bytes = File.ReadAllBytes(damaged);
            for (int i = 100; i < bytes.Length; i++)
                bytes[i] = 0xEE;
            File.WriteAllBytes(damaged, bytes);
            string notArchive = Path.Combine(_folder, "legacy.rs3v3");
            File.WriteAllText(notArchive, "<?xml version=\"1.0\"?><Project>" + new string(' ', 200) + "</Project>");

            var damagedError = Assert.ThrowsAny<SqliteException>(() => Archiver.open_at(damaged, false).Dispose());
            var notArchiveError = Assert.ThrowsAny<SqliteException>(() => Archiver.open_at(notArchive, false).Dispose());

            Assert.Contains("malformed", damagedError.Message);
            Assert.Contains("not a database", notArchiveError.Message);
        }
    }
}
