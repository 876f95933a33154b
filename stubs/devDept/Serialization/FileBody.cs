// Stand-in for devDept.Serialization.FileBody (outside library not served by any registry): the body of a file of the vendor's binary format; nothing is read into it here, so it holds no camera.
using devDept.Eyeshot;

namespace devDept.Serialization
{

    public class FileBody
    {
        /// <summary>The camera saved in the file; none is read here.</summary>
        public Camera Camera { get; set; }
    }
}
