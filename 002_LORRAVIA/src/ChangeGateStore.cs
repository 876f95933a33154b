/*
 * Keeps one process-wide table of named boolean gates through the shared static Instance. A gate
 * that was never set reads as false, and Set either adds the gate or overwrites its value.
 */
using System.Collections.Generic;

namespace LORRAVIA {
    public class ChangeGateStore {
        public static ChangeGateStore Instance = new ChangeGateStore();

        Dictionary<string, bool> _gates = new Dictionary<string, bool>();

        public bool Get(string gate) {
            bool has_value;
            if (_gates.TryGetValue(gate, out has_value)) {
                return has_value;
            }
            else {
                return false;
            }
        }

        public void Set(string gate, bool value) {
            _gates[gate] = value;
        }

        /// <summary>
        /// Returns the dictionary's live key view, so adding a new gate while enumerating it makes
        /// the enumeration throw.
        /// </summary>
        public IEnumerable<string> Gates {
            get {
                return _gates.Keys;
            }
        }
    }
}
