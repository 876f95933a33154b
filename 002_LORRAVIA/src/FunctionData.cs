/*
 * Gives library functions a name that is never null when read, and a UUID that only derived types
 * can set.
 */
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /** Abstract base for function data containers stored in function libraries.
     */ 
    public abstract class FunctionData : PropertyChangedRaiser
    {
        private string _name;
        public string Name
        {
            get
            {
                // The first read of an unset name stores the default without raising
                // PropertyChanged, and a later null assignment brings the default back on the next
                // read.
                if (_name == null)
                    _name = "New Function";
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    string old_name = _name;
                    _name = value;
                    RaisePropertyChanged("Name", old_name, value);
                }
            }
        }

        public string UUID { get; protected set; }

        public abstract void copyProperties(FunctionData to_copy);

        public abstract FunctionData clone();

        protected FunctionData()
        {
        }
    }
}
