/*
 * User-defined data entries, each an ID, a name and an equation with a parser built from it, plus
 * a collection keyed by name. UserDataDetails holds the collection and an ID-to-name map, hands
 * out free IDs from 2000 upward, and writes or reads an XML file. The file has a header element
 * holding a count and one UserDataEntry element per entry. Loading fills both the collection and
 * the map; saving writes only the collection.
 */
using System;
using System.Windows;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using Serilog;
using Alphaleonis.Win32.Filesystem;
using System.Collections.Generic;
using System.Linq;
using RFCJson;

namespace LORRAVIA
{
    public class UserDataEntry : PropertyChangedRaiser
    {
        private Origin _equation_origin;
        private ulong _id;
        private string _name;
        private string _equation;
        public MathExpression parser;
        /// <summary>
        /// Takes the parser as given; it is not built from the equation here.
        /// </summary>
        public UserDataEntry( Origin equation_origin, ulong id, string name, string equation, MathExpression parser)
        {
            _equation_origin = equation_origin;
            _id = id;
            _name = name;
            _equation = equation;
            this.parser = parser;
        }

        /// <summary>
        /// Copies fields directly, so no change events fire, and uses the supplied parser in place
        /// of other's.
        /// </summary>
        public UserDataEntry( UserDataEntry other, MathExpression parser)
        {
            _equation_origin = other._equation_origin;
            _id = other._id;
            _name = other._name;
            _equation = other._equation;
            this.parser = parser;
        }

        public enum Origin
        {
            LOCAL,
            REGISTRY
        }

        public Origin EquationOrigin
        {
            get { return this._equation_origin; }
            set
            {
                // Each setter raises PropertyChanged with the old and new value only when the
                // value actually differs.
                if (value != this._equation_origin)
                {
                    Origin oldValue = this._equation_origin;
                    this._equation_origin = value;
                    RaisePropertyChanged("EquationOrigin", oldValue, value);
                }
            }
        }
        public ulong ID
        {
            get { return this._id; }
            set
            {
                if (value != this._id)
                {
                    ulong oldValue = this._id;
                    this._id = value;
                    RaisePropertyChanged("ID", oldValue, value);
                }
            }
        }

        public string Name
        {
            get { return this._name; }
            set
            {
                if (value != this._name)
                {
                    string oldValue = this._name;
                    this._name = value;
                    RaisePropertyChanged("Name", oldValue, value);
                }
            }
        }


