/*
 * Holds the active theme's icon-name dictionary and a shared cache of decoded image files.
 * Instances read and write the dictionary stored on ThemeControl and raise PropertyChanged when it
 * is replaced, so bindings that resolve icon names re-evaluate after changeTheme. The static
 * helpers turn a pack path into a BitmapDecoder, either from the cache or by decoding the file,
 * and choose a frame of a requested width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORRAVIA.UserInterface
{
    public class IconControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and keyed by lower-cased paths with spaces written as %20.
        /// </summary>
        private static Dictionary<string, BitmapDecoder> _cachedImageBitmaps = new Dictionary<string, BitmapDecoder>();

        public Dictionary<string, string> CurrentIconDictionary
        {
            get
            {
                return ThemeControl.CurrentIconDictionary;
            }
            set
            {
                ThemeControl.CurrentIconDictionary = value;
                ThemeControl.CurrentIconDictionary = value;
                // info is null here, which WPF bindings treat as a change to every property.
                OnPropertyChanged();
            }
        }

        public string GetIconFromDictionary(string name)
        {

            // Null, blank or unknown names fall back to the entry named "Null"; if that key is
            // missing too, the indexer throws KeyNotFoundException.
            if (!string.IsNullOrWhiteSpace(name) && CurrentIconDictionary.ContainsKey(name))
            {
                return CurrentIconDictionary[name];
            }

            return CurrentIconDictionary["Null"];
        }

        

        public IconControl()
        {
            // Creating an instance resets the dictionary stored on ThemeControl to the default
            // set.
            CurrentIconDictionary = ThemeControl.DefaultModeIconDictionary;
        }

        public void changeTheme(ThemeControl.eThemeModes themeMode)
        {
            if (themeMode == ThemeControl.eThemeModes.DARK_THEME)
            {
                CurrentIconDictionary = ThemeControl.DarkModeIconDictionary;
            }
            else 
            {
                CurrentIconDictionary = ThemeControl.DefaultModeIconDictionary; 
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public static string getImageFileKey(string imageFile)
        {
            // For example, "/Icons/My Icon.ico" becomes "/icons/my%20icon.ico"; null stays null.
            return imageFile?.ToLower()?.Replace(" ", "%20");
        }

        public static void AddToCachedBitmaps(string mid, string key, BitmapDecoder decoder)
        {
            // Dictionary.Add throws ArgumentException if the same mid and key combination was
            // added before.
            _cachedImageBitmaps.Add(string.Format("/{0}{1}", mid, key), decoder);
        }        

        public static BitmapDecoder getBitmapDecoder(string imageFile)
        {
            string key = getImageFileKey(imageFile);
            BitmapDecoder result = null;
            // On a cache miss the file is decoded but never stored; OnLoad reads the whole image
            // up front. Only IOException becomes null, and other exceptions reach the caller.
            if (!_cachedImageBitmaps.TryGetValue(key, out result))
            {
                try
                {
                    result = BitmapDecoder.Create(new Uri("pack://application:,,," + imageFile), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
                catch (System.IO.IOException)
                {
                    result = null;
                }
            }

            if (result == null)
            {
                // A missing or unreadable file resolves to the cached null icon if one was added;
                // otherwise the method returns null.
                _cachedImageBitmaps.TryGetValue("/ScientificComputing;component/icons/null.ico", out result);
            }
            return result;
        }

        public static ImageSource GetImageSourceFromIcon(string iconFile, double size = 16)
        {
            if (!string.IsNullOrEmpty(iconFile))
            {
                var comp = getBitmapDecoder(iconFile);
                if (comp == null)
                {
                    return null;
                }
                BitmapFrame bitmapFrame = null;
                // An exact width match wins; otherwise the narrowest frame is used, so asking for
                // 20 from frames of 16, 32 and 48 returns the 16 frame.
                if (comp.Frames.Any(f => f.Width == size))
                {
                    bitmapFrame = comp.Frames.First(f => f.Width == size);
                }
                if (bitmapFrame == null)
                {
                    bitmapFrame = comp.Frames.OrderBy(f => f.Width).FirstOrDefault();
                }
                return bitmapFrame;
            }
            return null;
        }
    }
}
