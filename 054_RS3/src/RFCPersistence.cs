using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// File helpers of the project persisters: zipped project archives, checksums of compute
    /// files, number parsing of engine result files and cleaning of project paths.
    /// </summary>
    public static class RFCPersistence
    {
        #region Zip archives

        /// <summary>
        /// True when the file starts with the zip local-file signature "PK\x03\x04". A file that
        /// can't be read gives false.
        /// </summary>
        public static bool has_zip_signature(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    byte[] signature = new byte[4];
                    if (stream.Read(signature, 0, 4) != 4)
                        return false;
                    return signature[0] == 0x50 && signature[1] == 0x4B && signature[2] == 0x03 && signature[3] == 0x04;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts the first entry of the zip archive whose extension is the one given (without
        /// the dot, case ignored) into a new temporary file with that extension, and returns the
        /// temporary file's path. Returns null and sets error when there is no such entry or the
        /// archive can't be read.
        /// </summary>
        public static string unzip_by_extension(string zip_path, string extension, ref string error)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zip_path))
                {
                    ZipArchiveEntry entry = archive.Entries.FirstOrDefault(e =>
                        string.Equals(Path.GetExtension(e.FullName).TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                    {
                        error = string.Format("The archive holds no \".{0}\" file.", extension);
                        return null;
                    }

                    string extracted = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "." + extension);
                    entry.ExtractToFile(extracted, true);
                    return extracted;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        #endregion

        #region Checksums

        private static readonly uint[] _crcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        /// <summary>
        /// The CRC-32 (IEEE 802.3) of the file's contents, or 0 when the file can't be read.
        /// </summary>
        public static UInt32 GetCRCFromFile(string path)
        {
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    uint crc = 0xFFFFFFFFu;
                    byte[] buffer = new byte[1 << 16];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < read; i++)
                            crc = _crcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                    return crc ^ 0xFFFFFFFFu;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        #endregion

        #region Text

        /// <summary>
        /// Parses a number written with a '.' decimal point (as the engines write them); text that
        /// is not a number gives the default value.
        /// </summary>
        public static double TryParse(string text, double default_value)
        {
            double value;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return default_value;
        }

        /// <summary>
        /// The path without the spaces at its end, which Windows drops from file names. With
        /// trim_file_name the spaces at the end of the file name before its extension go too
        /// ("model .rs3" becomes "model.rs3").
        /// </summary>
        public static string getPathWithoutSpacesAtEnd(string path, bool trim_file_name)
        {
            if (path == null)
                return null;

            string result = path.TrimEnd(' ');
            if (trim_file_name)
            {
                string extension = Path.GetExtension(result);
                string withoutExtension = result.Substring(0, result.Length - extension.Length).TrimEnd(' ');
                result = withoutExtension + extension;
            }
            return result;
        }

        #endregion
    }
}
