using System;

namespace LORRAVIA
{
    /// <summary>
    /// Auto text of printed title blocks: fields in a text, written in angle brackets, that are
    /// replaced by their values when the page is made. &lt;Date&gt; and &lt;Time&gt; give the
    /// current date and time, &lt;User&gt; the user's name, and, with a project as the context,
    /// &lt;Title&gt; and &lt;File&gt; its title and file path. Other text is kept as it is.
    /// </summary>
    public class PrintAutoText
    {
        public const string DATE = "<Date>";
        public const string TIME = "<Time>";
        public const string USER = "<User>";
        public const string TITLE = "<Title>";
        public const string FILE = "<File>";

        /// <summary>
        /// The text with its fields replaced; null stays null.
        /// </summary>
        public string ExpandAutoText(string text, object context)
        {
            if (text == null)
                return null;

            DateTime now = DateTime.Now;
            string result = text
                .Replace(DATE, now.ToShortDateString())
                .Replace(TIME, now.ToShortTimeString())
                .Replace(USER, Environment.UserName);
            if (context is Project project)
            {
                result = result
                    .Replace(TITLE, project.Title ?? "")
                    .Replace(FILE, project.Location ?? "");
            }
            return result;
        }
    }
}
