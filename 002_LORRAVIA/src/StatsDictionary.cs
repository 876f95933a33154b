/*
 * Maps string keys to StatsDistribution values and reads and writes them in an XObjectElement
 * tree, with every item name starting with prefix. toXML writes a count, then one KeyValuePair per
 * entry holding the distribution label, stdv, absolute and relative bounds, and isInUse. fromXML
 * clears the dictionary and rebuilds it. It uses the relative bounds when they are present, and
 * otherwise derives them from the absolute max and min.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace LORRAVIA
{
	public class StatsDictionary : Dictionary<String, StatsDistribution>
	{		
        public StatsDictionary()
		{
		}

		/// <summary>
		/// The copy holds the same StatsDistribution objects as the source; a null source gives an
		/// empty dictionary.
		/// </summary>
		public StatsDictionary(StatsDictionary other)
		{
			if ( other != null )
			{
				foreach(KeyValuePair<String, StatsDistribution> pair in other )
				{
					Add(pair.Key, pair.Value);
				}
			}
		}

        public XObjectElement fromXML(XObjectElement xData, XDocumentWithMetadata xDoc, string prefix)
		{
			this.Clear();

			int statsMapCount = 0;
			statsMapCount = xData.Item(prefix + "statsMapCount", statsMapCount);

            XObjectElement newPropStatsMapObject = xData.ObjectElement(prefix + "PropStatsMap");
            if(newPropStatsMapObject != null)
            {
                foreach(XObjectElement kvPairObject in newPropStatsMapObject.ObjectElements())
                {
                    string key = "";
                    key = kvPairObject.Item("key", key);

                    StatsDistribution val = new StatsDistribution();

                    // A missing "dist" item falls back to the default distribution's label, so the
                    // default type is kept.
                    string distFileLabelDefault = EnumViewConverter.GetEnumFileLabel(val.dist);
                    string distFileLabel = kvPairObject.Item("dist", distFileLabelDefault);
                    val.dist = (StatsDistribution.StatsDistributionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(StatsDistribution.StatsDistributionType), distFileLabel);

                    val.stdv = kvPairObject.Item("stdv", val.stdv);

                    // Files without "rel_max" give relative bounds around the midpoint: max 10 and
                    // min 4 give a midpoint of 7, with rel_min 3 and rel_max 3.
                    if(!kvPairObject.HasItem("rel_max"))
                    {
                        // reading old file, the max/min values will be de-jittered
                        double max = kvPairObject.Item("max", 0);
                        double min = kvPairObject.Item("min", 0);

                        double midpoint = (max + min) / 2;

                        val.set_relative_min(midpoint - min);
                        val.set_relative_max(max - midpoint);
                    }
                    else
                    {
                        //reading newer file with relative max/min values
                        val.set_relative_max(kvPairObject.Item("rel_max", val.get_relative_max()));
                        val.set_relative_min(kvPairObject.Item("rel_min", val.get_relative_min()));
                    }

                    // A missing "isInUse" keeps the new object's default.
                    val.isInUse = kvPairObject.Item("isInUse", val.isInUse);

                    // A key repeated in the file makes Add throw.
                    this.Add(key, val);
                }
            }
			// Returns the same element it was given.
			return xData;
		}

		public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc, string prefix)
		{
			// Both absolute and relative bounds are written, while fromXML reads the absolute ones
			// only when "rel_max" is absent.
			xData.Item(prefix + "statsMapCount", this.Count);
			
			XObjectElement newPropStatsMapObject = new XObjectElement(prefix + "PropStatsMap", typeof(Dictionary<string, StatsDistribution>));
			
			foreach(KeyValuePair<string, StatsDistribution> pair in this)
            {                
                XObjectElement newKeyValuePairObj = new XObjectElement("KeyValuePair", typeof(string));
				newKeyValuePairObj.Item("key", pair.Key);
                newKeyValuePairObj.Item("dist", EnumViewConverter.GetEnumFileLabel(pair.Value.dist));
                newKeyValuePairObj.Item("stdv", pair.Value.stdv);
                newKeyValuePairObj.Item("max", pair.Value.max);
                newKeyValuePairObj.Item("min", pair.Value.min);
                newKeyValuePairObj.Item("rel_max", pair.Value.get_relative_max());
                newKeyValuePairObj.Item("rel_min", pair.Value.get_relative_min());
                newKeyValuePairObj.Item("isInUse", pair.Value.isInUse);
                newPropStatsMapObject.Add(newKeyValuePairObj);
			}
			xData.Add(newPropStatsMapObject);
			return xData;
		}
    }
}
