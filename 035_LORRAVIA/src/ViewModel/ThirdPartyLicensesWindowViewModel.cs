/*
 * Builds one text block from the resources under the ThirdPartyLicenses path, for a dialog to
 * show. The constructor casts each resource to a Stream, writes the file name between two dashed
 * lines, then the stream's full text, and stores the result in the read-only TextContent.
 */
using LORRAVIA.GenericViewModel;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LORRAVIA.ViewModel
{
    public class ThirdPartyLicensesWindowViewModel : DialogViewModelBase
    {
        public ThirdPartyLicensesWindowViewModel()
        {
            var borderLine = "--------------------------------------------------------------------------------";

            IDictionary<string, object> Files = RFCApp.GetResourcesInPath("ThirdPartyLicenses");
            StringBuilder SB = new StringBuilder();

            foreach (var item in Files)
            {
                // A key such as "Lib.txt" gives the heading "Lib".
                string Nice_Name = Path.GetFileNameWithoutExtension(item.Key);
                StreamReader SR = new StreamReader((Stream)item.Value);
                SB.AppendLine(borderLine);
                SB.AppendLine(Nice_Name);
                SB.AppendLine(borderLine);
                SB.AppendLine();
                var content = SR.ReadToEnd();
                SB.Append(content);
                // If the content has no trailing newline, the first break ends its last line and
                // the second leaves a blank line before the next border.
                SB.AppendLine();
                SB.AppendLine();
            }
            TextContent = SB.ToString();
        }

        public override string DefaultTitle => "Third Party Licenses";

        public string TextContent { get; }
    }
}
