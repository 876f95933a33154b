/*
 * Attribute holding one header string, set once at construction and read-only afterwards.
 */
using System;

namespace LORRAVIA
{
    public class GroupedComboSectionAttribute : Attribute
    {
        public string header { get; private set; }
        public GroupedComboSectionAttribute(string header)
        {
            this.header = header;
        }
    }
}
