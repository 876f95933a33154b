using LORRAVIA;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace LORRAVIA
{
	/** <summary>
	* 	This is the viewModel class for the dialog for adjusting the transparency and scale/rotation of a geotextile image
	*   An instance of this class will be the datacontext for the ImageTextureTransformDialog when it is opened
	* </summary>
	*/
	public class ImageTextureTransformDialogBase : ViewModelBase
    {
		public ImageTextureTransformDialogBase(BitmapImage image, String imageName)
		{
			ImageFilename = imageName;
			BitmapImageSource = image;
			ResetScalePoints();
			_oldImageFileName = ImageFilename;
		}
		/// <summary>
		/// With an empty name no bitmap is loaded, so the pixel size stays 0 until an image is set.
		/// </summary>
		public ImageTextureTransformDialogBase(String imageName = "")
		{
			ImageFilename = imageName;
			if (imageName!=String.Empty)
				BitmapImageSource = new BitmapImage(new Uri(ImageFilename, UriKind.Absolute));
			ResetScalePoints();
			_oldImageFileName = ImageFilename;
		}

		private double _pixelWidth
		{ get; set; }
		private double _pixelHeight
		{ get; set; }

		// BitmapImageSource - the actual image to be displayed on the dialog's datagrid
		private BitmapImage _BitmapImageSource;
		public BitmapImage BitmapImageSource
		{
			get
			{
				return _BitmapImageSource;
			}
			set
			{
				_BitmapImageSource = value;
				// The pixel size is cached here for coordinate conversion, so the image must not
				// be null.
				_pixelWidth = value.PixelWidth;
				_pixelHeight = value.PixelHeight;
				NotifyPropertyChanged("BitmapImageSource");
				NotifyPropertyChanged("MaxWidth");
				NotifyPropertyChanged("MaxHeight");
			}
		}

		// this is the filename of the image
		private String _ImageFilename;
		public String ImageFilename
		{
			get
			{
				return _ImageFilename;
			}
			set
			{
				_ImageFilename = value;
				NotifyPropertyChanged("ImageFilename");
			}
		}

		//some properties to be used for the exchange through main editor form
        private readonly string _oldImageFileName;
		public String OldImageFileName
		{
			get => _oldImageFileName;
		}

		private Point _ImageScale1Pt;
		public Point ImageScale1Pt { 
			get
			{
				return _ImageScale1Pt;
			}
			set
			{
				// The incoming point is in screen coordinates. It is stored in image pixels, while
				// the icon margin keeps the raw screen position.
				Point temp = new Point(value.X, value.Y);
				transformImageCoords(ref temp);
				_ImageScale1Pt = temp;
				UpdateSelectionArea(value,ref _ScaleIcon1Margin);
				NotifyPropertyChanged("ImageScale1PtX");
				NotifyPropertyChanged("ImageScale1PtY");
			}
		}
		// properties bound to the textbox for editing locations of ScaleIcons
		public double ImageScale1PtX
		{
			get
			{
				return _ImageScale1Pt.X;
			}
			set
			{
				// Textbox values are already in image pixels, so they are converted back to screen
				// coordinates to move the icon.
				if (_ImageScale1Pt.X != value)
				{
                    _ImageScale1Pt.X = value;
                    NotifyPropertyChanged("ImageScale1PtX");
                    UpdateImageScalePointFromTextBoxes(_ImageScale1Pt.X, _ImageScale1Pt.Y, ref _ScaleIcon1Margin);
                }
                
			}
		}
		public double ImageScale1PtY
		{
			get
			{
				return _ImageScale1Pt.Y;
			}
			set
			{
				if (_ImageScale1Pt.Y != value)
				{
                    _ImageScale1Pt.Y = value;
                    NotifyPropertyChanged("ImageScale1PtY");
                    UpdateImageScalePointFromTextBoxes(_ImageScale1Pt.X, _ImageScale1Pt.Y, ref _ScaleIcon1Margin);

                }
			}
		}

		private bool _SettingImageScale1;
		/// <summary>
		/// Setting one placement flag to true clears the other, so at most one scale point is being
		/// placed at a time.
		/// </summary>
		public bool SettingImageScale1
		{
			get
			{
				return _SettingImageScale1;
			}
			set
			{
				_SettingImageScale1 = value;
				if (value == true)
				{
					_SettingImageScale2 = !value;
					NotifyPropertyChanged("SettingImageScale2");
				}
				NotifyPropertyChanged("SettingImageScale1");
			}
		}

		private Point _ImageScale2Pt;
		public Point ImageScale2Pt
		{
			get
			{
				return _ImageScale2Pt;
			}
			set
			{
				Point temp = new Point(value.X, value.Y);
				transformImageCoords(ref temp);
				_ImageScale2Pt = temp;
				UpdateSelectionArea(value,ref _ScaleIcon2Margin);
				NotifyPropertyChanged("ImageScale2PtX");
				NotifyPropertyChanged("ImageScale2PtY");
			}
		}
		public double ImageScale2PtX
		{
			get
			{
				return _ImageScale2Pt.X;
			}
			set
			{
				if (_ImageScale2Pt.X != value)
				{
                    _ImageScale2Pt.X = value;
                    NotifyPropertyChanged("ImageScale2PtX");
                    UpdateImageScalePointFromTextBoxes(_ImageScale2Pt.X, _ImageScale2Pt.Y, ref _ScaleIcon2Margin);

                }
			}
		}
		public double ImageScale2PtY
		{
			get
			{
				return _ImageScale2Pt.Y;
			}
			set
			{
				if (_ImageScale2Pt.Y != value)
				{
                    _ImageScale2Pt.Y = value;
                    NotifyPropertyChanged("ImageScale2PtY");
                    UpdateImageScalePointFromTextBoxes(_ImageScale2Pt.X, _ImageScale2Pt.Y, ref _ScaleIcon2Margin);

                }
			}
		}
        private void UpdateImageScalePointFromTextBoxes(double scalePtX, double scalePtY, ref Thickness scaleIconMargin)
        {
            Point temp = new Point(scalePtX, scalePtY);
            transformImageScreenCoords(ref temp);
            UpdateSelectionArea(temp, ref scaleIconMargin);
        }
        

        private void UpdateSelectionArea(Point imagePoint, ref Thickness scaleIconMargin)
		{
			scaleIconMargin.Left =  imagePoint.X;
			scaleIconMargin.Top = imagePoint.Y;
			// The margin is written through its backing field, so both icon margins are announced.
			NotifyPropertyChanged("ScaleIcon1Margin");
			NotifyPropertyChanged("ScaleIcon2Margin");
            UpdateRectangle();
		}

		private void UpdateRectangle()
		{
			// The size is clamped to zero when icon 2 sits left of or above icon 1.
			RectangleWidth = Math.Max(0, ScaleIcon2Margin.Left - ScaleIcon1Margin.Left);
			RectangleHeight = Math.Max(0, ScaleIcon2Margin.Top - ScaleIcon1Margin.Top);
			RectangleMargin = new Thickness(ScaleIcon1Margin.Left, ScaleIcon1Margin.Top, 0, 0);
		}

        

        // the visibility of the ScaleIcon1
        private bool _ScaleIcon1Visibility;
		public bool ScaleIcon1Visibility
		{
			get
			{
				return _ScaleIcon1Visibility;
			}
			set
			{
				_ScaleIcon1Visibility = value;
				NotifyPropertyChanged("ScaleIcon1Visibility");
			}
		}

		// the visibility of the ScaleIcon2
		private bool _ScaleIcon2Visibility;
		public bool ScaleIcon2Visibility
		{
			get
			{
				return _ScaleIcon2Visibility;
			}
			set
			{
				_ScaleIcon2Visibility = value;
				NotifyPropertyChanged("ScaleIcon2Visibility");
			}
		}

		// the margin of ScaleIcon1 (neglected thickness element)
		private Thickness _ScaleIcon1Margin;
		public Thickness ScaleIcon1Margin
		{
			get
			{
				return _ScaleIcon1Margin;
			}
			set
			{
				_ScaleIcon1Margin = value;
				NotifyPropertyChanged("ScaleIcon1Margin");
			}
		}

		// the margin of ScaleIcon2 (neglected thickness element)
		private Thickness _ScaleIcon2Margin;
		public Thickness ScaleIcon2Margin
		{
			get
			{
				return _ScaleIcon2Margin;
			}
			set
			{
				_ScaleIcon2Margin = value;
				NotifyPropertyChanged("ScaleIcon2Margin");
			}
		}

		// Whether users are currently setting the loc of ScaleIcon2 or not
		private bool _SettingImageScale2;
		public bool SettingImageScale2
		{
			get
			{
				return _SettingImageScale2;
			}
			set
			{
				_SettingImageScale2 = value;
				if (value == true)
				{
					_SettingImageScale1 = !value;
					NotifyPropertyChanged("SettingImageScale1");
				}
				NotifyPropertyChanged("SettingImageScale2");
			}
		}

		private double _RectangleWidth;
		public double RectangleWidth 
		{ 
			get
			{
				return _RectangleWidth;
			}
			set
			{
				_RectangleWidth = value;
				NotifyPropertyChanged("RectangleWidth");
			}
		}
		private double _RectangleHeight;
		public double RectangleHeight
		{
			get
			{
				return _RectangleHeight;
			}
			set
			{
				_RectangleHeight = value;
				NotifyPropertyChanged("RectangleHeight");
			}
		}
		private Thickness _RectangleMargin = new Thickness(0);
		public Thickness RectangleMargin
		{
			get
			{
				return _RectangleMargin;
			}
			set
			{
				_RectangleMargin = value;
				NotifyPropertyChanged("RectangleMargin");
			}
		}

		// The ActualWidth and ActualHeight of the image don't always match
		// with the calculation, so these are set from the code-behind and they update
		// the scale pts when changed
		private double _textureImageActualWidth;
		public double textureImageActualWidth
		{
			get
			{
				return _textureImageActualWidth;
			}
			set
			{
				_textureImageActualWidth = value;
				resetImageScalePoints();
			}
		}
		private double _textureImageActualHeight;
		public double textureImageActualHeight
		{
			get
			{
				return _textureImageActualHeight;
			}
			set
			{
				_textureImageActualHeight = value;
				resetImageScalePoints();
			}
		}

		// often the scale Points are dependent on textureImageActualHeight and textureImageActualWidth being filled, and so
		// this should be called a lot when those element changes
		private void resetImageScalePoints()
		{
			// Nothing is done until the displayed size is known, because both sizes are needed as
			// divisors.
			if (_textureImageActualHeight != 0 && _textureImageActualWidth != 0)
			{
				Point temp = new Point(_ImageScale1Pt.X, _ImageScale1Pt.Y);
				transformImageScreenCoords(ref temp);
				ScaleIcon1Margin = new Thickness(temp.X, temp.Y, 0d, 0d);
				temp = new Point(_ImageScale2Pt.X, _ImageScale2Pt.Y);
				transformImageScreenCoords(ref temp);
				ScaleIcon2Margin = new Thickness(temp.X, temp.Y, 0d, 0d);
			}
		}

		/// <summary>
		/// Converts screen coordinates to image pixels with Y flipped to point up. For example, a
		/// 200x400 image shown at 100x200: screen (50, 50) becomes pixel (100, 400 - 100 = 300).
		/// </summary>
		private void transformImageCoords(ref Point pos)
		{
			if (textureImageActualWidth != 0 && textureImageActualHeight != 0)
			{
				pos.X = pos.X * (_pixelWidth / textureImageActualWidth);
				pos.Y = _pixelHeight - pos.Y * (_pixelHeight / textureImageActualHeight);
				
			}
		}
		/// <summary>
		/// This is the inverse of transformImageCoords. Pixel (100, 300) on that same image returns
		/// to screen (50, 50).
		/// </summary>
		private void transformImageScreenCoords(ref Point pos)
		{
			if (textureImageActualWidth != 0 && textureImageActualHeight != 0)
			{
				pos.X = pos.X * textureImageActualWidth / _pixelWidth;
				pos.Y = textureImageActualHeight - pos.Y * textureImageActualHeight / _pixelHeight;
			}
		}
		// handle the mouse down on the image. This will relocate the scale icons
		public void HandleImage_MouseDown(Point pos)
		{
			if (SettingImageScale1)
			{
				SettingImageScale1 = false;
				ImageScale1Pt = pos;
				return;
			}
			if (SettingImageScale2)
			{
				SettingImageScale2 = false;
				ImageScale2Pt = pos;
				return;
			}
		}
		// will call this when the mouse moves over the image. This will get the position of the mouse
		// and will drag the relevant scale icons to wherever the mouse is
		public void HandleImage_MouseMove(Point pos)
		{
			if (SettingImageScale1)
			{
				ImageScale1Pt = pos;
				return;
			}
			if (SettingImageScale2)
			{
				ImageScale2Pt = pos;
				return;
			}
		}

		// SetImageCommand - the ICommand used to open up a filedialog and choose an image to put onto the texture overlay
		private LORRAVIA.RelayCommand _SetImageCommand;
		public ICommand SetImageCommand
		{
			get
			{
				if (_SetImageCommand == null)
					_SetImageCommand = new LORRAVIA.RelayCommand(p => OnSetImageCommand());
				return _SetImageCommand;
			}
		}
		private void OnSetImageCommand()
		{
			// find the actual image
			Microsoft.Win32.OpenFileDialog ImageFileDialog = new Microsoft.Win32.OpenFileDialog();
			ImageFileDialog.Filter = "Image files (*.png;*.jpeg,*.jpg; *.bmp)|*.png;*.jpeg;*.jpg;*.bmp|All files (*.*)|*.*";
			bool? result = ImageFileDialog.ShowDialog();

			if (result == true)
			{
				ImageFilename = ImageFileDialog.FileName; // load into the viewmodel property
				BitmapImageSource = new BitmapImage(new Uri(ImageFilename, UriKind.Absolute)); // set the new bitmapImageSource
				ResetScalePoints(); // reset the scalepoints for the new image
			}
		}

		// ResetScaleCommand - the ICommand used to reset the scale points for the overlay
		private LORRAVIA.RelayCommand _ResetScaleCommand;
		public ICommand ResetScaleCommand
		{
			get
			{
				if (_ResetScaleCommand == null)
					_ResetScaleCommand = new LORRAVIA.RelayCommand(p => ResetScalePoints());
				return _ResetScaleCommand;
			}
		}
		/// <summary>
		/// Point 1 goes to the image's top-left corner and point 2 to its bottom-right, in Y-up
		/// pixels. The fields are set directly, so the screen conversion does not run here.
		/// </summary>
		private void ResetScalePoints()
		{
			// reset the scale points
			_ImageScale1Pt = new Point(0, _pixelHeight);
			_ImageScale2Pt = new Point(_pixelWidth, 0);
			NotifyPropertyChanged("ImageScale1Pt");
			NotifyPropertyChanged("ImageScale2Pt");
			NotifyPropertyChanged("ImageScale1PtX");
			NotifyPropertyChanged("ImageScale1PtY");
			NotifyPropertyChanged("ImageScale2PtX");
			NotifyPropertyChanged("ImageScale2PtY");

			// reset the visibility of ScaleIcon1 and ScaleIcon2
			RectangleWidth = RectangleHeight = 0;
			ScaleIcon1Visibility = ScaleIcon2Visibility = false;

			// reset the relative positions of ScaleIcon1 and ScaleIcon2
			resetImageScalePoints();

			// update load preview
			UpdatePreview();
		}

		// maxWidth and maxHeight - for setting the Maximums on the textboxes
		public Double MaxWidth
		{
			get
			{
				return _pixelWidth;
			}
		}
		public Double MaxHeight
		{
			get
			{
				return _pixelHeight;
			}
		}

		// UpdatePreview - this event handles all the interactions with geomView and updating all the contextUIElements accordingly
		// `_UpdatePreview` - command that updates with new preview parameter values
		private LORRAVIA.RelayCommand _UpdatePreviewCommand;
		public ICommand UpdatePreviewCommand
		{
			get
			{
				if (_UpdatePreviewCommand == null)
					_UpdatePreviewCommand = new LORRAVIA.RelayCommand(p => UpdatePreview());
				return _UpdatePreviewCommand;
			}
		}
        public EventHandler UpdatePreviewEvent;
		/// <summary>
		/// Listeners receive null for both the sender and the args.
		/// </summary>
		private void UpdatePreview()
		{
			UpdatePreviewEvent?.Invoke(null, null);
		}
    }
}
