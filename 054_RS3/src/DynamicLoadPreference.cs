/*
 * Holds one time history of (time, value) points for a dynamic load, with a filtered point list, a
 * frequency band and a power-spectrum flag. CopyFrom deep-copies every point into this object's
 * existing collections. fromXML and toXML round-trip the same data under the keys points,
 * points_filtered, min_freq, max_freq and is_used_power_spectrum.
 */
using LORRAVIA;
using System.ComponentModel;

namespace RS3
{
    public class DynamicLoadPreference : INotifyPropertyChanged, IXMLConvertible
    {
        DelayedObservableCollection<DynamicLoadPoint> points_filtered_;
        bool is_used_power_spectrum_;
        /// <summary>
        /// Both collections are cleared and refilled rather than replaced, so bindings on them stay
        /// attached. Every point is copied, so the two preferences share no DynamicLoadPoint
        /// instance.
        /// </summary>
        public void CopyFrom(DynamicLoadPreference prop)
        {
            points.Clear();
            foreach (DynamicLoadPoint p in prop.points)
            {
                points.Add(new DynamicLoadPoint(p));
            }
            points_filtered.Clear();
            foreach (DynamicLoadPoint p in prop.points_filtered)
            {
                points_filtered.Add(new DynamicLoadPoint(p));
            }
            this.min_freq = prop.min_freq;
            this.max_freq = prop.max_freq;
            this.is_used_power_spectrum = prop.is_used_power_spectrum;
        }

        public DelayedObservableCollection<DynamicLoadPoint> points { get; set; }
        /// <summary>
        /// Frequency in Hz of the filtered waveform
        /// </summary>
        public double min_freq { get; set; }
        /// <summary>
        /// Frequency in Hz of the filtered waveform
        /// </summary>
        public double max_freq { get; set; }
        /// <summary>
        /// Notifies only when a different collection instance is assigned; Clear and Add on the
        /// current collection do not pass through this setter.
        /// </summary>
        public DelayedObservableCollection<DynamicLoadPoint> points_filtered
        {
            set
            {
                if (value != points_filtered_)
                {
                    points_filtered_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("points_filtered"));
                    }
                }
            }
            get { return points_filtered_; }
        }
        /// <summary>
        /// Raises its change notification only when the flag actually flips.
        /// </summary>
        public bool is_used_power_spectrum
        {
            set
            {
                if (value != is_used_power_spectrum_)
                {
                    is_used_power_spectrum_ = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("is_used_power_spectrum"));
                    }
                }
            }
            get { return is_used_power_spectrum_; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Preference constructor, with initialization to some default values
        /// </summary>
        public DynamicLoadPreference()
        {
            // A new preference starts with a two-point ramp: -10000 at time 0.0 and -20000 at time
            // 1.0.
            points = new DelayedObservableCollection<DynamicLoadPoint>();
            points.Add(new DynamicLoadPoint(0.0, -10000));
            points.Add(new DynamicLoadPoint(1.0, -20000));
            points_filtered = new DelayedObservableCollection<DynamicLoadPoint>();
            min_freq = 0;
            max_freq = 0;
            is_used_power_spectrum = false;
        }

        /// <summary>
        /// The empty collections must exist before CopyFrom, which clears and refills them instead
        /// of allocating new ones.
        /// </summary>
        public DynamicLoadPreference(DynamicLoadPreference other)
        {
            points = new DelayedObservableCollection<DynamicLoadPoint>();
            points_filtered = new DelayedObservableCollection<DynamicLoadPoint>();
            CopyFrom(other);
        }

        /// <summary>
        /// Called from PropertyData class's built-in fromXML method whenever a static/staged pair is read from an archive
        /// </summary>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Power Spectrum
            XObjectElement xPowerSpectrumRawPoints_xml = xData.ObjectElement("points");
            // Cleared even when the archive has no points element, so a missing element leaves an
            // empty list rather than the constructor's two default points.
            points.Clear();
            if (xPowerSpectrumRawPoints_xml != null)
            {
                foreach (XObjectElement el in xPowerSpectrumRawPoints_xml.ObjectElements())
                {
                    // double.MaxValue is the fallback for a missing key, and any point with either
                    // coordinate at that value is skipped. An element with time 2.0 but no value
                    // is dropped, and so is one whose stored value is exactly double.MaxValue.
                    double first_value = el.Item("time", double.MaxValue);
                    double second_value = el.Item("value", double.MaxValue);
                    if (!(first_value == double.MaxValue) &&
                        !(second_value == double.MaxValue))
                    {
                        points.Add(new DynamicLoadPoint(first_value, second_value));
                    }
                }
            }
            XObjectElement xPowerSpectrumFiltPoints_xml = xData.ObjectElement("points_filtered");
            points_filtered.Clear();
            if (xPowerSpectrumFiltPoints_xml != null)
            {
                foreach (XObjectElement el in xPowerSpectrumFiltPoints_xml.ObjectElements())
                {
                    double first_value = el.Item("time", double.MaxValue);
                    double second_value = el.Item("value", double.MaxValue);
                    if (!(first_value == double.MaxValue) &&
                        !(second_value == double.MaxValue))
                    {
                        points_filtered.Add(new DynamicLoadPoint(first_value, second_value));
                    }
                }
            }
            // The frequency band and the flag keep their current values when their keys are
            // absent.
            min_freq = xData.Item("min_freq", min_freq);
            max_freq = xData.Item("max_freq", max_freq);
            is_used_power_spectrum = xData.Item("is_used_power_spectrum", is_used_power_spectrum);
        }

        /// <summary>
        /// Called from PropertyData class's built-in toXML method whenever a static/staged pair is written to an archive
        /// </summary>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            //Power Spectrum
            XObjectElement xPowerSpectrumRawPoints_xml = new XObjectElement("points", points.GetType());
            foreach (DynamicLoadPoint p in points)
            {
                // Each point is written as a Point child; the reader walks all child elements
                // whatever their name.
                XObjectElement xPoint = new XObjectElement("Point", p.GetType());
                xPoint.Item("time", p.time);
                xPoint.Item("value", p.value);
                xPowerSpectrumRawPoints_xml.Add(xPoint);
            }
            xData.Add(xPowerSpectrumRawPoints_xml);

            XObjectElement xPowerSpectrumFiltPoints_xml = new XObjectElement("points_filtered", points_filtered.GetType());
            foreach (DynamicLoadPoint p in points_filtered)
            {
                XObjectElement xPoint = new XObjectElement("Point", p.GetType());
                xPoint.Item("time", p.time);
                xPoint.Item("value", p.value);
                xPowerSpectrumFiltPoints_xml.Add(xPoint);
            }
            xData.Add(xPowerSpectrumFiltPoints_xml);

            xData.Item("min_freq", min_freq);
            xData.Item("max_freq", max_freq);
            xData.Item("is_used_power_spectrum", is_used_power_spectrum);

            return xData;
        }
    }
}
