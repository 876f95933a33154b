// Stand-in for devDept.Eyeshot.Translators.WriteFileAsync (outside library not served by any registry): the base of the file writers: the file to write and a log.

namespace devDept.Eyeshot.Translators
{
    public abstract class WriteFileAsync : WorkUnit
    {
        protected WriteFileAsync(string fileName)
        {
            FileName = fileName;
            Log = string.Empty;
        }

        public string FileName { get; }

        public string Log { get; protected set; }
    }
}
