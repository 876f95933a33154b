/*
 * Wraps a database as an archive that stores named files and named key-value tables, choosing
 * between one blob row and several numbered part rows by a byte-size threshold. The constructor
 * stamps the format version and makes sure the file and batch tables exist when the archive may be
 * written. File writes go through a memory-buffered stream that commits everything to the database
 * when it is disposed. Reads look up the blob table first and otherwise join the parts back
 * together in part order. A static helper runs a writer against a temporary copy and then copies
 * the result over the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace LORRAVIA.IO
{
    public class Archiver : IDisposable
    {
        #region Members

        public const string ArchiveVersionKey = "__version__";
        public const string FileTableKey      = "__files__";
        public const string BatchesTableKey   = "__batches__";

        /// <summary>
        /// Formats a key-value table name, for example "tiles" becomes
        /// "__key_value_storage(tiles)__", so these tables stay apart from the fixed tables above.
        /// </summary>
        public const string KeyValueStorageKeyTemplate = "__key_value_storage({0})__";

        public static string Create_Arbitrary_Key_Value_Storage_Table_Name(string name)
        {
            return string.Format(KeyValueStorageKeyTemplate, name);
        }

        /// <summary>
        /// Version of Archive that was just opened at this location (this version is constant, use opened_version)
        /// </summary>
        public readonly System.Version version = new System.Version(1, 2);

        /// <summary>
        /// First version of the archiver
        /// </summary>
        public static readonly System.Version first_version = new System.Version(1, 0);

        /// <summary>
        /// Version of the archive that was opened at this location.  If the database is opened at a version
        /// older than the one indicated here, you are to re-serialize wtih the latest versions
        /// </summary>
        public System.Version opened_version;

        /// <summary>
        /// Underlying database this Archiver wraps
        /// </summary>
        public Database database { get; }

        /// <summary>
        /// Threshold shared by file streaming and key-value storage: a payload shorter than this is
        /// stored whole, otherwise it is split into parts of this size. Reads sort parts by their
        /// stored index and not by this value, so changing it does not affect reading data already
        /// written.
        /// </summary>
        public int batch_size_in_bytes { get; set; } = 600000000;

        private Archiver(string location, bool overwrite)
        {
            // The version and table setup below runs only when the location is not an existing
            // read-only archive; in that case the stored version is only read.
            this.database = Database.open_at(location, overwrite);

            // exists_and_is_readonly is true if the archive was already present and it was opened purely for read
            if (!FileExtension.exists_and_is_readonly(location))
            {
                // Always clear version/ erase on every open! (and only add of we are going to write to the db)
                if (!database.exist_table(ArchiveVersionKey))
                    database.create_table<ArchiveVersionTable>(ArchiveVersionKey);
                else
                    database.clear_table(ArchiveVersionKey);
                // Clearing the table first keeps a single version row, so the read path's
                // FirstOrDefault sees the current version.
                database.add_table_entries(ArchiveVersionKey, new ArchiveVersionTable { major = version.Major, minor = version.Minor });

                // The version opened at, set to Archiver.version, assumed to be a deep copy.
                opened_version = CollectionUtil.DeepCopyClone(version);

                // Small files live here as blob rows keyed by file name; larger ones go to the
                // batches table.
                if (!database.exist_table(FileTableKey))
                    database.create_table_with_big_blob<FileContainer>(FileTableKey);

                // This is required for write streaming
                if (!database.exist_table(BatchesTableKey))
                    database.create_table<BatchContainer>(BatchesTableKey);
            }
            else
            {
                var archive_version = database.get_all_table_entries<ArchiveVersionTable>(ArchiveVersionKey).FirstOrDefault();
                // An archive with no version row is treated as the first format, 1.0.
                opened_version = archive_version != null ? new System.Version(archive_version.major, archive_version.minor) : CollectionUtil.DeepCopyClone(first_version);
            }
        }

        public static bool is_valid_archive(string location)
        {
            return Database.is_valid_database(location);
        }

        public static Archiver open_at(string location, bool overwrite)
        {
            return new Archiver(location, overwrite);
        }

        /// <summary>
        /// Copies the archive to a temp file, runs the writer against that copy, and copies it back
        /// only if the writer returns. On failure the original file is left as it was. Any writer
        /// or copy-back failure becomes an ArchiverWriteException.
        /// </summary>
        public static void save_transaction_with_backup(string location, Action<Archiver> writer)
        {
            var backup    = get_temp_filename(location);
            // This is checked before the copy so that a missing or invalid archive is opened with
            // overwrite, which gives the writer a fresh database.
            var is_exists = is_valid_archive(location);

            if (File.Exists(location))
            {
                try
                {
                    File.Copy(location, backup, true);
                }
                catch (Exception e)
                {
                    throw new ArchiverBackupException(e.Message);
                }
            }

            // Save state at backup
            using (var archive = open_at(backup, !is_exists))
            {
                try
                {
                    writer(archive);
                    // Copies back inside the using block, before the archive is disposed.
                    File.Copy(backup, location, true);
                }
                catch (Exception e)
                {
                    throw new ArchiverWriteException(e.Message);
                }
            }

            // A temp file that cannot be deleted is left behind, and the save still counts as
            // successful.
            try
            {
                // Remove temporary file
                File.Delete(backup);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One slice of a large file: key is the file key and part is its zero-based position.
        /// create replaces null bytes with an empty array.
        /// </summary>
        struct BatchContainer
        {
            public string key;

            public int part;

            public byte[] bytes;

            public static BatchContainer create(string key, int part = -1, byte[] bytes = null)
            {
                return new BatchContainer { key = key, part = part, bytes = bytes ?? new byte[0] };
            }
        }

        class ArchiveVersionTable
        {
            public int major;

            public int minor;
        }

        /// <summary>
        /// Holds every write in memory and commits them only on Flush, so the whole file is in
        /// memory until the stream is disposed. Listing IDisposable again makes a using block on
        /// the returned Stream call the Dispose below.
        /// </summary>
        class BatchingStream : MemoryStream, IDisposable
        {
            private readonly Archiver _archiver;

            private readonly string _file_key;

            public BatchingStream(Archiver archiver, string file_key)
            {
                _archiver = archiver;

                _file_key = file_key;
            }

            public new void Dispose()
            {
                Flush();
                base.Dispose();
            }

            public override void Flush()
            {
                // Under the threshold the buffered bytes go to a blob whose length is reserved up
                // front. The position is rewound to 0 because writes leave it at the end, and
                // without the rewind CopyTo would copy nothing.
                if (this.Length < _archiver.batch_size_in_bytes)
                {
                    _archiver.database.add_table_entries(FileTableKey, new FileContainer { value = _file_key });
                    using (var replacement_blob_stream = _archiver.database.write_blob_stream<FileContainer>(FileTableKey, _file_key, this.Length))
                    {
                        this.Position = 0;
                        this.CopyTo(replacement_blob_stream);
                    }
                }
                else
                {
                    // At or above the threshold, each slice is added as a separate row in the
                    // batches table, and the blob table gets no entry.
                    _archiver.database.add_table_entries(BatchesTableKey, _get_batches());
                }

                base.Flush();
            }


            /// <summary>
            /// Yields slices lazily, so they are made one at a time as add_table_entries enumerates
            /// them. GetBuffer gives the backing array without a copy. That array can be longer
            /// than Length, which is why slice lengths are clamped to Length.
            /// </summary>
            private IEnumerable<BatchContainer> _get_batches()
            {
                this.Position = 0;

                var complete_buffer = this.GetBuffer();

                // Ceiling division. For example, 1,500,000,000 bytes at 600,000,000 gives 2 + 1 =
                // 3 parts of 600M, 600M and 300M. An exact multiple adds no extra part.
                var part_count = this.Length / _archiver.batch_size_in_bytes + Convert.ToInt32(this.Length % _archiver.batch_size_in_bytes != 0);

                for (var i = 0; i < part_count; i++)
                {
                    var part_ndx = _archiver.batch_size_in_bytes * i;
                    var part_len = Math.Min(this.Length - part_ndx, _archiver.batch_size_in_bytes);

                    var part = BatchContainer.create(_file_key, i, new byte[part_len]);
                    Array.Copy(complete_buffer, part_ndx, part.bytes, 0, part_len);
                    yield return part;
                }
            }
        }

        struct FileContainer
        {
            [PrimaryKey]
            public string value;
        }

        #endregion

        /// <summary>
        /// Maps a path to a fixed temp file: the 64 lowercase hex characters of the SHA-256 of its
        /// UTF-8 bytes, plus ".tmp". The same path always gives the same name.
        /// </summary>
        public static string get_temp_filename(string complete_path)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash     = sha256.ComputeHash(Encoding.UTF8.GetBytes(complete_path));
                var sBuilder = new StringBuilder();

                foreach (var t in hash)
                {
                    sBuilder.Append(t.ToString("x2"));
                }

                return Path.Combine(Path.GetTempPath(), $"{sBuilder}.tmp");
            }
        }

        public void Dispose()
        {
            database.Dispose();
        }

        public bool exist_key_value_storage(string table_name) => database.exist_table(Create_Arbitrary_Key_Value_Storage_Table_Name(table_name));
        public void create_key_value_storage(string table_name) => database.create_table<KeyValueStorageV12>(Create_Arbitrary_Key_Value_Storage_Table_Name(table_name));

        /// <summary>
        /// Turns the value into bytes with the caller's converter, then stores them through the
        /// byte overload below.
        /// </summary>
        public void add_key_value_to_storage<T>(string table_name, string key, T value, Func<T, byte[]> converter)
        {
            add_key_value_to_storage(table_name, key, converter(value));
        }

        #region LIZARD_TILE       

        /// <summary>
        /// Moves the rows out of a table whose layout is outdated: it reads them into memory, drops
        /// the table, recreates it in the current layout and writes the rows back. The ToList call
        /// is needed because the rows must be read before the table is erased.
        /// </summary>
        private void _rebuild_to_latest_version_of_key_value_storage(string table_name, string formatted_table_name)
        {
            // Read all entries from the outdated table
            var key_value_storages = database.get_all_table_entries<KeyValueStorageV12>(formatted_table_name).ToList();

            // Nuke the table as it is an outdated state
            database.erase_table(formatted_table_name);

            // Re-create tht table in the new state
            create_key_value_storage(table_name);

            // Add everything back
            database.add_table_entries(formatted_table_name, key_value_storages.ToArray());
        }

        /// <summary>
        /// The current layout has no primary key column, shown by index -1. Any other index makes
        /// the next add rebuild the table.
        /// </summary>
        private bool _is_lastest_version_of_key_value_storage(string formatted_table_name) => database.get_primary_key_index(formatted_table_name) == -1;
        
        /// <summary>
        /// Replaces every row for the key, so duplicate keys never pile up. Note that this method
        /// does not create the table; it expects create_key_value_storage to have been called.
        /// </summary>
        public void add_key_value_to_storage(string table_name, string key, byte[] bytes)
        {
            var formatted_table_name = Create_Arbitrary_Key_Value_Storage_Table_Name(table_name);
            if (!_is_lastest_version_of_key_value_storage(formatted_table_name))
                _rebuild_to_latest_version_of_key_value_storage(table_name, formatted_table_name);

            // remove any preexisting entries with same key
            database.remove_entries_by_value(formatted_table_name, nameof(KeyValueStorageV12.key), key);

            // No batching needed!
            if (bytes.Length < batch_size_in_bytes)
            {
                var element = new KeyValueStorageV12
                {
                    key   = key,
                    value = bytes,
                };

                database.add_table_entries(formatted_table_name, element);
            }
            // Batching needed!  Strategy: batch it into raw bytes, but first use a bit builder to get part and key index
            else
            {
                // Each part row holds its part index as an int, followed by the slice bytes. For
                // example, 1,300,000,000 bytes at the default size give rows with indexes 0, 1 and
                // 2, holding 600M, 600M and 100M bytes. All rows share the same key.
                var bit      = new BitBuilder();
                var ndx      = 0;
                var elements = new List<KeyValueStorageV12>();

                for (; ndx < bytes.Length; ndx += batch_size_in_bytes)
                {
                    bit.add_int(elements.Count);
                    bit.add_bytes(bytes.Skip(ndx).Take(batch_size_in_bytes).ToArray());

                    var element = new KeyValueStorageV12
                    {
                        key   = key,
                        value = bit.flush(),
                    };

                    elements.Add(element);
                }

                // All parts are written in one call, after the earlier rows for this key have been
                // removed.
                database.add_table_entries<KeyValueStorageV12>(formatted_table_name, elements.ToArray());
            }
        }

        /// <summary>
        /// Returns false and leaves value at default when the key is absent. The converter runs
        /// only when bytes are found.
        /// </summary>
        public bool get_value_from_storage<T>(string table_name, string key, Func<byte[], T> converter, out T value)
        {
            value = default(T);
            if (!get_raw_value_from_storage(table_name, key, out var bytes))
                return false;

            value = converter(bytes);

            return true;
        }

        public bool get_raw_value_from_storage(string table_name, string key, out Byte[] value)
        {
            value      = null;
            table_name = Create_Arbitrary_Key_Value_Storage_Table_Name(table_name);
            var arb_entries = database.get_values_by_column<KeyValueStorageV12, string>(table_name, nameof(KeyValueStorageV12.key), key).ToArray();
            if (arb_entries.Length == 0)
                return false;

            // Simple case! Value is not batched, return bytes
            if (arb_entries.Length == 1)
            {
                // A single row is returned exactly as stored.
                value = arb_entries.First().value;
                return true;
            }

            // Batched! Assume no gaps in the part numbering
            var complete = arb_entries
                           .Select(kv =>
                                   {
                                       // Each row splits back into its part index and its slice,
                                       // mirroring the BitBuilder layout used when adding.
                                       var bit = new BitReader(kv.value);
                                       var part_num = bit.get_int();
                                       var bytes = bit.get_bytes();
                                       return (index: part_num, bytes: bytes);
                                   })
                           .OrderBy(t => t.index)
                           .Select(t => t.bytes).ToArray();

            // Sizes the result from the slice lengths, then concatenates the slices in ascending
            // part order.
            var final = new byte[complete.Sum(l => l.Length)];

            int ndx = 0;
            foreach (var array in complete)
            {
                Array.Copy(array, 0, final, ndx, array.Length);
                ndx += array.Length;
            }

            value = final;
            return true;
        }

        public void remove_arbitrary_value_table(string table_key) => database.erase_table(Create_Arbitrary_Key_Value_Storage_Table_Name(table_key));

        private struct KeyValueStorageV12
        {
            public string key;
            public byte[] value;

        }
        #endregion

        /// <summary>
        /// Does nothing if the source file is missing. Disposing the stream from
        /// serialize_overwrite is what writes the copied bytes to the database.
        /// </summary>
        public void create_file_from_file(string file_key, string file_location)
        {
            if (!File.Exists(file_location))
                return;

            using (var file_to_write = File.Open(file_location, FileMode.Open))
            {

                using (var blob_to_create_key = serialize_overwrite(file_key))
                {
                    file_to_write.CopyTo(blob_to_create_key);
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates or creates the target before the stored bytes are copied in.
        /// </summary>
        public void extract_file(string key, string extraction_location)
        {
            using (var read_from_archive = deserialize(key))
            {
                using (var write_to_extraction = File.Open(extraction_location, FileMode.Create))
                {
                    read_from_archive.CopyTo(write_to_extraction);
                }
            }
        }

        /// <summary>
        /// A key counts as present if it has a blob row or any batch part.
        /// </summary>
        public bool file_exists(string file_key)
        {
            if (database.get_values_that_exist_in_table<string>(FileTableKey, nameof(FileContainer.value), file_key).Any())
                return true;

            if (database.get_values_that_exist_in_table<string>(BatchesTableKey, nameof(BatchContainer.key), file_key).Any())
                return true;

            return false;
        }

        /// <summary>
        /// Add a file with key, having _raw bytes_.
        ///
        /// Below the batch size, the file is stored in a blob table, otherwise in batches.
        /// </summary>
        public Stream serialize_overwrite(string file_key)
        {
            // Removes the key from both tables first, so a file that moves between blob and batch
            // storage leaves no stale rows behind. Nothing new is stored until the returned stream
            // is disposed.
            remove_files(file_key);
            return new BatchingStream(this, file_key);
        }

        /// <summary>
        /// Returns a blob reader when the key has a blob row. Otherwise it returns a new
        /// MemoryStream built from the batch parts in part order and rewound to 0. It returns null
        /// when the key is in neither table.
        /// </summary>
        public Stream deserialize(string file_key)
        {
            if (database.get_values_that_exist_in_table<string>(FileTableKey, nameof(FileContainer.value), file_key).Any())
                return database.get_blob_reader<FileContainer>(FileTableKey, file_key);

            if (database.get_values_that_exist_in_table<string>(BatchesTableKey, nameof(BatchContainer.key), file_key).Any())
            {
                var batches = database.get_values_by_column<BatchContainer, string>(BatchesTableKey, nameof(BatchContainer.key), file_key)
                                      .OrderBy((batch) => batch.part)
                                      .Select((batch) => batch.bytes);

                var final_stream = new MemoryStream();
                foreach (var batch in batches)
                    final_stream.Write(batch, 0, batch.Length);
                final_stream.Position = 0;

                return final_stream;
            }

            return null;
        }

        public void clear_files()
        {
            // Drops both file tables but leaves the version and key-value tables alone.
            database.erase_table(FileTableKey);
            database.erase_table(BatchesTableKey);
        }

        public void remove_files(params string[] file_keys)
        {
            // Every given key is removed from both the blob table and the batch table.
            database.remove_entries_by_value(FileTableKey, nameof(FileContainer.value), (object[])file_keys);
            database.remove_entries_by_value(BatchesTableKey, nameof(BatchContainer.key), (object[])file_keys);
        }
    }

    /// <summary>
    /// Carries only the message of the copy failure that caused it.
    /// </summary>
    public class ArchiverBackupException : Exception
    {
        public ArchiverBackupException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Carries only the message of the writer or copy-back failure that caused it.
    /// </summary>
    public class ArchiverWriteException : Exception
    {
        public ArchiverWriteException(string message) : base(message)
        {
        }
    }
}
