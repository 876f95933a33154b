/*
 * Holds `PropertyData` items keyed by their `ID`. After each base insert, replace, remove or clear
 * completes, it raises `CollectionChanged` with the matching action. It also computes default
 * colours: the palette is used in order, and once the index passes its end the palette colour is
 * blended toward white or black in growing steps.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Collections.Specialized;
using System.Windows.Media;
using System.ComponentModel;

namespace LORRAVIA {
	/// <summary>
	/// The key is read from `ID` when an item is inserted, so a duplicate ID throws. Changing an
	/// item's ID afterwards does not re-key it.
	/// </summary>
	public class PropertyList : System.Collections.ObjectModel.KeyedCollection<string, PropertyData>, IReadOnlyObservableKeyedCollection<string,PropertyData> {

		#region ReadOnly behaviour

		public bool ReadOnlyContainsKey(string key) {
			return Contains(key);
		}

		/// <summary>
		/// Returns the result of `Contains`; `value` is null when the key is absent.
		/// </summary>
		public bool ReadOnlyTryGetValue(string key, out PropertyData value) {
			bool containsKey = Contains(key);
			if (containsKey) {
				value = this[key];
				return containsKey;
			} else {
				value = default(PropertyData);
				return containsKey;
			}
		}

		#endregion

		protected override string GetKeyForItem(PropertyData item) {
			return item.ID;
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// A clear is reported as `Reset` with no item list, so listeners must re-read the whole
		/// collection.
		/// </summary>
		protected override void ClearItems() {
			base.ClearItems();
			if (CollectionChanged != null) {
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}



		protected override void InsertItem(int index, PropertyData item) {
			base.InsertItem(index, item);
			if (CollectionChanged != null) {
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
			}
		}

		protected override void SetItem(int index, PropertyData item) {
			// The outgoing item is captured before the base call replaces it, so the `Replace`
			// event can carry both the new and the old item.
			var oldItem = this.Items[index];
			base.SetItem(index, item);
			if (CollectionChanged != null) {
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem));
			}
		}

		protected override void RemoveItem(int index) {
			// Captured first because the index no longer holds this item after the base removal.
			var oldItem = this.Items[index];
			base.RemoveItem(index);
			if (CollectionChanged != null) {
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem));
			}
		}

		/// <summary>
		/// An empty palette throws `DivideByZeroException` at the modulo. Example with 10 colours,
		/// max 0.6 and step 0.2: there are 3 blend depths. Index 23 gives atIndex (23/10)%6 = 2,
		/// which is even, so it blends toward 255 at depth 2 with factor 0.4; a red channel of 100
		/// becomes 162. Index 13 gives atIndex 1, which is odd, so it blends toward 0 at factor
		/// 0.2; a red of 100 becomes 80.
		/// </summary>
		public static Color getDefaultPropertyColor(int index, IReadOnlyList<Color> DEFAULT_COLOURS, double BLEND_MAX_FACTOR,double BLEND_STEP_SIZE) {
				Color newDefaultColor = DEFAULT_COLOURS[index % DEFAULT_COLOURS.Count];

				if (DEFAULT_COLOURS.Count <= index) {
					int totalDummies = (int)Math.Ceiling(BLEND_MAX_FACTOR / BLEND_STEP_SIZE);
					// Laps past the first alternate white and black at rising depth, and the
					// pattern repeats every `totalDummies * 2` laps.
					int atIndex = (index / DEFAULT_COLOURS.Count) % (totalDummies * 2);
					byte newBlendColor = atIndex % 2 == 1 ? (byte)0 : (byte)255;
					int blendDepth = atIndex / 2 + 1;
					var blendFactor = Math.Min(BLEND_MAX_FACTOR, blendDepth * BLEND_STEP_SIZE);


					// The blended value lies between the channel and 0 or 255 because the factor
					// is at most the max. Casting to `byte` truncates, e.g. 161.9 becomes 161.
					byte finalR = (byte)(newDefaultColor.R + blendFactor * (newBlendColor - newDefaultColor.R));
					byte finalG = (byte)(newDefaultColor.G + blendFactor * (newBlendColor - newDefaultColor.G));
					byte finalB = (byte)(newDefaultColor.B + blendFactor * (newBlendColor - newDefaultColor.B));

					newDefaultColor = Color.FromArgb(255, finalR, finalG, finalB);
				}//if falls off the end,... modify the color

				return newDefaultColor;
			}
				


		/// <summary>
		/// Uses `Count` as the index, so the result is the colour for the next item to be added.
		/// </summary>
		public Color getNextDefaultColor(IReadOnlyList<Color> DEFAULT_COLOURS, double BLEND_MAX_FACTOR,double BLEND_STEP_SIZE) {
			return getDefaultPropertyColor(Count, DEFAULT_COLOURS, BLEND_MAX_FACTOR, BLEND_STEP_SIZE);
		}
	}
}
