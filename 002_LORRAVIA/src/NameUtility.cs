/*
 * Builds and tracks item names. Static helpers strip or add numbered underscore segments, split
 * duplicates in a list, and grow prefixes and suffixes on copied names. An instance keeps per-name
 * counts and a guid-to-name map, and hands out space-separated numbered names from them.
 * GetNumberedName draws its number from one static counter shared by every caller. The instance
 * methods all share _name2count, so GetUniqueName, Add, AddOrMakeUniqueName and UpdateName each
 * change what the next call returns. AppendedName runs PrefixName before SuffixName, so the suffix
 * is matched against the already prefixed name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// 命名相关的工具类
    /// </summary>
    public class NameUtility
    {
        /// <summary>
        /// 去掉_Temp_Copy
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string NameTrimUnderscore(string name)
        {
            // Empty segments are dropped, so the first non-empty segment is returned:
            // "Box_Temp_Copy" gives "Box", and "_Box_1" also gives "Box".
            string[] parts = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            // A name made only of underscores, or an empty one, has no segments and comes back
            // unchanged.
            if (!parts.Any())
            {
                return name;
            }

            return parts.First();
        }

        /// <summary>
        /// Shared by all callers of GetNumberedName; each non-null call takes the next value, so
        /// numbers rise across all names rather than per name.
        /// </summary>
        static private int _count = 0;
        public static string GetNumberedName(string name)
        {
            if (name == null)
            {
                return null;
            }

            // Incremented before the split, so even a name that comes back unchanged (empty or all
            // underscores) uses up a number.
            _count++;

            string[] parts = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts == null || !parts.Any())
            {
                return name;
            }

            string nameOld = name;
            // A trailing all-digit segment is overwritten rather than extended: with the counter
            // at 5, "Box_3" becomes "Box_5" and "Box" also becomes "Box_5". Rejoining the split
            // parts drops empty segments, so "Box__3" becomes "Box_5" as well.
            if (NameUtility.AreAllCharactersNumeric(parts.Last()))
            {
                parts[parts.Length - 1] = _count.ToString();
                nameOld = string.Join("_", parts);
            }
            else
            {
                nameOld += "_" + _count.ToString();
            }

            return nameOld;
        }

        public static bool AreAllCharactersNumeric(string name)
        {
            if( string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            return name.All(c => Char.IsDigit(c));
        }

        /// <summary>
        /// 为重复名字生成新名称以区分
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetUniqueNames(IEnumerable<string> names)
        {
            //Generate new name for duplicate names to keep uniqueness
            return names.Select((e, i) => new { Item = e, Index = i })
                        .GroupBy(x => x.Item).SelectMany((g) =>
                        {
                            // Grouping keeps the copies of one value in their input order, so the
                            // suffix numbers follow order of appearance.
                            var count = g.Count();

                            // A value seen once passes through unchanged, while every copy of a
                            // repeated value gets _1, _2 and so on, and the final OrderBy restores
                            // input order: ["a","b","a"] gives ["a_1","b","a_2"]. The query is
                            // lazy and runs again on each enumeration.
                            return count == 1
                            ? g.Take(1)
                            : g.Select((x, i) => new { Item = string.Format("{0}_{1}", x.Item, i + 1), x.Index });
                        })
                        .OrderBy(x => x.Index).Select(x => x.Item);
        }

        // 为了支持分配唯一名字
        private Dictionary<string, int> _name2count = new Dictionary<string, int>();
        /// <summary>
        /// Maps each guid to its current name, next to _name2count, which counts how often each
        /// name was registered. Re-adding a guid overwrites its entry without lowering the old
        /// name's count.
        /// </summary>
        private Dictionary<string, string> _guid2names = new Dictionary<string, string>();

        /// <summary>
        /// Determines whether the given name is already registered.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the name is registered; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists(string name)
        {
            return _name2count.ContainsKey(name);
        }

        public string GetUniqueName(string name)
        {
            // A registered name has its stored count bumped and uses the new value: after Add(g,
            // "Box") the count is 1, so this returns "Box 2" and leaves the count at 2. The
            // returned name itself is not registered.
            if (Exists(name))
            {
                _name2count[name]++;
                return name + " " + _name2count[name];
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// The name GetUniqueName would give next, without counting it.
        /// </summary>
        public string PreviewUniqueName(string name)
        {
            return Exists(name) ? name + " " + (_name2count[name] + 1) : name;
        }

        public void Add(string guid, string name)
        {
            // A first sighting starts the count at 0 so the increment below leaves it at 1; a
            // repeat raises it, which makes GetUniqueName's next number one higher.
            if (!_name2count.ContainsKey(name))
            {
                _name2count[name] = 0;
            }
            _name2count[name]++;

            // Overwrites any earlier name for this guid without touching that name's count.
            _guid2names[guid] = name;
        }

        public string AddOrMakeUniqueName(string guid, string name)
        {
            // May raise the base name's count: with "Box" at count 1, newName is "Box 2" and "Box"
            // goes to 2.
            var newName = GetUniqueName(name);

            // The chosen name is then recorded with count 1, replacing any count it already had,
            // so a later GetUniqueName("Box 2") answers "Box 2 2".
            _name2count[newName] = 1;
            _guid2names[guid] = newName;
            return newName;
        }

        public bool DeleteName(string guid, string name)
        {
            bool ok = true;

            // Single & rather than && makes both removals run; the result is true only when the
            // name and the guid were both present. The name goes whole, whatever its count, even
            // if other guids still map to it.
            ok = ok & _name2count.Remove(name);
            ok = ok & _guid2names.Remove(guid);

            return ok;
        }

        /// <summary>
        /// Update name to UniqueName mapping. Typeically used when the user desires to change the name of an item.
        /// </summary>
        public int UpdateName(string guid, string name)
        {
            // An unknown name is stored for the guid and recorded in _name2count with a count of 1,
            // and 0 is returned. A known name returns its bumped count. The guid's previous name keeps its
            // count.
            var exists = Exists(name);

            Add(guid, name);

            if (!exists)
            {
                return 0;
            }
            else
            {
                // A name already at count 2 is raised to 3 by Add, and 3 is returned.
                return _name2count[name];
            }
        }

        /// <summary>
        /// 用于复制名字
        /// 
        /// Returns unique name by appending suffix and/or prefix string to the given name.
        /// Assumes that prefix/suffix string is a numeric value separated by "_" element.
        /// If prefix becomes "<prefix>_100", then suffix "_1000" not muliply add.
        /// </summary>
        /// <param name="prefix">String ot prepend.</param>
        /// <param name="n">Node whose name is used.</param>
        /// <param name="suffix">String ot append.</param>
        /// <param name="default_name">Use it if node's name is empty.</param>
        /// <param name="separator">[optional] Prefix/suffix separator string. Empty stirng is allowed (no separation at all). Default value "_".</param>
        /// <returns></returns>
        public static string AppendedName(string prefix, IIdentifierModel n, string suffix, string default_name = "node", string separator = "_")
        {
            // A null node is treated like an empty name, so default_name is used.
            return AppendedName(prefix, n != null ? n.Name : null, suffix, default_name, separator);
        }

        public static string AppendedName(string prefix, string name, string suffix, string default_name = "node", string separator = "_")
        {
            string validName = ValidName(name, default_name);
            string newName;

            // With an empty separator the parts are just concatenated, with no detection of
            // earlier copies and no renumbering.
            if (string.IsNullOrEmpty(separator))
            {
                newName = prefix + validName + suffix;
            }
            else
            {
                // Prefix first, then suffix: "Box" with prefix "Copy" and suffix "1" gives
                // "Copy_Box_1".
                newName = PrefixName(prefix, validName, separator);
                newName = SuffixName(newName, suffix, separator);
            }

            return newName;
        }

        /// <summary>
        /// 只使用非空的名字
        /// </summary>
        /// <param name="name"></param>
        /// <param name="default_name"></param>
        /// <returns></returns>
        public static string ValidName(string name, string default_name = "")
        {
            return string.IsNullOrEmpty(name) ? default_name : name;
        }
        /// <summary>
        /// Adds the prefix once and counts later copies inside it; with prefix "Copy" and separator
        /// "_", "Box" becomes "Copy_Box".
        /// </summary>
        private static string PrefixName(string prefix, string validName, string separator)
        {
            string name;

            if (string.IsNullOrEmpty(prefix))
            {
                name = validName;
            }
            else
            {
                string prefix_separated;
                // A prefix that already ends in the separator is not given a second one.
                if (prefix.EndsWith(separator))
                {
                    prefix_separated = prefix;
                }
                else
                {
                    prefix_separated = prefix + separator;
                }

                //名字已经被修改过的
                if (validName.StartsWith(prefix_separated))
                {
                    // The text between prefix_separated and the next separator is read as the copy
                    // number; unparsable text, or a name with no further separator, leaves it at
                    // 0.
                    int prefix_number = 0;

                    int index = validName.IndexOf(separator, prefix_separated.Length);
                    if (index != -1)
                    {
                        int number_of_prefix = index - prefix_separated.Length;

                        if (!int.TryParse(validName.Substring(prefix_separated.Length, number_of_prefix), out prefix_number))
                        {
                            prefix_number = 0;
                        }
                    }

                    // Zero means no number yet, so 2 is inserted: "Copy_Box" becomes "Copy_2_Box",
                    // and "Copy_Red_Box" becomes "Copy_2_Red_Box". An explicit 0 is handled the
                    // same way.
                    if (prefix_number == 0)
                    {
                        name = prefix_separated + "2" + separator + validName.Substring(prefix_separated.Length);
                    }
                    else
                    {
                        // An existing number is raised by one and the rest is kept from the
                        // separator on: "Copy_2_Box" becomes "Copy_3_Box".
                        prefix_number++;
                        name = prefix_separated + prefix_number.ToString() + (validName.Substring(index));
                    }
                }
                else
                {
                    name = prefix_separated + validName;
                }
            }
            return name;
        }
        /// <summary>
        /// Adds the separated suffix once and counts further copies after it; with suffix "1" and
        /// separator "_", "Box" becomes "Box_1".
        /// </summary>
        private static string SuffixName(string validName, string suffix, string separator)
        {
            string name;

            if (string.IsNullOrEmpty(suffix))
            {
                name = validName;
            }
            else
            {
                string suffix_separated;
                if (suffix.StartsWith(separator))
                {
                    suffix_separated = suffix;
                }
                else
                {
                    suffix_separated = separator + suffix;
                }
                // Only the last occurrence of the separated suffix is considered.
                int from_index = validName.LastIndexOf(suffix_separated);
                if (from_index == -1)
                {
                    name = validName + suffix_separated;
                }
                else
                {
                    string part = validName.Substring(from_index + suffix_separated.Length);
                    int suffix_number;
                    if (part == string.Empty)
                    {

                        // The name already ends in the suffix, so counting starts at 2: "Box_1"
                        // becomes "Box_1_2".
                        name = validName + separator + "2";
                    }
                    else
                    {
                        string suffix_number_str = null;
                        if (part.StartsWith(separator))
                        {
                            suffix_number_str = part.Substring(separator.Length);
                        }
                        // Text after the suffix must be the separator followed by an integer,
                        // whose digits are swapped for the next value: "Box_1_2" becomes
                        // "Box_1_3". Anything else gets the suffix appended again; for example,
                        // "Box_10" has "0" after "_1" and becomes "Box_10_1".
                        if (!string.IsNullOrEmpty(suffix_number_str)
                            && int.TryParse(suffix_number_str, out suffix_number))
                        {
                            suffix_number++;
                            name = validName.Substring(0, validName.Length - suffix_number_str.Length) + suffix_number;
                        }
                        else
                        {
                            name = validName + suffix_separated;
                        }
                    }
                }
            }
            return name;
        }
    }
}
