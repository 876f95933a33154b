/*
 * Saves one object as JSON to a fixed path and reads it back, opening a file handle for each call
 * and disposing it when the call ends.
 */
using System.Threading.Tasks;
using LORRAVIA.IO;

namespace LORRAVIA.AppActions
{
    public struct BackupFile<T> where T : class
    {
        private readonly string _path;

        public BackupFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// With allowOverwrite false, the handle is opened in write-new mode instead of
        /// overwrite-or-create.
        /// </summary>
        public async Task BackupAsync(T data, bool allowOverwrite = true)
        {
            using var file = new FileHandle(_path, allowOverwrite ? IOType.OverwriteOrCreateNew : IOType.WriteNew);
            await FileIO.WriteJsonFileAsync(file, data).Continue();
        }

        public async ValueTask<T> RestoreAsync()
        {
            using var file = new FileHandle(_path, IOType.Read);
            return await FileIO.ReadJsonFileAsync<T>(file).Continue();
        }
    }
}
