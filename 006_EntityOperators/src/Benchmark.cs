/*
 * Times named events on top of Stopwatch. Start(name) first stops and records any event still
 * running, then resets and restarts the watch under the new name, and Stop appends the elapsed
 * milliseconds to that name's entry. Report stops a running event and sums each name's durations
 * into seconds. It returns one line per name, unless only the total is asked for, followed by the
 * total, and can also show the text in a message box. Reset clears the watch and all recorded
 * times.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using EntityOperators.Map;

namespace EntityOperators
{
    /// <summary>
    /// Accumulates elapsed milliseconds per named event in a keyed list of longs, so two runs of
    /// equal length under the same name are both counted.
    /// </summary>
    public class Benchmark : System.Diagnostics.Stopwatch
    {
        private string _event_name;
        private KeyedList<string, long> _event_time;

        public Benchmark()
        {
            _event_name = "";
            _event_time = new KeyedList<string, long>(0);
        }

        private void start_event(string event_name = "")
        {
            _event_name = event_name;
            // The reset is needed so that ElapsedMilliseconds counts only this event and not time
            // carried over from earlier ones.
            base.Reset();
            base.Start();
        }

        public new void Stop()
        {
            base.Stop();

            // Stop always records the current event, even when nothing was running. Report calls
            // Stop only while an event is running.
            _event_time.Add(_event_name, ElapsedMilliseconds);

            _event_name = "";
        }

        public void Start(string event_name = "")
        {
            // A running event is recorded before the next one starts, so Start can be called back
            // to back without a Stop in between.
            if (this.IsRunning)
            {
                Stop();
            }

            start_event(event_name);
        }
        public string Report(bool show_window = false, bool total_time_only = false)
        {
            if (this.IsRunning)
            {
                Stop();
            }

            string report = "";

            if (_event_time != null)
            {
                double total_time = 0.0;

                foreach (var item in _event_time)
                {
                    string name = item.Key;

                    if (name != null)
                    {
                        List<long> event_dureation_list = item.Value;

                        if (event_dureation_list != null)
                        {
                            // Milliseconds are summed, then divided into seconds; for example,
                            // runs of 1500 and 250 ms give 1.75.
                            double time = event_dureation_list.Sum(tstp => tstp) / 1000.0;

                            // With total_time_only set, the per-name lines are left out, but each
                            // time still adds to the total.
                            report += total_time_only ? "" : name + ": " + time.ToString() + "\n";

                            total_time += time;
                        }
                    }
                }

                report += "Total time " + total_time.ToString() + "\n";

                if (show_window)
                {
                    MessageBox.Show(report);
                }
            }

            return report;
        }
        /// <summary>
        /// Because these members are declared with new, a call made through a Stopwatch-typed
        /// reference reaches the base methods and skips the record keeping here.
        /// </summary>
        public new void Reset()
        {
            base.Reset();
            _event_time?.Clear();
        }
    }
}
