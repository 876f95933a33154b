/*
 * Holds one hint entry with a fixed ID, a title, a body and an optional second heading and body.
 * It exposes WPF Visibility values and an emptiness check for binding.
 */
using System.Windows;

namespace CADModelSpace2D
{
    public class HintText
    {
        public HintText(int id)
        {
            ID = id;
        }

        public int ID { get; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Heading1 { get; set; }
        public string Body1 { get; set; }

        // Conversions to Visibility
        public Visibility IsHeading1Visible
        {
            get
            {
                // A null or empty Heading1 collapses the heading, so it takes no layout space.
                if (string.IsNullOrEmpty(Heading1))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public Visibility IsBody1Visible
        {
            get
            {
                if (string.IsNullOrEmpty(Heading1))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        public bool IsEmpty
        {
            get
            {
                // Only Title and Body count, so an entry with just Heading1 or Body1 set still
                // reports empty.
                return string.IsNullOrEmpty(Title) && string.IsNullOrEmpty(Body);
            }
        }
    }
}
