/*
 * Stores named files and byte values inside one database file, and offers a save routine that
 * copies to a temporary file, writes there and copies back. Files are written through an in-memory
 * stream that, when disposed, becomes either one blob row in the files table or numbered parts in
 * the batches table. deserialize reads back from whichever of the two tables holds the key.
 * Key-value storages are separate tables of key and bytes rows; a value above batch_size_in_bytes
 * is split over several rows, and _get_value joins them again by part index. The constructor
 * stamps the version and creates the core tables unless the location is an existing read-only
 * file, in which case it only reads the stored version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using LORRAVIA.IOCore;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace LORRAVIA.IO
{
    /// <summary>
    /// Thrown by save_transaction_with_backup when copying the existing file to the temporary
    /// location fails; only the inner exception's message is kept.
    /// </summary>
    public class ArchiverBackupException : Exception
    {
        public ArchiverBackupException(string message) : base(message) { }
    }
    public class Archiver : IDisposable
    {
        /// <summary>
        /// Written into the version table on every writable open, so opened_version then equals it.
        /// </summary>
        public readonly Version version = new Version(1, 2);
        /// <summary>
        /// Assumed when a read-only archive has no row in its version table.
        /// </summary>
        public static readonly Version first_version = new Version(1, 0);
        /// <summary>
        /// Set by the constructor: the stored version for a read-only file, otherwise a copy of
        /// version.
        /// </summary>
        public Version opened_version;
        private struct FileContainer
        {
            /// <summary>
            /// The file key is the primary key; the file content is written and read as this
            /// table's blob for that key, not as a field.
            /// </summary>
            [PrimaryKey] public string value;
        }

        /// <summary>
        /// One part of a file whose length reached batch_size_in_bytes; rows share the key and are
        /// put back in order by part.
        /// </summary>
        private struct BatchContainer
        {
            public string key;
            public int part;
            public byte[] bytes;

            /// <summary>
            /// A null bytes argument becomes an empty array, so bytes is never null; part defaults
            /// to -1 when not given.
            /// </summary>
            public static BatchContainer create(string key, int part = -1, byte[] bytes = null)
            {
                return new BatchContainer
                {
                    key = key,
                    part = part,
                    bytes = bytes ?? new byte[0]
                };
            }
        }

        private class ArchiveVersionTable
        {
            public int major;
            public int minor;
        }

        private struct KeyValueStorageV12
        {
            // there is no primary key
            public string key;
            /// <summary>
            /// Several rows may share one key when a value is chunked; the lack of a primary key is
            /// also what _is_lastest_version_of_key_value_storage checks for.
            /// </summary>
            public byte[] value;
        }
        
        public const string ArchiveVersionKey = "__version__";
        public const string FileTableKey = "__files__";
        public const string BatchesTableKey = "__batches__";
        /// <summary>
        /// For example, the name "settings" formats to "__key_value_storage(settings)__".
        /// </summary>
        public const string KeyValueStorageKeyTemplate = "__key_value_storage({0})__";

        public static string Create_Arbitrary_Key_Value_Storage_Table_Name(string name)
        {
            return string.Format(KeyValueStorageKeyTemplate, name);
        }

        public Database database { get; }
        /// <summary>
        /// Default 600,000,000 bytes; the same limit splits key-value values and file streams.
        /// </summary>
        public int batch_size_in_bytes { get; set; } = 600000000;

        /// <summary>
        /// The SHA-256 of the UTF-8 path, as 64 lowercase hex digits plus ".tmp", in the system
        /// temp directory; the same path always maps to the same temp file.
        /// </summary>
        public static string get_temp_filename(string complete_path)
        {
            using var hasher = SHA256.Create();

            var hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(complete_path));
            var sb = new StringBuilder();

            foreach (var b in hash)
            {
                sb.Append(b.ToString("x2"));
            }

            return Path.Combine(Path.GetTempPath(), $"{sb.ToString()}.tmp");
        }

        public static bool is_valid_archive(string location)
        {
            return Database.is_valid_database(location);
        }

        public static Archiver open_at(string location, bool overwrite)
        {
            return new Archiver(location, overwrite);
        }

        public static void log(string message)
        {
            Serilog.Log.Logger.Information($"Archiver: {message}");
        }

        /// <summary>
        /// The original file is copied to the temp path, writer runs against an archive opened
        /// there, and the result is copied back over location before the temp file is deleted.
        /// </summary>
        public static void save_transaction_with_backup(string location, Action<Archiver> writer)
        {
            log("save_transaction_with_backup");
            var temp_location = get_temp_filename(location);
            // Checked on the original before copying, because it decides below whether the temp
            // copy is opened or replaced.
            bool exist = is_valid_archive(location);

            if (File.Exists(location))
            {
                try
                {
                    log("Attempt to make backup of file.");
                    File.Copy(location, temp_location, true);
                    log("Backup file created");
                }
                catch (Exception e)
                {
                    throw new ArchiverBackupException(e.Message);
                }
            }

            // When location was missing or not a valid archive, overwrite gives a fresh database
            // at the temp path instead of opening the copied bytes.
            using (var archive = open_at(temp_location, overwrite: !exist))
            {
                try
                {
                    log("About to begin writing in Database.");
                    writer(archive);
                    log("Finished writing in Database and attempting to copy the file back.");
                    // The copy back runs inside the using block, before the archive is disposed.
                    File.Copy(temp_location, location, true);
                    log("File has been saved successfully and copied back to user's location.");
                }
                catch (Exception e)
                {
                    // Failures from writer and from the copy back both surface as
                    // ArchiverWriteException with only the message; on this path the delete below
                    // is not reached and the temp file remains.
                    throw new ArchiverWriteException(e.Message);
                }
            }
            // A failed delete of the temp file is ignored; the saved file is already at location.
            try
            {
                File.Delete(temp_location);
                log("Deleted the file in the temporary location.");
            }
            catch (Exception)
            {
                // file deletion failed, whatever, no one cares about this
            }
        }

        public void Dispose()
        {
            database.Dispose();
        }

        private Archiver(string location, bool overwrite)
        {
            database = Database.open_at(location, overwrite);
            // On an existing read-only file nothing is written: no version stamp and no table
            // creation.
            if (!FileExtension.exists_and_is_readonly(location))
            {
                if (!database.exist_table(ArchiveVersionKey))
                {
                    database.create_table<ArchiveVersionTable>(ArchiveVersionKey);
                }
                else
                {
                    // Clearing before the insert keeps exactly one version row in the table.
                    database.clear_table(ArchiveVersionKey);
                }
                
                database.add_table_entries(ArchiveVersionKey, new ArchiveVersionTable
                {
                    major = version.Major, minor = version.Minor
                });
                // A writable open always reports the current version, whatever version the file
                // held before.
                opened_version = version.DeepCopyClone();
                
                if (!database.exist_table(FileTableKey))
                    database.create_table_with_big_blob<FileContainer>(FileTableKey);

                if (!database.exist_table(BatchesTableKey))
                    database.create_table<BatchContainer>(BatchesTableKey);
            }
            else
            {
                // With no version row, the archive is treated as version 1.0.
                var version_info = database.get_all_table_entries<ArchiveVersionTable>(ArchiveVersionKey).FirstOrDefault();
                opened_version = version_info != null ? new Version(version_info.major, version_info.minor) : first_version.DeepCopyClone();
            }
        }

        public bool exist_key_value_storage(string table_name)
        {
            return database.exist_table(Create_Arbitrary_Key_Value_Storage_Table_Name(table_name));
        }

        public void create_key_value_storage(string table_name)
        {
            database.create_table<KeyValueStorageV12>(Create_Arbitrary_Key_Value_Storage_Table_Name(table_name));
        }

        /// <summary>
        /// please do not use this function repeatedly. consider using get_all_rows_from_key_value_storage instead
        /// </summary>
        public IEnumerable<ValueTuple<string, byte[]>> get_all_key_value_pairs(string table_name)
        {
            // Rows are yielded as stored: a chunked value appears as several pairs whose bytes
            // still carry the part index and length headers.
            table_name = Create_Arbitrary_Key_Value_Storage_Table_Name(table_name);
            foreach (var key_value in database.get_all_table_entries<KeyValueStorageV12>(table_name))
            {
                yield return (key_value.key, key_value.value);
            }
        }

        public void add_key_value_to_storage<T>(string table_name, string key, T value, Func<T, byte[]> converter)
        {
            add_key_value_to_storage(table_name, key, converter(value));
        }

        /// <summary>
        /// Reads every row with the current layout, drops the table, recreates it without a primary
        /// key and inserts the rows again; after this the latest-version check passes.
        /// </summary>
        private void _rebuild_to_latest_version_of_key_value_storage(string table_name, string formatted_table_name)
        {
            var previous_elements = database.get_all_table_entries<KeyValueStorageV12>(formatted_table_name).ToList();
            database.erase_table(formatted_table_name);
            create_key_value_storage(table_name);
            database.add_table_entries(formatted_table_name, previous_elements.ToArray());
        }

        private bool _is_lastest_version_of_key_value_storage(string formatted_table_name)
        {
            // -1 means the table has no primary key column, which is the current layout; any
            // primary key marks an older layout.
            if (database.get_primary_key_index(formatted_table_name) != -1)
                return false;
            return true;
        }

        public void add_key_value_to_storage(string table_name, string key, byte[] bytes)
        {
            var formatted_table_name = Create_Arbitrary_Key_Value_Storage_Table_Name(table_name);
            if (!_is_lastest_version_of_key_value_storage(formatted_table_name))
            {
                _rebuild_to_latest_version_of_key_value_storage(table_name, formatted_table_name);
            }
            // All rows for the key are removed first, so a new value replaces the old one whether
            // the old one was a single row or chunked.
            database.remove_entries_by_value(formatted_table_name, "key", key);
            // Values larger than batch_size_in_bytes are split into several rows under the same
            // key, each holding a part index and a chunk; other values go in as one raw row.
            if (bytes.Length <= batch_size_in_bytes)
            {
                var key_value = new KeyValueStorageV12 {key = key, value = bytes};
                database.add_table_entries(formatted_table_name, key_value);
                return;
            }

            var bit_builder = new BitBuilder();
            var i = 0;
            var key_values = new List<KeyValueStorageV12>();
            // Example with the default size: 1,300,000,000 bytes loops at i = 0, 600,000,000 and
            // 1,200,000,000, making parts 0, 1 and 2 of 600M, 600M and 100M bytes.
            for (; i < bytes.Length; i += batch_size_in_bytes)
            {
                // Each row holds a 4-byte part index, a 4-byte length and the chunk; flush empties
                // the builder, so no row carries an earlier chunk.
                bit_builder.add_int(key_values.Count);
                bit_builder.add_bytes(bytes.Skip(i).Take(batch_size_in_bytes).ToArray());
                var key_value = new KeyValueStorageV12() { key = key, value = bit_builder.flush() };
                key_values.Add(key_value);
            }
            
            database.add_table_entries(formatted_table_name, key_values.ToArray());
        }

        /// <summary>
        /// converter runs only when the key was found; otherwise value stays default and the result
        /// is false.
        /// </summary>
        public bool get_value_from_storage<T>(string table_name, string key, Func<byte[], T> converter, out T value)
        {
            value = default;
            if (!get_raw_value_from_storage(table_name, key, out var bytes))
                return false;
            
            value = converter(bytes);
            return true;
        }

        public IEnumerable<ValueTuple<string, byte[]>> get_all_rows_from_key_value_storage(string table_name)
        {
            table_name = Create_Arbitrary_Key_Value_Storage_Table_Name(table_name);
            // All rows are read once, grouped by key, and each group is joined by _get_value, so
            // chunked values come back whole.
            return from g in database.get_all_table_entries<KeyValueStorageV12>(table_name).GroupBy(kv => kv.key)
                select g.ToArray()
                into g
                select (g.First().key, _get_value(g));
        }

        public bool get_raw_value_from_storage(string table_name, string key, out byte[] value)
        {
            value = null;
            table_name = Create_Arbitrary_Key_Value_Storage_Table_Name(table_name);
            
            // Collects every row for the key, which is one row for a plain value and several for a
            // chunked one.
            var key_values = database.get_values_by_column<KeyValueStorageV12, string>(table_name, "key", key).ToArray();
            value = _get_value(key_values);

            return value != null;
        }

        private static byte[] _get_value(KeyValueStorageV12[] key_values)
        {
            if (key_values.Length == 0)
                return null;
            // A single row is returned raw: chunking happens only above batch_size_in_bytes, and
            // that always gives at least two rows, so a single row never has headers.
            if (key_values.Length == 1)
                return key_values.First().value;

            // Each row is decoded as a part index followed by length-prefixed bytes; sorting by
            // index restores the order whatever order the rows came in.
            var bytes_equence = (from t in key_values.Select(kv =>
                {
                    var reader = new BitReader(kv.value);
                    var index = reader.get_int();
                    var bytes = reader.get_bytes();
                    return (index, bytes);
                })
                orderby t.index select t.bytes).ToArray();

            // The output length is the sum of the part lengths, e.g. 600M + 600M + 100M =
            // 1,300,000,000.
            var bytes = new byte[bytes_equence.Sum(l => l.Length)];
            var current_index = 0;
            foreach (var part in bytes_equence)
            {
                Array.Copy(part, 0, bytes, current_index, part.Length);
                current_index += part.Length;
            }

            return bytes;
        }

        public void remove_arbitrary_value_table(string table_key)
        {
            database.erase_table(Create_Arbitrary_Key_Value_Storage_Table_Name(table_key));
        }

        public void create_file_from_file(string file_key, string file_location)
        {
            // A missing source file is skipped with no error and nothing stored.
            if (!File.Exists(file_location))
                return;
            // FileShare.ReadWrite lets the source be read while other handles still have it open
            // for writing.
            using var file = File.Open(file_location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Disposing this stream at the end of the method is what stores the copied bytes in
            // the database.
            using var to = serialize_overwrite(file_key);
            file.CopyTo(to);
        }

        public void extract_file(string key, string extraction_location)
        {
            // deserialize returns null for a key held in neither table, so this method needs the
            // key to exist.
            using var from = deserialize(key);
            using var to = File.Create(extraction_location);
            from.CopyTo(to);
        }
        
        public bool file_exists(string file_key)
        {
            // A key counts as present if it has a row in either the single-blob table or the
            // batches table.
            return database.get_values_that_exist_in_table(FileTableKey, "value", file_key).Any()
                || database.get_values_that_exist_in_table(BatchesTableKey, "key", file_key).Any();
        }
        
        public Stream serialize_overwrite(string file_key)
        {
            // Removing the key from both tables first means that, after the write, the key lives
            // in exactly one of them.
            remove_files(file_key);
            return new BatchingStream(this, file_key);
        }

        public Stream deserialize(string file_key)
        {
            // The single-blob table is checked first and read as a stream straight from the
            // database.
            if (database.get_values_that_exist_in_table(FileTableKey, "value", file_key).Any())
            {
                return database.get_blob_reader<FileContainer>(FileTableKey, file_key);
            }

            if (database.get_values_that_exist_in_table(BatchesTableKey, "key", file_key).Any())
            {
                // Batched parts are ordered by part and joined in memory, so the whole file is
                // held in one MemoryStream.
                var bytes = database
                    .get_values_by_column<BatchContainer, string>(BatchesTableKey, "key", file_key)
                    .OrderBy(batch => batch.part)
                    .Select(batch => batch.bytes);
                var stream = new MemoryStream();
                foreach (var batch_container in bytes)
                {
                    stream.Write(batch_container, 0, batch_container.Length);
                }

                // Rewound so the caller reads from the first byte.
                stream.Position = 0;
                return stream;
            }

            return null;
        }
        
        public void clear_files()
        {
            // Both file tables are erased together, so small and batched files go at the same
            // time.
            database.erase_table(FileTableKey);
            database.erase_table(BatchesTableKey);
        }
        
        public void remove_files(params string[] file_keys)
        {
            database.remove_entries_by_value(FileTableKey, "value", file_keys);
            database.remove_entries_by_value(BatchesTableKey, "key", file_keys);
        }

        /// <summary>
        /// Buffers the entire file in memory until disposal. Listing IDisposable again makes the
        /// interface map to the Dispose below, so a using on a plain Stream reference still runs
        /// it.
        /// </summary>
        private class BatchingStream : MemoryStream, IDisposable
        {
            private readonly Archiver _archiver;
            private readonly string _file_key;

            public BatchingStream(Archiver archiver, string file_key)
            {
                _archiver = archiver;
                _file_key = file_key;
            }

            /// <summary>
            /// Flush first so the buffered bytes reach the database before the memory is released.
            /// </summary>
            public new void Dispose()
            {
                Flush();
                base.Dispose();
            }

            public override void Flush()
            {
                // The blob path is used only when Length is strictly below the limit; exactly
                // 600,000,000 bytes goes to batches as one part, unlike key-value storage, where a
                // value of that size stays in one row.
                if (Length < _archiver.batch_size_in_bytes)
                {
                    _archiver.database.add_table_entries(FileTableKey, new FileContainer {value = _file_key});
                    using var blob_writer = _archiver.database.write_blob_stream<FileContainer>(FileTableKey, _file_key, Length);
                    // CopyTo reads from the current position, which sits at the end after writing,
                    // so it is rewound first.
                    Position = 0;
                    CopyTo(blob_writer);
                }
                else
                {
                    _archiver.database.add_table_entries(BatchesTableKey, _get_batches());
                }
                
                base.Flush();
            }
            
            private IEnumerable<BatchContainer> _get_batches()
            {
                Position = 0;
                var complete_buffer = GetBuffer();
                // Ceiling division: 1,300,000,000 bytes gives 2 + 1 = 3 parts, and 1,200,000,000
                // gives 2 + 0 = 2.
                var part_count = Length / _archiver.batch_size_in_bytes +
                                 Convert.ToInt32((Length % _archiver.batch_size_in_bytes) != 0);
                for (var i = 0; i < part_count; i++)
                {
                    var index = _archiver.batch_size_in_bytes * i;
                    // GetBuffer can return an array longer than Length, so each part is bounded by
                    // Length and the final part is shorter.
                    var length = Math.Min(Length - index, _archiver.batch_size_in_bytes);
                    var container = BatchContainer.create(_file_key, i, new byte[length]);
                    Array.Copy(complete_buffer, index, container.bytes, 0, length);
                    yield return container;
                }
            }
        }
    }
}
