using CADModelSpace2D;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UnitParsingConverter;

namespace TDModelSpace2D
{
	public class AuxMaterial
	{
		/// <summary>
		/// Loads a pack resource into a premultiplied 32-bit GDI+ bitmap. The frame is converted to
		/// WPF's Pbgra32 layout, which matches it, before the pixels are copied. Only single-frame images
		/// are accepted, because Single() throws otherwise.
		/// </summary>
		public static Bitmap getImageOnce(string imageFile)
		{
		// Create a BitmapSource for the IconDraw within the Image.
			BitmapSource bitmapSource = new FormatConvertedBitmap(BitmapDecoder.Create(new Uri("pack://application:,,," + imageFile), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames.Single<BitmapFrame>(), PixelFormats.Pbgra32, null, 0);
		// create png Bitmap and get IconDraw pixels in PixelFormats.Pbgra32 format
			Bitmap pngBmp = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

			var bitmapData = pngBmp.LockBits(new Rectangle(Point.Empty, pngBmp.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, pngBmp.PixelFormat);
			// Int32Rect.Empty copies the whole image. The buffer size is height times stride,
			// which is exactly the locked region.
			bitmapSource.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
			pngBmp.UnlockBits(bitmapData);

			return pngBmp;
		}

        ///<summary>
        /// 添加纹理材质
        ///</summary>
        ///<param name="file_name">纹理文件名称</param>
        ///<param name="material_name">材质名称</param>
		public static void ConfigureMaterial(CAD2DControl cadctrl, string material_name, string file_name)
		{
			// White halved gives mid-grey (127) ambient and diffuse, so the texture is shown
			// darker than full brightness.
			System.Drawing.Color clr = System.Drawing.Color.White;
			int num_diffuse = 200;
			Bitmap img = getImageOnce("/ScientificComputing;component/Icons/"+file_name);
			devDept.Graphics.Material mat = new devDept.Graphics.Material(material_name, img)
			{
				Ambient = System.Drawing.Color.FromArgb(254, clr.R / 2, clr.G / 2, clr.B / 2),
				Diffuse = System.Drawing.Color.FromArgb(num_diffuse, clr.R / 2, clr.G / 2, clr.B / 2)
			};

			// TryAdd leaves an existing material with the same name in place.
			cadctrl.Materials.TryAdd(mat);
		}
	}
}
