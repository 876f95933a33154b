/*
 * Groups issue messages under header strings and renders them as one text report.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    // Provides a container for issues seen when importing and exporting RFC projects.
    public class ImportExportIssuesSet
    {
        private readonly Dictionary<string, List<string>> _headerToIssuesList = new Dictionary<string, List<string>>();

        public void AddIssue(string header, string issue)
        {
            // A new header gets a fresh list; a repeated header appends to its list, so duplicate
            // messages are kept.
            if (_headerToIssuesList.TryGetValue(header, out List<string> prev) && prev != null)
            {
                prev.Add(issue);
            }
            else
            {
                List<string> currItems = new List<string>() { issue };
                _headerToIssuesList.Add(header, currItems);
            }
        }

        /// <summary>
        /// Counts messages across all headers, not headers, e.g. 2 under one header and 3 under
        /// another give 5.
        /// </summary>
        public int Count
        {
            get
            {
                int n = 0;
                foreach (KeyValuePair<string, List<string>> headerIssuesPair in _headerToIssuesList)
                {
                    if (headerIssuesPair.Value != null)
                    {
                        n += headerIssuesPair.Value.Count;
                    }
                }
                return n;
            }
        }

        /// <summary>
        /// With no issues, only the opening line is returned; headers with no messages are skipped,
        /// and each message becomes a dash line under its header.
        /// </summary>
        public string GetIssuesAsString()
        {
            string issues = "Please take note of the following issues:\n";
            // Header order follows Dictionary enumeration, which is not guaranteed to match
            // insertion order.
            foreach (KeyValuePair<string, List<string>> headerIssuesPair in _headerToIssuesList)
            {
                if (headerIssuesPair.Value != null && headerIssuesPair.Value.Any())
                {
                    issues += headerIssuesPair.Key + ":\n";
                    foreach (string issue in headerIssuesPair.Value)
                    {
                        issues += "- " + issue + "\n";
                    }
                }
            }
            return issues;
        }
    }
}
