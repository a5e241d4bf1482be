// Stand-in for DevExpress (DevExpress.Utils): the image collection and the appearance objects
// that QuickFix's file list and shell image list use; written from those callers only.
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Utils
{
	/// <summary>Horizontal alignment of a cell's text.</summary>
	public enum HorzAlignment { Default, Near, Center, Far }

	/// <summary>Text layout options of an appearance.</summary>
	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
	}

	/// <summary>Which parts of an appearance are in force.</summary>
	public class AppearanceOptions
	{
		public bool UseTextOptions { get; set; }
	}

	/// <summary>Colours and text options of a cell or a grid line.</summary>
	public class AppearanceObject
	{
		public Color BackColor { get; set; }
		public AppearanceOptions Options { get; } = new AppearanceOptions();
		public TextOptions TextOptions { get; } = new TextOptions();
	}

	/// <summary>The images of an <see cref="ImageCollection"/>, looked up by index.</summary>
	public class ImageCollectionImages : List<Image>
	{
		/// <summary>Names an image; the stand-in looks images up by index only, so the name is not kept.</summary>
		public void SetKeyName(int index, string name)
		{
		}
	}

	/// <summary>A list of images that tree nodes point into by ImageIndex.</summary>
	public class ImageCollection
	{
		/// <summary>The images, in index order.</summary>
		public ImageCollectionImages Images { get; } = new ImageCollectionImages();
		/// <summary>Colour meant as transparent (kept for the callers; images are drawn as they are).</summary>
		public Color TransparentColor { get; set; }

		/// <summary>Appends an image at the next index.</summary>
		public void AddImage(Image image)
		{
			Images.Add(image);
		}
	}
}
