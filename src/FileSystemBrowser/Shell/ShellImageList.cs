using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using DevExpress.Utils;
using SelveVia.FileMind.FileSystemBrowser.Classes;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
  /// <summary>
  /// Interface to the Shell ImageList...
  /// </summary>
  public class ShellImageList
  {
    [Flags]
    protected enum ILD : uint
    {
      NORMAL = 0x0000,
      TRANSPARENT = 0x0001,
      MASK = 0x0010,
      BLEND25 = 0x0002,
      BLEND50 = 0x0004
    }

    [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
    protected static extern IntPtr ImageList_GetIcon(IntPtr himl, Int32 index, ILD flags);

    [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
    protected static extern Int32 ImageList_GetImageCount(IntPtr himl);

    /// <summary>
    /// Frees an icon or cursor created by either the CreateIconFromResourceEx or CreateIconFromResource functions.
    /// </summary>
    /// <param name="hIcon">Handle to the icon to free</param>
    /// <returns>Returns nonzero if successful or zero otherwise</returns>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    protected static extern Boolean DestroyIcon(IntPtr hIcon);

    [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
    protected static extern Int32 ImageList_GetBkColor(IntPtr himl);

    [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
    protected static extern Boolean ImageList_GetIconSize(IntPtr himl, ref Int32 cx, ref Int32 cy);

    [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
    protected static extern Boolean ImageList_Remove(IntPtr himl, Int32 i);

    /// <summary>
    /// Replaces an image in an image list with a new image.
    /// </summary>
    /// <param name="himl">Handle to the image list.</param>
    /// <param name="i">Index of the image to replace.</param>
    /// <param name="hicon">Handle to the icon that contains the bitmask and color bitmap for the new image.</param>
    [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
    protected static extern Int32 ImageList_ReplaceIcon(IntPtr himl, Int32 i, IntPtr hicon);

    private static Bitmap GetTransparent(Bitmap _bmp)
    {
      try
      {
        // Clones a fixed 148 by 148 region; a smaller source makes Clone throw and the catch
        // returns the input unchanged.
        Bitmap b = _bmp.Clone(new Rectangle(0, 0, 148, 148), PixelFormat.Format32bppArgb);

        for (int j = 0; j < b.Height; j++)
          for (int i = 0; i < b.Width; i++)
          {
            int alphaValue = 30;

            Color pixelColor = b.GetPixel(i, j);

            // Pixels with alpha below 30 become fully transparent; all others are raised by 30.
            if (pixelColor.A < alphaValue)
            {
              pixelColor = Color.Transparent;
            }
            else
            {
              // Capped at 255, the most that FromArgb takes.
              int newAlpha = Math.Min(pixelColor.A + alphaValue, 255);

              pixelColor = Color.FromArgb(newAlpha, pixelColor.R, pixelColor.G, pixelColor.B);
            }

            b.SetPixel(i, j, pixelColor);
          }

        return b;
      }
      catch
      {
        return _bmp;
      }
    }

    //*********************************************************
    // Refreshes the ImageList
    //*********************************************************
    public static void UpdateImageList(ref ImageCollection pImageList, IntPtr ptrImageList)
    {
      // Got to initialize
      if (pImageList == null)
      {
        // GetImageList calls back into this method with a fresh collection, so this branch runs
        // once and the copy happens in the second call.
        pImageList = GetImageList(ptrImageList);
        return;
      }

      int nIconCount = ImageList_GetImageCount(ptrImageList);
      // Only indices past the current count are copied, which assumes the shell list only grows
      // and never reorders; its existing entries are never refreshed.
      int nImagesAdded = pImageList.Images.Count;

      for (int j = nImagesAdded; j < nIconCount; j++)
      {
        IntPtr hIcon = ImageList_GetIcon(ptrImageList, j, ILD.NORMAL);

        // If an icon cannot be fetched, an empty image takes its slot, so every later image stays
        // at its shell index.
        if (hIcon != IntPtr.Zero)
        {
          // The icon handle from ImageList_GetIcon is destroyed once its bitmap is copied.
          using (System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hIcon))
            pImageList.AddImage(icon.ToBitmap());
          DestroyIcon(hIcon);
          // Sets the key at shell index j, the slot of the new image.
          pImageList.Images.SetKeyName(j, "");
        }
        else
        {
          pImageList.AddImage(new Bitmap(1, 1));
        }
      }
    }

    public static ImageCollection GetImageList(IntPtr ptrImageList)
    {
      ImageCollection retList = new ImageCollection();
      retList.TransparentColor = System.Drawing.Color.Transparent;

      UpdateImageList(ref retList, ptrImageList);

      return retList;
    }

  };
}