        public string Equation
        {
            get { return this._equation; }
            set
            {
                if (value != this._equation)
                {
                    string oldValue = this._equation;
                    this._equation = value;
                    RaisePropertyChanged("Equation", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Values go through the setters, so changes raise events. EquationOrigin is not stored in
        /// XML, so a loaded entry keeps the origin it was constructed with. A fresh parser is then
        /// built from the loaded equation, and its message output is not used here.
        /// </summary>
        public void fromXML(XObjectElement xParent, XDocumentWithMetadata xDoc)
        {
            ID = xParent.Item("ID", ID);
            Name = xParent.Item("Name", Name);
            Equation = xParent.Item("Equation", Equation);

            parser = new MathExpression();
            String message;
            parser.setExpression(Equation, out message);
        }

        public XObjectElement toXML(XObjectElement xParent, XDocumentWithMetadata xDoc)
        {
            xParent.Item("ID", ID);
            xParent.Item("Name", Name);
            xParent.Item("Equation", Equation);
            return xParent;
        }

        /// <summary>
        /// Copies through the setters, including the origin, and shares the original's parser
        /// object instead of creating one.
        /// </summary>
        public UserDataEntry(UserDataEntry original)
        {
            this.ID = original.ID;
            this.Name = original.Name;
            this.Equation = original.Equation;
            this.EquationOrigin = original.EquationOrigin;
            this.parser = original.parser;
        }
    }

    public class UserDataSet : RFCKeyedCollection<string, UserDataEntry>
    {
        /// <summary>
        /// Entries are keyed by their Name.
        /// </summary>
        protected override string GetKeyForItem(UserDataEntry item)
        {
            return item.Name;
        }
    }

    public class UserDataEqualityComparer : IEqualityComparer<UserDataEntry>
    {
        /// <summary>
        /// Equality ignores EquationOrigin and the parser.
        /// </summary>
        public bool Equals(UserDataEntry x, UserDataEntry y)
        {
            if (x.ID == y.ID && x.Name == y.Name && x.Equation == y.Equation)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Every entry gets the same hash. This agrees with Equals, but hashed sets and
        /// dictionaries must then compare each candidate with Equals.
        /// </summary>
        public int GetHashCode(UserDataEntry ude)
        {
            return 1;
        }
    }

    public class UserDataDetails
    {
        const ulong userDataStartID = 2000;
        /// <summary>
        /// Returns the lowest ID at or above 2000 that no entry uses, rescanning the whole sequence
        /// after each clash. Example: IDs 2000, 2001 and 2005 give 2002; an empty sequence gives
        /// 2000; IDs below 2000 never matter.
        /// </summary>
        public ulong getNewUserID(IEnumerable<UserDataEntry> UserDataEntries)
        {
            ulong newID = userDataStartID;

            bool matchFound;
            do
            {
                matchFound = false;

                foreach (UserDataEntry ude in UserDataEntries)
                {
                    if (newID == ude.ID)
                    {
                        matchFound = true;
                        break;
                    }
                }
                if (matchFound == true)
                    newID += 1;
            }
            while (matchFound == true);

            return newID;

        }

        public UserDataSet UserData { get; } = new UserDataSet();
        public Dictionary<ulong, string> UserDataIDToName { get; } = new Dictionary<ulong, string>();

        public void SaveUserData(string path)
        {
            // The file is created and closed at once, so the handle is released before xDoc.Save
            // writes to the same path.
            using (System.IO.FileStream output = Alphaleonis.Win32.Filesystem.File.Create(path))
            {
                output.Close();

                //make sure that operation wasn't a no-op i.e. tried to save to a readonly file
                if ((System.IO.File.GetAttributes(path) & System.IO.FileAttributes.ReadOnly) != System.IO.FileAttributes.ReadOnly)
                {
                    XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
                    XObjectElement xElement = new XObjectElement("UserDataHeader", typeof(UserDataDetails));
                    // DataPointsCount records the entry count at save time.
                    xElement.Add(new XObjectElement("DataPointsCount", typeof(Int32), UserData.Count));

                    string loadsaveLog;
                    XObjectElement xDataElement = new XObjectElement("DataEntries", typeof(RFCKeyedCollection<string, UserDataEntry>));
                    // Each entry is written into its own UserDataEntry element under DataEntries.
                    foreach (UserDataEntry ude in UserData)
                    {
                        XObjectElement xUserDataElement = new XObjectElement("UserDataEntry", ude.GetType());
                        xDataElement.Add(ude.toXML(xUserDataElement, xDoc));
                    }

                    xElement.Add(xDataElement);
                    xDoc.Save(path, xElement, out loadsaveLog);
                }
            }
        }

        /// <summary>
        /// Does nothing when the file is absent. Loaded entries are appended to any already
        /// present; nothing is cleared first.
        /// </summary>
        public void LoadUserData(string path)
        {
            if (System.IO.File.Exists(path))
            {

                XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
                string loadsaveLog;
                XObjectElement xBodyElement = xDoc.Load(path, out loadsaveLog);
                if (xBodyElement != null)
                {
                    Int32 datapointsCount = 0;
                    datapointsCount = xBodyElement.Item("DataPointsCount", datapointsCount);

                    XObjectElement xDataElements = xBodyElement.ObjectElement("DataEntries");
                    // Entries are read only when a DataEntries element was found and it is not the
                    // body element itself.
                    if (xDataElements != null && !xDataElements.Equals(xBodyElement))
                    {
                        foreach (XObjectElement xDataElement in xDataElements.ObjectElements())
                        {
                            // Each entry starts as LOCAL with ID 0 and empty text, then takes its
                            // values from XML.
                            UserDataEntry ude = new UserDataEntry(UserDataEntry.Origin.LOCAL, 0, String.Empty, String.Empty, null);
                            ude.fromXML(xDataElement, xDoc);
                            UserData.Add(ude);
                            // Dictionary.Add throws if two loaded entries, or a loaded and an
                            // existing entry, share an ID.
                            UserDataIDToName.Add(ude.ID, ude.Name);
                        }
                    }
                }
                else
                {
                    // Load returned no body element; its log text gives the reason.
                    Serilog.Log.Error("unable to load userdata due to: {xdocLoadLog}", loadsaveLog);
                }
            }
        }
    }
}
