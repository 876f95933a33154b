using System.Printing;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// The page set up for printing the document views: the print ticket (paper and orientation)
    /// and the margins, in device-independent units (1/96 inch). The workspace keeps one for the
    /// run.
    /// </summary>
    public class PrintSettings
    {
        /// <summary>
        /// Letter paper, 8.5 x 11 inches.
        /// </summary>
        public const double DEFAULT_PAGE_WIDTH = 816;
        public const double DEFAULT_PAGE_HEIGHT = 1056;

        /// <summary>
        /// Half an inch on every side.
        /// </summary>
        public const double DEFAULT_MARGIN = 48;

        public PrintSettings()
        {
            print_settings = new PrintTicket
            {
                PageOrientation = PageOrientation.Portrait,
                PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLetter, DEFAULT_PAGE_WIDTH, DEFAULT_PAGE_HEIGHT),
            };
            page_margins = new Thickness(DEFAULT_MARGIN);
        }

        /// <summary>
        /// The ticket handed to the print dialog.
        /// </summary>
        public PrintTicket print_settings { get; set; }

        /// <summary>
        /// The margins of the page.
        /// </summary>
        public Thickness page_margins { get; set; }

        /// <summary>
        /// The paper size in portrait orientation (width the shorter side), from the ticket.
        /// </summary>
        public Size page_size
        {
            get
            {
                PageMediaSize media = print_settings?.PageMediaSize;
                return new Size(media?.Width ?? DEFAULT_PAGE_WIDTH, media?.Height ?? DEFAULT_PAGE_HEIGHT);
            }
        }

        /// <summary>
        /// Whether the page is printed in landscape orientation.
        /// </summary>
        public bool is_landscape()
        {
            return print_settings?.PageOrientation == PageOrientation.Landscape
                || print_settings?.PageOrientation == PageOrientation.ReverseLandscape;
        }
    }
}
