// Stand-in for devDept.Eyeshot.TextStyle (outside library not served by any registry): a named text style.

namespace devDept.Eyeshot
{
    public class TextStyle
    {
        public TextStyle(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
