// Stand-in for devDept.Eyeshot.LinePattern (outside library not served by any registry): a named dash pattern (dash and gap lengths).

namespace devDept.Eyeshot
{
    public class LinePattern
    {
        public LinePattern(string name, float[] pattern)
        {
            Name = name;
            Pattern = pattern;
        }

        public string Name { get; set; }

        public float[] Pattern { get; set; }
    }
}
