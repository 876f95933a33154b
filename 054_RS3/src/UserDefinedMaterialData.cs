/*
 * Holds a user-defined material as an index, a name and an ordered list of named numeric
 * parameters, and round-trips them through XML. Every setter on the material and on its nested
 * parameter type compares against the stored value and raises a change notification with the old
 * and new values only when they differ. copyFrom and fromXML each build a complete new parameter
 * list and assign it once. toXML writes the count, then one Parameter element per entry under a
 * Parameters element, which fromXML walks back in order.
 */
using System;
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class UserDefinedMaterialData : PropertyChangedRaiser, IXMLConvertible
    {

        private string _name;

        /// <summary>
        /// A single named value whose setters notify, while its copyFrom writes the fields directly
        /// and so raises no notification.
        /// </summary>
        public class UserDefinedMaterialParameter : PropertyChangedRaiser, IXMLConvertible
        {
            private string _name;
            private double _value;

            public UserDefinedMaterialParameter()
            {
                _name = null;
                // fromXML does not keep this starting value: a parameter read without a Value
                // entry gets 0 instead.
                _value = double.MaxValue;
            }
            
            public UserDefinedMaterialParameter(UserDefinedMaterialParameter other)
            {
                copyFrom(other);
            }
            
            public void copyFrom(UserDefinedMaterialParameter other)
            {
                _name = other._name;
                _value = other._value;
            }
            public string Name
            {
                get => _name;
                set
                {
                    if (_name != value)
                    {
                        var oldVal = _name;
                        _name = value;
                        RaisePropertyChanged("Name", oldVal, value);
                    }
                }
            }

            public double Value
            {
                get => _value;
                set
                {
                    if (_value != value)
                    {
                        var oldVal = _value;
                        _value = value;
                        RaisePropertyChanged("Value", oldVal, value);
                    }
                }
            }

            public void fromXML(XObjectElement xMaterialProperty, XDocumentWithMetadata xDoc)
            {
                Name = xMaterialProperty.Item("Name", "parameter");
                Value = xMaterialProperty.Item("Value", 0d);
            }

            public XObjectElement toXML(XObjectElement xMaterialProperty, XDocumentWithMetadata xDoc)
            {
                xMaterialProperty.Item("Name", Name);
                xMaterialProperty.Item("Value", Value);
                return xMaterialProperty;
            }
        }
        /// <summary>
        /// -1 matches the value fromXML uses when no IndexInDLL entry is present.
        /// </summary>
        private int _indexInDLL = -1;

        /// <summary>
        /// Stays null after the default constructor until copyFrom, fromXML or the Parameters
        /// setter assigns a list.
        /// </summary>
        private List<UserDefinedMaterialParameter> _parameters;

        public UserDefinedMaterialData()
        {
            
        }

        public UserDefinedMaterialData(UserDefinedMaterialData other)
        {
            copyFrom(other);
        }

        /// <summary>
        /// Goes through the setters, so only fields that differ from the source raise
        /// notifications. Each parameter is rebuilt as a new object, so later edits to one
        /// material's parameter objects do not show up in the other's.
        /// </summary>
        public void copyFrom(UserDefinedMaterialData other)
        {
            IndexInDLL = other.IndexInDLL;
            Name = other.Name;
            // Assigning a new list raises a single Parameters change, so the list is filled
            // before it is assigned.
            var parameters = new List<UserDefinedMaterialParameter>(other.Parameters.Count);
            foreach (var param in other.Parameters)
            {
                var thisParam = new UserDefinedMaterialParameter();
                thisParam.Name = param.Name;
                thisParam.Value = param.Value;
                parameters.Add(thisParam);
            }
            Parameters = parameters;
        }

        public int IndexInDLL
        {
            get => _indexInDLL;
            set
            {
                if (_indexInDLL != value)
                {
                    var oldVal = _indexInDLL;
                    _indexInDLL = value;
                    RaisePropertyChanged("IndexInDLL", oldVal, value);
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    var oldVal = _name;
                    _name = value;
                    RaisePropertyChanged("Name", oldVal, value);
                }
            }
        }

        public List<UserDefinedMaterialParameter> Parameters
        {
            get => _parameters;
            set
            {
                // Compares references, not contents: reassigning the same list instance after
                // editing it raises nothing, while a new list with equal items still raises a
                // change.
                if (_parameters != value)
                {
                    var oldVal = _parameters;
                    _parameters = value;
                    RaisePropertyChanged("Parameters", oldVal, value);
                }
            }
        }

        public void fromXML(XObjectElement xUserDefinedMaterial, XDocumentWithMetadata xDoc)
        {
            IndexInDLL = xUserDefinedMaterial.Item("IndexInDLL", -1);
            Name = xUserDefinedMaterial.Item("Name","User Defined");

            // ParameterCount only presizes the list; the entries come from the Parameters child
            // elements, so a stored count of 3 with two Parameter elements yields two parameters.
            var parameterCount = xUserDefinedMaterial.Item("ParameterCount", 0);

            var parameters = new List<UserDefinedMaterialParameter>(parameterCount);
            foreach (var xParam in xUserDefinedMaterial.ObjectElement("Parameters").ObjectElements())
            {
                var param = new UserDefinedMaterialParameter();
                param.fromXML(xParam, xDoc);
                parameters.Add(param);
            }
            Parameters = parameters;
        }

        public XObjectElement toXML(XObjectElement xUserDefinedMaterial, XDocumentWithMetadata xDoc)
        {
            xUserDefinedMaterial.Item("IndexInDLL", IndexInDLL);
            xUserDefinedMaterial.Item("Name", Name);
            // The count is written ahead of the Parameters element so fromXML can size its list
            // before it walks the children.
            xUserDefinedMaterial.Item("ParameterCount", Parameters.Count);
            var xProperties = new XObjectElement("Parameters", typeof(List<UserDefinedMaterialParameter>));
            foreach (var param in Parameters)
            {
                var xProperty = new XObjectElement("Parameter", typeof(UserDefinedMaterialParameter));
                param.toXML(xProperty, xDoc);
                xProperties.Add(xProperty);
            }
            xUserDefinedMaterial.Add(xProperties);
            return xUserDefinedMaterial;
        }
    }
}
