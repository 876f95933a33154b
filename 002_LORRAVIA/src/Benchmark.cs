/*
 * Times named events with the Stopwatch it extends and keeps every interval per event name, in
 * milliseconds. Start closes any running event before restarting the clock, and Stop files the
 * elapsed time under the current name. Report sums each name in seconds and can also show the text
 * in a message box.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
    public class Benchmark : Stopwatch
    {
        private string _event_name;
        /// <summary>
        /// Repeated names accumulate: every interval recorded for a name is appended to its list.
        /// </summary>
        private Dictionary<string, List<long>> _event_time;

        public Benchmark() : base()
        {
            _event_name = "";
            _event_time = new Dictionary<string, List<long>>();
        }

        private void start_event(string event_name = "")
        {
            _event_name = event_name;
            base.Reset();
            base.Start();
        }

        /// <summary>
        /// This hides Stopwatch.Stop, so a call made through a plain Stopwatch reference skips the
        /// recording.
        /// </summary>
        new public void Stop()
        {
            base.Stop();
            AddEventTime(_event_name, this.ElapsedMilliseconds);
            _event_name = "";
        }

        public void Start(string event_name="")
        {
            if (this.IsRunning)
                Stop();
            start_event(event_name);
        }

        public string Report(bool show_window=false, bool total_time_only=false)
        {
            // Stopping first files the running event so that it is counted in the report.
            if (this.IsRunning)
                this.Stop();
            string result = "";
            if (_event_time != null)
            {
                double total_time = 0.0;
                foreach (KeyValuePair<string, List<long>> kvp in _event_time)
                {
                    string key = kvp.Key;
                    if (key != null)
                    {
                        List<long> times = kvp.Value;
                        if (times != null)
                        {
                            // Example: intervals of 1200 and 300 ms give 1.5 seconds.
                            double sum = times.Sum(tstp => tstp) / 1000.0;
                            // With total_time_only set, only the final total line is written.
                            result += total_time_only ? "" : key + ": " + sum.ToString() + "\n";
                            total_time += sum;
                        }
                    }
                }
                result += "Total time " + total_time.ToString() + "\n";
                if (show_window)
                    MessageBox.Show(result);
            }
            return result;
        }

        public new void Reset()
        {
            // Clears the recorded intervals as well as the clock.
            base.Reset();
            _event_time?.Clear();
        }

        /// <summary>
        /// The list is created the first time a key is used. Unnamed events all collect under the
        /// empty string.
        /// </summary>
        public void AddEventTime(string key, long value)
        {
            if (!_event_time.TryGetValue(key, out List<long> values))
            {
                values = new List<long>();
                _event_time.Add(key, values);
            }
            values.Add(value);
        }
    }
}
