/*
 * Event arguments that carry one or more property changes as a map from property name to an (old,
 * new) tuple, plus an optional context dictionary. The base is constructed with a null name, and
 * `PropertyName` is overridden to return the single key instead. The single-value accessors throw
 * unless exactly one property is held. Changes are added one at a time through `addProperty`,
 * which both list constructors use.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA {
    /// <summary>
    /// This is a class that inherits from the PropertyChangedEventArgs, but Contains
    /// additional information in order to track exactly what was changed by a property change.
    /// </summary>
    public class PropertyChangedExtendedEventArgs : System.ComponentModel.PropertyChangedEventArgs {

        /// <summary>
        /// Keyed by property name; Item1 of each tuple is the old value and Item2 is the new one.
        /// </summary>
        Dictionary<string, System.Tuple<object, object>> _properties = new Dictionary<string, System.Tuple<object, object>>();

        /// <summary>
        /// Throws whenever the count is not exactly one, including zero, e.g. args built by the
        /// context-only constructor.
        /// </summary>
        public override string PropertyName {
            get {
                if (1 != _properties.Keys.Count) throw new System.Exception("There is more than one property; only use this when there is exactly one property");
                return _properties.Keys.Single();
            }
        }

        /// <summary>
        /// Same one-entry rule as `PropertyName`; returns Item1 of that entry.
        /// </summary>
        public object OldValue {
            get {
                if (1 != _properties.Values.Count) throw new System.Exception("There is more than one property; only use this when there is exactly one property");
                return _properties.Values.Single().Item1;
            }
        }
        
        public object NewValue {
            get {
                if (1 != _properties.Values.Count) throw new System.Exception("There is more than one property; only use this when there is exactly one property");
                return _properties.Values.Single().Item2;
                
            }
        }

        /// <summary>
        /// Null when no context was passed to the constructor; handlers must check for null before
        /// reading it.
        /// </summary>
        Dictionary<string, object> _propertyChangeContext;

        public Dictionary<string,object> PropertyChangeContext {get { return _propertyChangeContext; } }

        /// <summary>
        /// Exposes the live dictionary through a read-only interface, so entries added later by
        /// `addProperty` are visible through it.
        /// </summary>
        public IReadOnlyDictionary<string, System.Tuple<object, object>> Properties { get { return _properties; } }

        public PropertyChangedExtendedEventArgs(string propertyName, object oldVal, object newVal, Dictionary<string,object> propertyChangeContext = null)
            : this(propertyChangeContext) {
            addProperty(propertyName, oldVal, newVal);

        }

        /// <summary>
        /// The sequence is enumerated once here. A repeated name throws part-way through, after
        /// earlier entries have been added.
        /// </summary>
        public PropertyChangedExtendedEventArgs(IEnumerable<System.Tuple<string, object, object>> properties, Dictionary<string,object> propertyChangeContext=null)
            : this(propertyChangeContext) {
            foreach (var prop in properties) {
                addProperty(prop.Item1, prop.Item2, prop.Item3);
            }
        }

        /// <summary>
        /// Passes null to the base; the `PropertyName` override supplies the name from the
        /// dictionary.
        /// </summary>
        public PropertyChangedExtendedEventArgs(Dictionary<string, object> propertyChangeContext = null) : base(null) {
            _propertyChangeContext = propertyChangeContext;
        }




        /// <summary>
        /// Uses `Dictionary.Add`, so a name already present throws `ArgumentException` and a null
        /// name throws `ArgumentNullException`.
        /// </summary>
        public void addProperty(string propertyName, object oldVal, object newVal) {
            var oldAndNew = System.Tuple.Create(oldVal, newVal);
            _properties.Add(propertyName, oldAndNew);

        }



    }
}
