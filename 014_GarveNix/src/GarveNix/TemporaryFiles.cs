namespace GarveNix
{
    /// <summary>
    /// The folder the project's temporary files go to.
    /// </summary>
    public class TemporaryFiles
    {
        public string DefaultFileDir { get; private set; }

        public TemporaryFiles(string dir)
        {
            DefaultFileDir = dir == null ? "" : dir;
        }
    }
}
