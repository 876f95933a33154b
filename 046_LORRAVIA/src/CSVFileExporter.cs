using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using System.IO;

using Alphaleonis.Win32.Filesystem;
using System.Text;
using Microsoft.Win32;
using System.Reflection;
using MessageBox = System.Windows.Forms.MessageBox;

namespace LORRAVIA
{
    public class CSVFileExporter
    {



        /// <summary>
        /// Any exception, including one from File.Create, is shown to the user and gives false.
        /// Nothing is thrown to the caller.
        /// </summary>
        public static bool ExportCSV(string fileName, IExportableClass c, ILongActionHandler handler = null)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(fileName)))
                {
                    if (handler != null)
                    {
                        handler.SetupLongAction("Creating csv...", false, false);
                        // The writer is used inside the action, so it is taken that DoLongAction
                        // finishes before the using block disposes the writer.
                        handler.DoLongAction((sender, args) =>
                        {
                            c.WriteCSVString(sw);
                            sw.Close();
                        }, null);
                    }
                    else
                    {
                        c.WriteCSVString(sw);
                        sw.Close();
                    }

                   

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error exporting file.\n" + ex.Message);
                return false;
            }
        }
        public static bool ExportCSV(IExportableClass c, ILongActionHandler handler = null)
        {
            string fileName = c.GetExportFileName();
            // The suggested name only seeds the save dialog. Cancelling it returns false without
            // writing anything.
            if (getFilePath(ref fileName))
            {
                return ExportCSV(fileName, c, handler);

            }
            else
                return false;
        }









/// <param name="c">class that has attributes that are exportable</param>
/// <param name="override_filename">user entered filename</param>
/// <param name="handler">Optional parameter for long action handler</param>
        public static bool ExportCSVList(List<IExportablePoint> c,string override_filename = "",ILongActionHandler handler = null)
        {
            if (c == null || !c.Any())
                return false;
            // An empty override means the file name is taken from the first point and the save
            // dialog asks where to write; a name the user already chose is written to as it is.
            string fileName = override_filename == string.Empty? c.First().GetExportFileName(): override_filename;
            if (override_filename == string.Empty && !getFilePath(ref fileName))
            {
                return false;
            }
            try
            {
                using (StreamWriter sw = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(fileName)))
                {
                    if (handler != null)
                    {
                        handler.SetupLongAction("Creating csv...", false, false);
                        handler.DoLongAction((sender, args) =>
                        {
                            WriteHeadersAndValues(sw, c);

                        }, null);
                    }
                    else
                    {
                        WriteHeadersAndValues(sw, c);
                    }

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error exporting file.\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The headers come from the first item only, so every item is assumed to expose the same
        /// exportable properties in the same order.
        /// </summary>
        public static void WriteHeadersAndValues(StreamWriter sw, List<IExportablePoint> c)
        {

            GetImportExportAttributes(c.First(), out List<Tuple<string, string>> values); // Headers and values
            sw.WriteLine(PrepareCSVLine(values.Select(t => t.Item1).ToArray())); // Write header first
            sw.WriteLine(PrepareCSVLine(values.Select(t => t.Item2).ToArray()));
            // The loop starts at 1 because the first item's values were already written with the
            // header.
            for (int i = 1; i < c.Count; i++) // write the values
            {
                GetImportExportAttributes(c[i], out List<Tuple<string, string>> gpm_values);
                sw.WriteLine(PrepareCSVLine(gpm_values.Select(t => t.Item2).ToArray())); // only need the values, headers are the same for all
            }

            // Closing here also closes the stream owned by the caller's using block.
            sw.Close();
        }


        #region private functions
        /// <summary>
        /// This shows a modal save dialog, so it must run on a UI thread. filePath is changed only
        /// when the user confirms.
        /// </summary>
        public static bool getFilePath(ref string filePath)
        {


            SaveFileDialog fileDialog = new SaveFileDialog();

            // Set filter for file extension and default file extension 
            fileDialog.Filter = "Text files(*.txt)|*.txt|Comma-separated values(*.csv)|*.csv";
            fileDialog.AddExtension = true;
            fileDialog.FileName = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(filePath);



            // Display SaveFileDialog by calling ShowDialog method 
            bool? open = fileDialog.ShowDialog();

            if (open == null || open == false)
            {
                return false;
            }
            else
            {
                // Get the selected file name
                filePath = fileDialog.FileName;
                return true;
            }
        }

        public static string PrepareCSVLine(params string[] str_list)
        {
            if (str_list == null || !str_list.Any())
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append(QuoteCSVField(str_list[0]));
            for (int i = 1; i < str_list.Length; i++)
            {
                // The separator is a comma followed by a space, and fields containing commas,
                // quotes or line breaks are quoted; a quoted field follows the comma directly, as
                // readers take a quote as quoting only at the start of a field.
                string field = QuoteCSVField(str_list[i]);
                sb.Append(field != str_list[i] ? "," : ", ").Append(field);
            }
            return sb.ToString();
        }
        // The characters that make QuoteCSVField quote a field.
        private static readonly char[] CSVFieldCharsNeedingQuotes = { ',', '"', '\r', '\n' };
        private static string QuoteCSVField(string field)
        {
            if (field == null || field.IndexOfAny(CSVFieldCharsNeedingQuotes) < 0)
                return field;
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
        public static void GetImportExportAttributes (IExportablePoint c, out List<Tuple<string, string>> values)
        {
            values = new List<Tuple<string, string>>();
            var tree = c.buildTree();
            // Only leaf nodes that are RFCIDNode are used. Each node value names a public property
            // that is exported only if it carries ImportExportPropertyAttribute. A null property
            // value becomes a null field.
            RFCTreeNode currentNode = tree.GetNextNodeInSubTree();
            while (currentNode != null)
            {
                if (!tree.IsCurrentNodeBranch())
                {
                    RFCIDNode idNode = currentNode as RFCIDNode;
                    if (idNode != null)
                    {
                        bool parentIsRoot = tree.IsParentNodeRoot();
                       
                        PropertyInfo p = c.GetType().GetProperty(idNode.nodeValue);


                        if (p != null)
                        {
                            var attribute = p.GetCustomAttribute<ImportExportPropertyAttribute>();
                            if (attribute != null) // if has importexportproperty attribute
                            {
                                values.Add(new Tuple<string, string>(attribute.displayString, p.GetValue(c)?.ToString()));
                            }
                        }
                    }
                }
                currentNode = tree.GetNextSiblingNode();
            }
        }
        #endregion
    }
}
