/*
 * Times named events with a Stopwatch base. Start(name) closes any running event, then resets and
 * restarts the clock under the new name. Stop appends the elapsed milliseconds to that name's list
 * and clears the current name. Report stops the clock, converts each name's summed milliseconds to
 * seconds, and adds a grand total. Reset clears both the clock and every recorded list.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Sums elapsed milliseconds per named event; times for one name are kept in a list, so two
    /// runs of identical length under the same name both count in the report.
    /// </summary>
    public class Benchmark : System.Diagnostics.Stopwatch
    {
        string _event_name;
        Dictionary<string, List<long>> _event_time;
        public Benchmark()
        {
            _event_name = "";
            _event_time = new Dictionary<string, List<long>>();
        }

        /// <summary>
        /// Reset comes before Start so that ElapsedMilliseconds covers only this event and not time
        /// left over from earlier ones.
        /// </summary>
        private void start_event(string event_name = "")
        {
            _event_name = event_name;
            base.Reset();
            base.Start();
        }

        public void Stop()
        {
            base.Stop();
            AddEventTime(_event_name, base.ElapsedMilliseconds);
            _event_name = "";
        }

        /// <summary>
        /// Stopping a running event first records its time under its own name, before _event_name
        /// is overwritten.
        /// </summary>
        public void Start(string event_name = "")
        {
            if (IsRunning)
                Stop();
            start_event(event_name);
        }

        public string Report(bool show_window = false, bool total_time_only = false)
        {
            Stop();
            string report = "";
            if (_event_time != null)
            {
                double total = 0.0;
                foreach (var kvp in _event_time)
                {
                    if (kvp.Key is string && kvp.Value is List<long>)
                    {
                        // Summed milliseconds are divided by 1000.0 to give seconds as a double.
                        // For example, runs of 1500 and 500 ms give 2.
                        var tot_time = kvp.Value.Sum(tstp => tstp) / 1000.0;
                        report += total_time_only ? "" : $"{kvp.Key}: {tot_time}\n";
                        total += tot_time;
                    }
                }
                // The total line is written even when total_time_only suppresses the per-event
                // lines.
                report += $"Total time {total}\n";
                if (show_window)
                    System.Windows.MessageBox.Show(report);
            }
            return report;
        }
        public void Reset()
        {
            base.Reset();
            if (_event_time != null)
                _event_time.Clear();
        }

        /// <summary>
        /// The first time a key is seen, its list is created and stored, so later times for that
        /// key are appended to the same list.
        /// </summary>
        public void AddEventTime(string key, long value)
        {
            if (!_event_time.TryGetValue(key, out List<long> value_list))
            {
                value_list = new List<long>();
                _event_time.Add(key, value_list);
            }
            value_list.Add(value);
        }
    }
}
