using System;
using System.Collections.Generic;
using LORRAVIA;
using static LORRAVIA.EnumExtension;

namespace RS3
{
    /// <summary>
    /// Contains the definition of the StringOf Extension Method which is used to represent any section string
    /// Also contains other extension method that are used while writing to file
    /// </summary>
    public static class ComputeFileWriterExtension
    {
        /// <summary>
        /// GetDescription of our corresponding section enum to create title strings
        /// if the string title doesnt contain ":" then it adds it to the end and returns the title strings else just returns the string
        /// </summary>
        /// <param name="e">first parameter e of type ComputeFileWriter.Sections,
        /// Sections is a enum that lists all the sections in the compute file
        /// </param>
        /// <returns>a string containing a compute file section title</returns>
        public static string StringOf(this ComputeFileWriter.Sections e)
        {
            // Appends ":" only when missing, so a description already holding one, such as
            // "solver:", is not doubled.
            string result = e.GetDescription();
            return result.Contains(":") ? result : result + ":";
        }

        /// <summary>
        /// Check if the given node count represents a plate structure 
        /// and then return the corresponding text id
        /// </summary>
        /// <param name="n">first parameter n of type int, an integer representing node count of a structure
        /// </param>
        /// <param name="txt">2nd out method parameter that contains the corresponding text id of the structure</param>
        /// <returns>a boolean value that indicates whether cointaing a non empty text id or not</returns>
        public static bool PlateType(this int n, out String txt)
        {
            // Starts as null so any count not listed returns false.
            txt = null;
            // Only 3, 4, 6 and 8 nodes map to a plate type; e.g. 8 gives "Q8", 5 gives false.
            switch (n)
            {
                case 4: txt = "Q4"; break;
                case 8: txt = "Q8"; break;
                case 3: txt = "T3"; break;
                case 6: txt = "T6"; break;
            }
            return !String.IsNullOrEmpty(txt);

        }

        /// <summary>
        /// Identify the type of line element from its node count
        /// </summary>
        /// <param name="n">first parameter n of type int, an integer representing node count of a structure
        /// </param>
        /// <param name="txt">2nd out method parameter that contains the corresponding line its representing</param>
        /// <returns>a boolean value that indicates whether cointaing a non empty text id or not</returns>
        public static bool LineType(this int n, out String txt)
        {
            // Only 2 or 3 nodes are line elements; any other count returns false with txt null.
            txt = null;
            switch (n)
            {
                case 2: txt = "L2"; break;
                case 3: txt = "L3"; break;
            }
            return !String.IsNullOrEmpty(txt);
        }

        /// <summary>
        /// Return text which formats an element index offset from a base index
        /// together with its node indexes
        /// </summary>
        /// <param name="eidx">first parameter eidx of type int, index of a given element</param> 
        /// <param name="nids">second parameter nids, reference to an IList of type int containing list of given node ids</param> 
        /// <param name="idx_begin">third parameter idx_begin of type int, the index base</param> 
        /// <returns>a text formatted string which is then written to the compute file</returns>
        public static string ChangeElement(this int eidx, IList<int> nids, int idx_begin)
        {
            // A null list writes nothing instead of an element with no nodes.
            if (nids == null)
            {
                return "";
            }

            // Both the element and node ids are shifted by the same base; e.g. eidx 4, nodes
            // [0,2], base 1 gives "5 nodes: [1,3]".
            string return_string = (eidx + idx_begin).ToString() + " nodes: [";
            for (int i = 0; i < nids.Count; i++)
            {
                int nid = nids[i];
                return_string += (nid + idx_begin).ToString();
                // Comma only between ids, none after the last; an empty list gives "nodes: []".
                return_string += (i == nids.Count - 1) ? "" : ",";
            }

            return_string += "]" + Environment.NewLine;
            return return_string;
        }
    }
}
