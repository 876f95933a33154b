/*
 * Loads rock density presets from RockProperties.csv in a Data folder beside the running assembly,
 * converting each row's numbers into the given units. It then offers the distinct preset types and
 * a lookup of the first preset for a type. Loading runs once in the constructor. A failed read
 * leaves an empty list, so the lookups return no types and null.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Rocfall3
{
    public class RockDensityCommonTypeLibrary
    {
        private bool m_is_rigid_body;
        private List<RockDensityCommonType> populated_list;
        public RockDensityCommonTypeLibrary(bool isRigidBody, Units units)
        {
            m_is_rigid_body = isRigidBody;
            Initialize(units);
        }

        private void Initialize(Units units)
        {
            // The same file is read whatever isRigidBody is.
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data\\RockProperties.csv");

            var readerRockCommonTypes = new ReadCSVDataAsStringArray(path, 0, 100, int.MaxValue);

            readerRockCommonTypes.SetDelimiters(new char[] { ';' });

            var columns = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };
            readerRockCommonTypes.AssignColumnByOrder(columns);
            // The first two lines of the file are headers.
            readerRockCommonTypes.NumberOfLinesToSkip = 2;

            using (WaitCursor wiat = new WaitCursor())
            {
                List<string[]> linesResults = new List<string[]>();


                try
                {
                    readerRockCommonTypes.GetDataFromFile(linesResults);
                    // If the read throws, the error is traced and populated_list is left empty.
                    populated_list = new List<RockDensityCommonType>(linesResults.Count);

                    for (int i = 0; i < linesResults.Count; i++)
                    {
                        // Column mapping: 4 type, 7 reference, 2 mean, 3 standard deviation, 5
                        // verification, 6 location, 0 min, 1 max. A row with fewer than eight
                        // fields makes the indexing throw, which ends the load with the rows added
                        // so far.
                        RockDensityCommonType row = new RockDensityCommonType
                            (units,
                            linesResults[i][4], linesResults[i][7],
                            linesResults[i][2], linesResults[i][3],
                            linesResults[i][5], linesResults[i][6],
                            linesResults[i][0], linesResults[i][1]);
                        populated_list.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    // Report the failure and keep the library usable with the presets read so far.
                    System.Diagnostics.Trace.TraceError("Could not load rock density presets from " + path + ": " + ex);
                    if (populated_list == null)
                    {
                        populated_list = new List<RockDensityCommonType>();
                    }
                }
            }
        }

        /// <summary>
        /// Duplicate types collapse to one entry, and the result is sorted with the default string
        /// comparer.
        /// </summary>
        public List<string> GetTypeList()
        {
            var tmp = new Dictionary<string, int>();
            for (int i = 0; i < populated_list.Count; i++)
            {
                if (tmp.ContainsKey(populated_list[i].type))
                {
                    tmp[populated_list[i].type] += 1;
                }
                else
                {
                    tmp.Add(populated_list[i].type, 0);
                }
            }

            var result = tmp.Keys.ToList();
            result.Sort();

            return result;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match and returns the first row found, or null. Later rows
        /// with the same type are never returned.
        /// </summary>
        public RockDensityCommonType GetCommonType(string type)
        {
            for (int i = 0; i < populated_list.Count; i++)
            {
                if (populated_list[i].type == type)
                    return populated_list[i];
            }
            return null;
        }
    }
}
