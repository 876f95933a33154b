using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    /* Class that stores the list of manufacturers whose products are offered in the manufacturer
     * libraries. Like the product libraries it is read from a CSV file in the Data folder beside
     * the assembly: a header row, then one manufacturer name in the first field of each row.
     * */
    public class EnabledManufacturersCollection
    {
        private static List<string> enabledManufacturers = new List<string>();

        /// <summary>
        /// Reads the file again on every call, so the list follows the file as it is now. A file
        /// that cannot be read leaves the list empty, and no manufacturer is then enabled.
        /// </summary>
        public static bool InitializeLibrary()
        {
            enabledManufacturers = new List<string>();
            string currentAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string enabledManufacturersPath = Path.Combine(currentAssemblyFolder, "Data\\Enabled Manufacturers.csv");

            try
            {
                enabledManufacturers = File.ReadAllLines(enabledManufacturersPath)
                                            .Skip(1)
                                            .Select(v => v.Split(',')[0].Trim())
                                            .Where(v => v.Length > 0)
                                            .ToList();
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }

        // Returns the manufacturers read by the last InitializeLibrary
        public List<string> GetEnabledManufacturers()
        {
            return new List<string>(enabledManufacturers);
        }
    }
}
