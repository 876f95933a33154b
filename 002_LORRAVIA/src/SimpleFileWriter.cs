/*
 * Writes an indented key/value text format to an optional StreamWriter. Each Item overload writes
 * "key: value" at the current indent. StartSection and EndSection bracket nested blocks, with a
 * stack of names so each "end:" line repeats its section's name. Without a writer, the writing
 * calls do nothing, but AddOneIndent and RemoveOneIndent still change the indent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.IO;

namespace LORRAVIA
{
    public class SimpleFileWriter
    {
        private StreamWriter _sw = null;
        private string _indent = "";
        /// <summary>
        /// Spaces added per nesting level. Changing it while sections are open makes EndSection
        /// remove a different width than StartSection added.
        /// </summary>
        public int TAB_LENGTH = 2;
        private Stack<string> _sectionNames = new Stack<string>();

        public SimpleFileWriter() { }

        public SimpleFileWriter(StreamWriter sw)
        {
            _sw = sw;
        }

        public void WriteLine( string line ) {
            if (_sw != null)
            {
                _sw.WriteLine(_indent + line);
            }
        }

        public void Write(string text)
        {
            if (_sw != null)
            {
                // Unlike WriteLine, this adds no indent and no line break.
                _sw.Write(text);
            }
        }

        public void Item(string key, string value )
        {
            if (_sw != null)
            {
                _sw.WriteLine(_indent + key + ": " + value);
            }
        }
        public void Item(string key, double[] values)
        {
            if (_sw == null) { return; }

            // Example: key "w" with values {1.5, 2} gives "w start:", then indented "num: 2", "0:
            // 1.5", "1: 2", then "w end:".
            StartSection(key);
            Item("num", values.Count());
            for (int k = 0; k < values.Count(); ++k)
            {
                Item(k.ToString(), values[k]);
            }
            EndSection();
        }
        public void Item(string key, int value)
        {
            if (_sw != null)
            {
                _sw.WriteLine(_indent + key + ": " + value.ToString());
            }
        }
        public void Item(string key, double value)
        {
            if (_sw != null)
            {
                _sw.WriteLine(_indent + key + ": " + value.ToString());
            }
        }
        public void Item(string key, bool value)
        {
            if (_sw != null)
            {
                // Booleans are written as "yes" or "no".
                _sw.WriteLine(_indent + key + ": " + (value ? "yes" : "no"));
            }
        }
        public void Item(string key, System.Windows.Media.Color value)
        {
            if (_sw != null)
            {
                // Only the red, green and blue channels are written; alpha is dropped.
                _sw.WriteLine(_indent + key + ": " + value.R.ToString() + ", " + value.G.ToString() + ", " + value.B.ToString());
            }
        }
        public void StartSection(string name)
        {
            if (_sw != null)
            {
                _sw.WriteLine(_indent + name + " start:");
                _indent += new string(' ', TAB_LENGTH);
                this._sectionNames.Push(name);
            }
        }
        public void EndSection()
        {
            if (_sw != null)
            {
                // With no open section or no indent, nothing is written, so extra EndSection calls
                // are ignored.
                if (_indent != "" && _sectionNames.Count > 0)
                {
                    if (_indent.Length >= TAB_LENGTH)
                    {
                        _indent = _indent.Substring(0, _indent.Length - TAB_LENGTH);
                    }
                    string name = this._sectionNames.Pop();
                    _sw.WriteLine(_indent + name + " end:");
                }
            }
        }
        public void AddOneIndent()
        {
            _indent += new string(' ', TAB_LENGTH);
        }
        public void RemoveOneIndent()
        {
            if (_indent.Length >= TAB_LENGTH)
            {
                _indent = _indent.Substring(0, _indent.Length - TAB_LENGTH);
            }
        }
    }
}
