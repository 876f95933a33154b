/*
 * Reads two families of data files. The first is a pair of files: a text index whose '#'-level
 * headings carry byte positions, names and token lines, and a signed binary file that is read
 * either directly or after extracting it from a single-entry zip into a temporary file. Callers
 * must call Open (or OpenIdx for the index alone) before any Seek, Has, Get or Read call, seek to
 * a named section, then pull typed values in raw binary form or in a debug text form chosen by the
 * index signature. The second family reads delimited text files in fixed-size line batches, parses
 * each batch on its own task, and gathers the results in file order, with subclasses mapping
 * column indexes to setter delegates. A small helper builds file-dialog filter strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Holds the section tree parsed from the index plus one open reader per file. Reads only make
    /// sense after a successful seek, because the binary stream is positioned by the section's
    /// stored byte offset.
    /// </summary>
    public class BinIdxReader
    {
        public const string IDX_SIGNATURE = "RFCBINIDXFILE1_IDX";
        public const string BIN_SIGNATURE = "RFCBINIDXFILE1_BIN";
        /// <summary>
        /// The index's first line may be either signature, each optionally followed by "_DEBUG".
        /// The zip form means the binary data lives in a zip beside the index.
        /// </summary>
        public const string ZIP_SIGNATURE = IDX_SIGNATURE + "_ZIP";
        /// <summary>
        /// Nameless root node whose children are the top-level sections. Each Open or OpenIdx
        /// replaces it, and Close clears it.
        /// </summary>
        protected SubSection sub_root;
        /// <summary>
        /// Node of the most recent successful seek. SeekToSubSection(name) searches below it.
        /// </summary>
        protected SubSection last_sub;
        protected BinaryReader bin_reader;
        protected StreamReader idx_reader;
        protected bool m_debug_mode;
        protected bool m_is_zip;
        /// <summary>
        /// Path of the binary file extracted from the zip. It is null when nothing was extracted or
        /// once the file has been deleted.
        /// </summary>
        protected string m_temp_file_to_delete;
        /// <summary>
        /// When true, Close leaves the extracted file in place so a later Open reuses it instead of
        /// extracting again. Deletion then waits for the application exit handler.
        /// </summary>
        protected bool m_retain_temp_uncompressed;
        public BinIdxReader()
        {
            sub_root = null;
            last_sub = null;
            m_debug_mode = false;
            m_is_zip = false;
            m_retain_temp_uncompressed = false;
        }
        /// <summary>
        /// Takes effect only for Open calls made afterwards. It subscribes to
        /// Application.Current.Exit, so it needs a running WPF Application. Repeated calls add
        /// repeated handlers, which is harmless because the first run nulls the path.
        /// </summary>
        public void set_keep_uncompressed_till_end()
        {
            m_retain_temp_uncompressed = true;
            // register handler
            Application.Current.Exit += new ExitEventHandler(CleanupHandler);
        }

        /// <summary>
        /// Opens only the index, so token and section queries work but Seek and Read have no binary
        /// stream. The index path is filePath with its extension swapped, e.g. "run.bin" with "idx"
        /// gives "run.idx". On any failure the index reader is closed and false is returned.
        /// </summary>
        public bool OpenIdx(string filePath, string idx_extension)
        {
            var worked = true;
            // A fresh root keeps a second open from appending sections to the previous tree.
            sub_root = new SubSection();
            last_sub = null;
            try
            {
                var input = Alphaleonis.Win32.Filesystem.File.Open(Alphaleonis.Win32.Filesystem.Path.ChangeExtension(filePath, idx_extension), FileMode.Open, FileAccess.Read, FileShare.Read);
                idx_reader = new StreamReader(input);
            }
            catch
            {
                worked = false;
                idx_reader = null;
            }
            if (worked)
            {
                worked = read_idx_signature();
            }
            if (worked)
            {
                worked = ReadTOC();
            }
            if (!worked)
            {
                if (idx_reader != null)
                {
                    idx_reader.Close();
                }
                return false;
            }
            return worked;
        }
        /// <summary>
        /// Order matters: the index signature is read first because it sets both zip mode and debug
        /// mode. Only then is the binary file (or its extracted copy) opened and its signature
        /// checked, and the table of contents is read last. Both readers are closed if any step
        /// fails.
        /// </summary>
        public bool Open(string filePath, string idx_extension, string bin_extension)
        {
            var worked = true;
            sub_root = new SubSection();
            last_sub = null;
            try
            {
                var input = Alphaleonis.Win32.Filesystem.File.Open(Alphaleonis.Win32.Filesystem.Path.ChangeExtension(filePath, idx_extension), FileMode.Open, FileAccess.Read, FileShare.Read);
                idx_reader = new StreamReader(input);
            }
            catch
            {
                worked = false;
                idx_reader = null;
            }
            if (worked)
            {
                worked = read_idx_signature();
            }
            // Default binary path is filePath with bin_extension, e.g. "run.idx" with "dat" gives
            // "run.dat".
            var bin_file_to_read = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(filePath, bin_extension);
            if (worked && m_is_zip)
            {
                // In retain mode, a temp file left by an earlier Open is reused. Otherwise the zip
                // with the same base name and extension "zip" is extracted anew.
                if (!m_retain_temp_uncompressed || m_temp_file_to_delete == null)
                {
                    var zip_file = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(filePath, "zip");
                    worked = uncompress_zip(zip_file, bin_extension);
                }
                // The extracted temp file replaces the normal binary path for the open below.
                bin_file_to_read = m_temp_file_to_delete;
            }
            // This runs even after an earlier failure. If the path is null or missing, the
            // exception is caught and worked becomes false.
            try
            {
                var input = Alphaleonis.Win32.Filesystem.File.Open(bin_file_to_read, FileMode.Open, FileAccess.Read, FileShare.Read);
                bin_reader = new BinaryReader(input);
            }
            catch
            {
                worked = false;
                bin_reader = null;
            }
            if (worked)
            {
                worked = read_bin_signature();
            }
            if (worked)
            {
                worked = ReadTOC();
            }
            if (!worked)
            {
                if (idx_reader != null)
                {
                    idx_reader.Close();
                }
                if (bin_reader != null)
                {
                    bin_reader.Close();
                }
                return false;
            }
            return worked;
        }
        /// <summary>
        /// Deletes the extracted temp file unless retain mode is on, and drops the section tree.
        /// Has, Get and Seek calls then need a new Open.
        /// </summary>
        public void Close()
        {
            bin_reader?.Close();
            idx_reader.Close();
            if (!m_retain_temp_uncompressed && m_temp_file_to_delete != null && m_temp_file_to_delete.Length > 0)
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(m_temp_file_to_delete))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(m_temp_file_to_delete);
                }
                m_temp_file_to_delete = null;
            }
            sub_root = null;
            last_sub = null;
        }
        /// <summary>
        /// Matches a top-level section by exact name, taking the first match. On success it records
        /// the section as last_sub so the single-name SeekToSubSection looks beneath it.
        /// </summary>
        public bool SeekToSection(string name)
        {
            if (sub_root == null) return false;
            var section = sub_root.find_sub(name);
            if (section == null) return false;
            if (Seek(section))
            {
                last_sub = section;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Searches only the children of the last seeked node, so it is meant to follow
        /// SeekToSection. On success it moves last_sub one level deeper.
        /// </summary>
        public bool SeekToSubSection(string name)
        {
            if (sub_root == null && last_sub != null && last_sub.parent == sub_root) return false;
            var sub = last_sub.find_sub(name);
            if (sub == null) return false;
            if (Seek(sub))
            {
                last_sub = sub;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Always starts from the root, so it does not depend on any earlier seek.
        /// </summary>
        public bool SeekToSubSection(string section_name, string subsection_name)
        {
            if (sub_root == null) return false;
            var sec = sub_root.find_sub(section_name);
            if (sec == null) return false;
            var sub = sec.find_sub(subsection_name);
            if (sub == null) return false;
            if (Seek(sub))
            {
                last_sub = sub;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Seeks from the start of the binary file to the offset taken from the index text. It
        /// returns true only if the stream reports landing exactly there.
        /// </summary>
        protected bool Seek(SubSection sub)
        {
            var seeked = bin_reader.BaseStream.Seek(sub.pos, SeekOrigin.Begin);
            return seeked == sub.pos;
        }
        /// <summary>
        /// Like the other queries it walks sub_root, so it needs a successful Open first.
        /// </summary>
        public bool HasSection(string name)
        {
            var section = sub_root.find_sub(name);
            return section != null;
        }
        public bool HasSubSection(string section_name, string sub_name)
        {
            var sec = sub_root.find_sub(section_name);
            return sec != null && sec.find_sub(sub_name) != null;
        }
        /// <summary>
        /// Names come back in index order, top level only.
        /// </summary>
        public void GetSections(out List<string> sections)
        {
            sections = new List<string>();
            foreach (var sub in sub_root.subs)
            {
                sections.Add(sub.name);
            }
        }
        /// <summary>
        /// On success the out list is the section's own token list, not a copy, so changing it
        /// changes the tree. On a miss the caller gets a new empty list and false.
        /// </summary>
        public bool GetSectionTokens(string section_name, out List<string> tokens)
        {
            tokens = new List<string>();
            var section = sub_root.find_sub(section_name);
            if (section != null)
            {
                tokens = section.tokens;
                return true;
            }
            return false;
        }
        public bool GetSubSectionTokens(string section_name, string subsection_name, out List<string> tokens)
        {
            tokens = new List<string>();
            if (sub_root == null)
            {
                return false;
            }
            var section = sub_root.find_sub(section_name);
            if (section == null)
            {
                return false;
            }
            var subsection = section.find_sub(subsection_name);
            if (subsection == null)
            {
                return false;
            }
            tokens = subsection.tokens;
            return true;
        }
        /// <summary>
        /// In binary mode this reads a 4-byte little-endian integer. In debug mode it reads a
        /// 5-byte descriptor whose third byte is a base-52 digit n, then n+2 bytes of which the
        /// first n are ASCII digits. For example, descriptor[2] = 'e' gives 4, so 6 bytes are read
        /// and "1234" parses to 1234.
        /// </summary>
        public void Read(out Int32 val)
        {
            if (m_debug_mode)
            {
                var descriptor = bin_reader.ReadBytes(5);
                var readNum = base52toInt(descriptor[2]);
                var bytes = bin_reader.ReadBytes(readNum + 2);
                var strVal = Encoding.ASCII.GetString(bytes, 0, readNum);
                val = Convert.ToInt32(strVal);
                return;
            }
            val = bin_reader.ReadInt32();
        }
        public void Read(out double val)
        {
            if (m_debug_mode)
            {
                var descriptor = bin_reader.ReadBytes(5);
                var readNum = base52toInt(descriptor[2]);
                var bytes = bin_reader.ReadBytes(readNum + 2);
                var strVal = Encoding.ASCII.GetString(bytes, 0, readNum);
                val = Convert.ToDouble(strVal);
                return;
            }
            val = bin_reader.ReadDouble();
        }
        /// <summary>
        /// Debug form is a fixed 8 bytes, and the value is false only when byte 5 is the character
        /// '0'. The binary form is one byte where any non-zero value means true.
        /// </summary>
        public void Read(out bool val)
        {
            if (m_debug_mode)
            {
                var descriptor = bin_reader.ReadBytes(8);
                val = (descriptor[5] != '0');
                return;
            }
            var status = bin_reader.ReadByte();
            val = status != 0;
        }
        /// <summary>
        /// Debug length comes from three base-52 digits in descriptor bytes 1 to 3, e.g. "aBc"
        /// gives 0*2704 + 27*52 + 2 = 1406. The binary form is an Int32 length followed by that
        /// many bytes. ASCII decoding turns bytes above 127 into '?'.
        /// </summary>
        public void Read(out string val)
        {
            if (m_debug_mode)
            {
                var descriptor = bin_reader.ReadBytes(5);
                var readNum = base52toInt(descriptor[1], descriptor[2], descriptor[3]);
                var bytes = bin_reader.ReadBytes(readNum + 2);
                val = Encoding.ASCII.GetString(bytes, 0, readNum);
                return;
            }
            var len = bin_reader.ReadInt32();
            var bytes2 = bin_reader.ReadBytes(len);
            val = Encoding.ASCII.GetString(bytes2);
        }
        /// <summary>
        /// A heading line starts with one '#' per level and is followed by a position line and a
        /// name line, in that order. Other lines become tokens of the current node, and lines
        /// before the first heading are dropped. The first heading always becomes top level while
        /// the level counter starts at 1. Afterwards, equal depth adds a sibling, depth+1 adds a
        /// child, and a shallower heading climbs back up.
        /// </summary>
        protected bool ReadTOC()
        {
            string rstr = null;
            var worked = false;
            var last_level = 1;
            SubSection sub = sub_root;
            try
            {
                do
                {
                    worked = true;
                    rstr = idx_reader.ReadLine();
                    if (rstr != null)
                    {
                        int sub_level = 0;
                        for (var pos = 0; pos < rstr.Length; pos++)
                        {
                            if ('#' != rstr[pos])
                            {
                                break;
                            }
                            sub_level++;
                        }
                        if (sub_level > 0)
                        {
                            // this is a sub-heading
                            if (sub_level - last_level > 1)
                            {
                                // A jump of more than one level, e.g. '#' then '###', has no
                                // parent to attach to, so the whole read fails.
                                worked = false;
                                break;
                            }
                            // A missing or empty position or name line, including one cut off by
                            // end of file, fails the read.
                            var pos_str = idx_reader.ReadLine();
                            var subName = idx_reader.ReadLine();
                            if (subName == null || subName.Length == 0 || pos_str == null || pos_str.Length == 0)
                            {
                                worked = false;
                                break;
                            }

                            // A non-numeric position makes Convert.ToInt64 throw, which the catch
                            // below turns into false.
                            var pos = Convert.ToInt64(pos_str);
                            if (sub == sub_root)
                            {
                                sub = sub_root.add_sub(subName, pos);
                            }
                            else
                            {
                                if (sub_level == last_level)
                                {
                                    sub = sub.parent.add_sub(subName, pos);
                                }
                                else if (sub_level > last_level)
                                {
                                    sub = sub.add_sub(subName, pos);
                                }
                                else if (sub_level < last_level)
                                {
                                    // Climbs one parent per level of difference. From a '###'
                                    // node, a '#' heading climbs two steps to its level-1
                                    // ancestor, and the new section is then added to that
                                    // ancestor's parent, the root.
                                    for (int i = last_level; sub_level < i; i--)
                                    {
                                        sub = sub.parent;
                                    }
                                    sub = sub.parent.add_sub(subName, pos);
                                }
                                last_level = sub_level;
                            }
                        }
                        else
                        {
                            if (sub != sub_root)
                            {
                                sub.tokens.Add(rstr);
                            }
                        }
                    }
                } while (rstr != null);
            }
            catch (Exception)
            {
                // Any exception while reading or parsing makes the whole table of contents count
                // as unreadable.
                return false;
            }
            return worked;
        }
        /// <summary>
        /// Scans top-level section names from last to first with a case-sensitive Contains. It
        /// returns the first hit, or an empty string when none matches.
        /// </summary>
        public string get_last_sub_title_that_includes_string(string test)
        {
            for (int i = sub_root.subs.Count - 1; i >= 0; i--)
            {
                if (sub_root.subs[i].name.Contains(test))
                {
                    return sub_root.subs[i].name;
                }
            }
            return "";
        }
        /// <summary>
        /// For each top-level name containing test, the name is split on test and the last piece is
        /// parsed as an int. With test "run_", the names "run_3" and "run_12" give 12. It returns
        /// -1 when nothing matches. A name equal to test leaves no pieces and is skipped, while a
        /// non-numeric last piece makes int.Parse throw.
        /// </summary>
        public int get_highest_unique_id(string test)
        {
            string[] delimiter = new string[] { test };
            int highest_id = -1;
            for (int i = sub_root.subs.Count - 1; i >= 0; i--)
            {
                if (sub_root.subs[i].name.Contains(test))
                {
                    var ranges = sub_root.subs[i].name.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                    if (ranges.Length > 0)
                    {
                        var cur_id = int.Parse(ranges[ranges.Length - 1]);
                        if (cur_id > highest_id)
                            highest_id = cur_id;
                    }
                }
            }
            return highest_id;
        }

        /// <summary>
        /// Both flags are reset first so one file's mode never carries into the next open. Any
        /// first line other than the four accepted forms fails the open.
        /// </summary>
        protected bool read_idx_signature()
        {
            var idx_sig = idx_reader.ReadLine();
            m_debug_mode = false;
            m_is_zip = false;
            if (idx_sig == IDX_SIGNATURE)
            {
                return true;
            }
            else if (idx_sig == ZIP_SIGNATURE)
            {
                m_is_zip = true;
                return true;
            }
            else if (idx_sig == IDX_SIGNATURE + "_DEBUG")
            {
                m_debug_mode = true;
                return true;
            }
            else if (idx_sig == ZIP_SIGNATURE + "_DEBUG")
            {
                m_debug_mode = true;
                m_is_zip = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The signature is raw ASCII bytes at the start of the binary file, with no length prefix.
        /// A file shorter than the signature yields fewer bytes and returns false.
        /// </summary>
        protected bool read_bin_signature()
        {
            var descr = bin_reader.ReadBytes(BIN_SIGNATURE.Length);
            return descr != null && descr.Length == BIN_SIGNATURE.Length && Encoding.ASCII.GetString(descr) == BIN_SIGNATURE;
        }
        /// <summary>
        /// Lower-case 'a' to 'z' map to 0 to 25. Any other byte is treated as upper-case, so 'A' to
        /// 'Z' map to 26 to 51, e.g. 'C' gives 28.
        /// </summary>
        protected int base52toInt(byte b)
        {
            if (b >= 'a' && b <= 'z')
            {
                return b - 'a';
            }
            return b - 'A' + 26;
        }
        /// <summary>
        /// Three digits, most significant first, cover 0 to 52^3-1 = 140607.
        /// </summary>
        protected int base52toInt(byte b1, byte b2, byte b3)
        {
            return 0 + 52 * 52 * base52toInt(b1) + 52 * base52toInt(b2) + base52toInt(b3);
        }

        /// <summary>
        /// Tree node of the table of contents. The root keeps a null name and position 0, while
        /// every other node holds its section name, binary offset and token lines.
        /// </summary>
        protected class SubSection
        {
            internal string name;
            internal List<string> tokens;
            internal long pos;
            internal SubSection parent;
            internal List<SubSection> subs;

            internal SubSection()
            {
                parent = null;
                pos = 0;
                tokens = new List<string>();
                subs = new List<SubSection>();
            }
            internal SubSection add_sub(string section_name, long file_pos)
            {
                var sub = new SubSection();
                sub.pos = file_pos;
                sub.name = section_name;
                sub.parent = this;
                subs.Add(sub);
                return sub;
            }
            /// <summary>
            /// Exact, case-sensitive match on the first child with that name. Later duplicates
            /// still appear in the subs list but cannot be found by name.
            /// </summary>
            internal SubSection find_sub(string section_name)
            {
                return subs.Find(s => s.name == section_name);
            }
        }

        /// <summary>
        /// The zip must hold exactly one entry. That entry is written to a new GUID-named file in
        /// the temporary directory, and its path is kept for later deletion. Any exception, such as
        /// a missing zip, returns false.
        /// </summary>
        protected bool uncompress_zip(string filePath, string bin_extension)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(filePath))
                {
                    if (archive.Entries.Count != 1)
                    {
                        return false;
                    }
                    m_temp_file_to_delete = getTemporaryFile(bin_extension);
                    archive.Entries[0].ExtractToFile(m_temp_file_to_delete);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// ext is passed without a dot, e.g. "bin" gives "&lt;temp
        /// dir&gt;&lt;separator&gt;&lt;guid&gt;.bin".
        /// </summary>
        protected string getTemporaryFile(string ext)
        {
            var dir = TemporaryPersistence.getTemporaryDirectory();
            return dir + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar + "" + Guid.NewGuid().ToString() + "." + ext;
        }
        public void CleanupHandler(object sender, ExitEventArgs args)
        {
            delete_temp_files();
        }
        /// <summary>
        /// Acts only in retain mode, the counterpart of Close, which deletes only when not
        /// retaining. Nulling the path makes repeated calls do nothing.
        /// </summary>
        public void delete_temp_files()
        {
            if (m_retain_temp_uncompressed && m_temp_file_to_delete != null && m_temp_file_to_delete.Length > 0)
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(m_temp_file_to_delete))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(m_temp_file_to_delete);
                }
                m_temp_file_to_delete = null;
            }
        }
    }
    #region Async TSV data
    /// <summary>
    /// Streams a file's lines, optionally skipping a head and capping the count, cuts them into
    /// batches of BatchSize, and hands each batch to a task built by the subclass. Batches run
    /// concurrently, but the task list keeps file order, so gathered results stay in line order.
    /// </summary>
    public abstract class AsyncBatchReader<TResult>
    {
        public readonly string FilePath;
        public readonly int BatchSize;
        public readonly int MaxNumLines;
        /// <summary>
        /// Set before parsing, e.g. 1 to skip a header row.
        /// </summary>
        public int NumberOfLinesToSkip = 0;

        protected AsyncBatchReader(string path, int batch_size = 100, int max_lines = int.MaxValue)
        {
            FilePath = path;
            // Both limits are clamped to at least 1, and int.MaxValue means no line cap.
            BatchSize = Math.Max(batch_size, 1);
            MaxNumLines = Math.Max(max_lines, 1);
        }
        public bool GetDataFromFile(List<TResult> data) => GetDataFromFile(data, out _);
        /// <summary>
        /// Appends to the caller's list rather than replacing it. It returns true whenever the list
        /// ends non-empty, which includes items that were there before the call.
        /// </summary>
        public bool GetDataFromFile(List<TResult> data, out string errmsg)
        {
            errmsg = "";
            List<Task<List<TResult>>> tasks;
            if (data == null || !BatchParse(out tasks, out errmsg)) return false;
            foreach (var task in tasks)
            {
                data.AddRange(task.Result);
            }
            return data.Any();
        }
        public bool BatchParse(out List<Task<List<TResult>>> tasks, out string errmsg)
        {
            tasks = null;
            errmsg = "";
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
            {
                errmsg = $"Invalid path {FilePath}";
                return false;
            }
            // ReadLines is lazy, so each enumeration reopens the file. The emptiness check and the
            // batching loop each read it separately.
            var lines = ReadLines(FilePath, BatchSize);
            if (NumberOfLinesToSkip > 0)
            {
                lines = lines.Skip(NumberOfLinesToSkip);
            }
            // Emptiness is tested after skipping but before the line cap is applied.
            if (!lines.Any())
            {
                errmsg = $"Possible empty file, or there is nothing to read from the file after skipping {NumberOfLinesToSkip} lines.";
                return false;
            }
            if (MaxNumLines > 0 && MaxNumLines < int.MaxValue)
            {
                lines = lines.Take(MaxNumLines);
            }
            // Tasks are created and started inside createTasks, and this list becomes the out
            // parameter.
            createTasks(lines, tasks = new List<Task<List<TResult>>>());
            var hasTasks = tasks.Any();
            if (hasTasks)
            {
                var arr = tasks.ToArray();
                // Blocks until every batch finishes. A task that threw makes WaitAll throw an
                // AggregateException out of this method.
                Task.WaitAll(arr);
            }
            // No tasks means createTask returned null for every batch, e.g. when no delimiters
            // were set.
            errmsg = hasTasks ? errmsg : "Error creating launching any task for file reading";
            return hasTasks;
        }
        /// <summary>
        /// Must return an unstarted task, because createTasks calls Start, or null to skip the
        /// batch. cap is a capacity hint set to BatchSize.
        /// </summary>
        protected abstract Task<List<TResult>> createTask(IList<string> txts, int cap = 0);
        /// <summary>
        /// Fills one reused buffer, and each full buffer is copied by ToArray before reuse, so
        /// tasks never see later overwrites. For 250 lines with BatchSize 100, batches hold 100,
        /// 100 and 50 lines. task_pending stops an empty extra batch when the last line exactly
        /// fills one.
        /// </summary>
        protected void createTasks(IEnumerable<string> lines, List<Task<List<TResult>>> tasks)
        {
            if (lines == null || tasks == null) return;
            var task_pending = true;
            void add_new_task(IEnumerable<string> buffer)
            {
                var task = createTask(buffer.ToArray(), BatchSize);
                if (task != null)
                {
                    task.Start();
                    tasks.Add(task);
                    task_pending = false;
                }
            }
            var buffer = new string[BatchSize];
            var b = 0;
            foreach (var line in lines)
            {
                buffer[b++] = line;
                task_pending = true;
                if (b == BatchSize)
                {
                    b = 0;
                    add_new_task(buffer);
                }
            }
            if (task_pending)
            {
                add_new_task(buffer.Take(b));
            }
        }
        /// <summary>
        /// Opens with FileShare.ReadWrite so files still being written can be read. batch_size
        /// doubles as the FileStream buffer size in bytes, and text is decoded as UTF-8.
        /// </summary>
        public static IEnumerable<string> ReadLines(string path, int batch_size)
        {
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, batch_size, FileOptions.SequentialScan))
            using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
            {
                string line = null;
                while ((line = sr.ReadLine()) != null) yield return line;
            }
        }
    }
    /// <summary>
    /// Adds the delimiter set. The concrete createTask methods return null until SetDelimiters has
    /// been given at least one character, which makes BatchParse fail.
    /// </summary>
    public abstract class AsyncCSVReader<TResult> : AsyncBatchReader<TResult>
    {
        protected AsyncCSVReader(string path, int batch_size = 100, int max_lines = int.MaxValue) : base(path, batch_size, max_lines) { ; }
        /// <summary>
        /// E.g. SetDelimiters('\t') for tab-separated files, or SetDelimiters(',', ';') to split on
        /// either.
        /// </summary>
        public void SetDelimiters(params char[] delimiters) => Delimiters = delimiters;
        protected virtual bool validateDelimiters() => Delimiters != null && Delimiters.Any();
        public char[] Delimiters { get; private set; }
    }
    /// <summary>
    /// Keeps an ordered list of zero-based column indexes paired with setters. A row is kept only
    /// if every assigned column exists and converts.
    /// </summary>
    public abstract class AsyncColumnAssignedCSVReader<TResult, TValue> : AsyncCSVReader<TResult>
    {
        protected delegate void updateValue(TResult res, TValue d);
        /// <summary>
        /// The same column may be listed more than once. n_cols only sets the initial capacity.
        /// </summary>
        protected List<(int column, updateValue method)> _columnToMethod;
        protected AsyncColumnAssignedCSVReader(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) : base(path, batch_size, max_lines)
        {
            _columnToMethod = new List<(int column, updateValue method)>(n_cols);
        }
        protected void assignColumnToUpdateMethod(int col, updateValue del)
        {
            if (_columnToMethod == null) return;
            _columnToMethod.Add((col, del));
        }
        /// <summary>
        /// Assigns a described column: its number and the method that writes its value.
        /// </summary>
        protected void assignColumnToUpdateMethod(AssignedColumn column)
        {
            assignColumnToUpdateMethod(column.Column, column.Method);
        }
        /// <summary>
        /// A column of the file and the method that writes its value into a result. What the
        /// column's text must be is told by the marker interfaces the column class takes.
        /// </summary>
        protected class AssignedColumn
        {
            public AssignedColumn(int column, updateValue method)
            {
                Column = column;
                Method = method;
            }
            public int Column { get; }
            public updateValue Method { get; }
        }
        /// <summary>Marks a column whose text must be a number.</summary>
        protected interface IMustBeDouble { }
        /// <summary>Marks a column that must not be empty.</summary>
        protected interface IMustNotBeEmpty { }
    }
    /// <summary>
    /// Each non-empty line is split on all delimiters. Empty fields are kept, so rows can differ in
    /// length.
    /// </summary>
    public class ReadCSVDataAsText : AsyncCSVReader<string[]>
    {
        public ReadCSVDataAsText(string path, int batch_size = 100, int max_lines = int.MaxValue) : base(path, batch_size, max_lines) { ; }
        protected override Task<List<string[]>> createTask(IList<string> txts, int cap = 0)
        {
            if (txts == null || !txts.Any() || !validateDelimiters())
            {
                return null;
            }
            return new Task<List<string[]>>(() =>
            {
                var data = new List<string[]>(cap);
                foreach (var row in txts.Where(row => !string.IsNullOrEmpty(row)))
                {
                    var split = row.Split(Delimiters);
                    if (split.Any()) data.Add(split);
                }
                return data;
            });
        }
    }
    /// <summary>
    /// Builds one new T per non-empty line through the assigned setters. Rows with a missing or
    /// non-numeric assigned column are dropped without error, and double.TryParse uses the current
    /// culture. With no columns assigned, every non-empty line yields a point at (0,0).
    /// </summary>
    public class ReadCSVDataAsPoint<T> : AsyncColumnAssignedCSVReader<T, double> where T : PointXY, new()
    {
        public ReadCSVDataAsPoint(string path, int n_cols = 2, int batch_size = 100, int max_lines = int.MaxValue) : base(path, n_cols, batch_size, max_lines) { ; }
        protected override Task<List<T>> createTask(IList<string> txts, int cap = 0)
        {
            if (txts == null || !txts.Any() || _columnToMethod == null || !validateDelimiters())
            {
                return null;
            }
            return new Task<List<T>>(() =>
            {
                var data = new List<T>(cap);
                foreach (var row in txts.Where(row => !string.IsNullOrEmpty(row)))
                {
                    var split = row.Split(Delimiters);
                    var pt = new T();
                    // All stops at the first failing column. Setters that already ran only touched
                    // a point that is then discarded.
                    var is_ok = _columnToMethod.All(kv =>
                    {
                        double d = double.NaN;
                        var _is_ok = (split.ValidIndex(kv.column) && double.TryParse(split[kv.column], out d));
                        if (_is_ok) kv.method(pt, d);
                        return _is_ok;
                    });
                    if (is_ok) data.Add(pt);
                }
                return data;
            });
        }
        /// <summary>
        /// col is a zero-based field index, e.g. for "1.5,2.5" with ',' as the delimiter, column 0
        /// gives X = 1.5.
        /// </summary>
        public void AssignColumnToX(int col)
        {
            void update(T mb, double d)
            {
                mb.X = d;
            };
            assignColumnToUpdateMethod(col, update);
        }
        public void AssignColumnToY(int col)
        {
            void update(T mb, double d)
            {
                mb.Y = d;
            };
            assignColumnToUpdateMethod(col, update);
        }
    }
    /// <summary>
    /// Adds a Z setter on top of the X and Y setters of the base point reader.
    /// </summary>
    public class ReadCSVDataAsPoint3D : ReadCSVDataAsPoint<PointXYZ>
    {
        public ReadCSVDataAsPoint3D(string path, int batch_size = 100, int max_lines = int.MaxValue) : base(path, 3, batch_size, max_lines) { ; }
        public void AssignColumnToZ(int col)
        {
            void update(PointXYZ mb, double d)
            {
                mb.Z = d;
            };
            assignColumnToUpdateMethod(col, update);
        }
    }
    public class PointXYZ : PointXY { public double Z; }
    /// <summary>
    /// Adds Z and W setters on top of the X and Y setters of the base point reader.
    /// </summary>
    public class ReadCSVDataAsPoint4D : ReadCSVDataAsPoint<PointXYZW>
    {
        public ReadCSVDataAsPoint4D(string path, int batch_size = 100, int max_lines = int.MaxValue) : base(path, 3, batch_size, max_lines) { ; }
        public void AssignColumnToZ(int col)
        {
            void update(PointXYZW mb, double d)
            {
                mb.Z = d;
            };
            assignColumnToUpdateMethod(col, update);
        }
        public void AssignColumnToW(int col)
        {
            void update(PointXYZW mb, double d)
            {
                mb.W = d;
            };
            assignColumnToUpdateMethod(col, update);
        }
    }
    public class PointXYZW : PointXYZ { public double W; }
    public class PointXY { public double X; public double Y; }
    /// <summary>
    /// Each accepted row becomes an array with one slot per assignment, so its length equals the
    /// number of assigned columns.
    /// </summary>
    public abstract class ReadCSVDataAsTValueArray<TValue> : AsyncColumnAssignedCSVReader<TValue[], TValue>
    {
        public ReadCSVDataAsTValueArray(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) : base(path, n_cols, batch_size, max_lines) { ; }
        protected override Task<List<TValue[]>> createTask(IList<string> txts, int cap = 0)
        {
            if (txts == null || !txts.Any() || !validateDelimiters())
            {
                return null;
            }
            return new Task<List<TValue[]>>(() =>
            {
                var data = new List<TValue[]>(cap);
                foreach (var row in txts.Where(d => !string.IsNullOrEmpty(d)))
                {
                    var split = row.Split(Delimiters);
                    var row_data = new TValue[_columnToMethod.Count];
                    var is_ok = _columnToMethod.All(kv =>
                    {
                        TValue d = default;
                        var _is_ok = (split.ValidIndex(kv.column) && convertString(split[kv.column], out d));
                        if (_is_ok) kv.method(row_data, d);
                        return _is_ok;
                    });
                    if (is_ok) data.Add(row_data);
                }
                return data;
            });
        }
        /// <summary>
        /// Returns false to reject the whole row, and true with the converted value otherwise.
        /// </summary>
        protected abstract bool convertString(string txt, out TValue d);
        /// <summary>
        /// Slot i of each result array receives file column cols[i]. For example, cols (4, 0) puts
        /// field 4 in row[0] and field 0 in row[1]. Each setter captures its own index.
        /// </summary>
        public void AssignColumnByOrder(params int[] cols)
        {
            if (cols == null) return;
            foreach (var index in Enumerable.Range(0, cols.Length))
            {
                var col = cols[index];
                void meth(TValue[] row, TValue d)
                {
                    if (row != null && row.ValidIndex(index)) row[index] = d;
                };
                assignColumnToUpdateMethod(col, meth);
            }
        }
    }

    /// <summary>
    /// Every field is accepted as text, so rows are dropped only when too short for an assigned
    /// column.
    /// </summary>
    public class ReadCSVDataAsStringArray : ReadCSVDataAsTValueArray<string>
    {
        public ReadCSVDataAsStringArray(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) : base(path, n_cols, batch_size, max_lines) { }
        protected override bool convertString(string txt, out string d)
        {
            d = txt;
            return true;
        }
    }
    /// <summary>
    /// Fields go through double.TryParse with the current culture, and any unparsable field drops
    /// its row.
    /// </summary>
    public class ReadCSVDataAsDoubleArray : ReadCSVDataAsTValueArray<double>
    {
        public ReadCSVDataAsDoubleArray(string path, int n_cols = 0, int batch_size = 100, int max_lines = int.MaxValue) : base(path, n_cols, batch_size, max_lines) { ; }
        protected override bool convertString(string txt, out double d) => double.TryParse(txt, out d);
    }
    #endregion
    /// <summary>
    /// Builds filter strings in the "Label|*.a;*.b" form used by standard file dialogs.
    /// </summary>
    public class FileFilterUtil
    {
        /// <summary>
        /// Extensions are given without dots, and empty ones are skipped. For example,
        /// GetFilter("Data", "csv", "tsv") gives "Data|*.csv;*.tsv". A blank label, or no usable
        /// extension, returns an empty string.
        /// </summary>
        public static string GetFilter(string lab, params string[] exts)
        {
            if (string.IsNullOrWhiteSpace(lab) || exts == null) return "";
            var file_filter_tag = "";
            for (int i = 0; i < exts.Length; i++)
            {
                string ext = exts[i];
                if (!string.IsNullOrEmpty(ext))
                {
                    file_filter_tag += (i > 0 ? ";" : "") + "*." + ext;
                }
            }
            if (string.IsNullOrWhiteSpace(file_filter_tag)) return "";
            return $"{lab}|{file_filter_tag}";
        }
        /// <summary>
        /// Joins ready filter strings with '|' and skips blank ones. For example,
        /// Merge(GetFilter("CSV", "csv"), GetFilter("All", "*")) gives "CSV|*.csv|All|*.*".
        /// </summary>
        public static string Merge(params string[] lab_ext)
        {
            var file_filter = "";
            if (lab_ext == null) return file_filter;
            for (int i = 0; i < lab_ext.Length; i++)
            {
                var lab = lab_ext[i];
                if (!string.IsNullOrWhiteSpace(lab))
                {
                    file_filter += (i > 0 ? "|" : "") + lab;
                }
            }
            return file_filter;
        }
    }
}
