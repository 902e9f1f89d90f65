using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Model.Image
{
    /// <summary>
    /// A grey bitmap of a fixed size that images from the sensor are drawn into; DisplayBitmap
    /// changes each time one is.
    /// </summary>
    public class DisplayImage : INotifyPropertyChanged
    {
        private readonly WriteableBitmap _DisplayBitmap;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The bitmap is width x height pixels; the offsets place the image's origin within it.
        /// </summary>
        public DisplayImage(int width, int height, int offsetX, int offsetY)
        {
            Width = width;
            Height = height;
            OffsetX = offsetX;
            OffsetY = offsetY;
            _DisplayBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Gray8, null);
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int OffsetX { get; private set; }

        public int OffsetY { get; private set; }

        public BitmapSource DisplayBitmap
        {
            get { return _DisplayBitmap; }
        }

        /// <summary>
        /// Scales the captured image (one grey byte per pixel) to fill the bitmap from the offsets
        /// on. Without an image, the bitmap stays as it is.
        /// </summary>
        public void CreateThumbnailImage(CapturedImageBuffer imageBuffer)
        {
            if (imageBuffer == null || imageBuffer.Width == 0 || imageBuffer.Height == 0)
            {
                return;
            }
            int width = Math.Max(0, Width - OffsetX);
            int height = Math.Max(0, Height - OffsetY);
            byte[] pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                int sourceRow = imageBuffer.ImageOffset + (y * imageBuffer.Height / height) * imageBuffer.Width;
                for (int x = 0; x < width; x++)
                {
                    int source = sourceRow + x * imageBuffer.Width / width;
                    if (source < imageBuffer.ImageOffset + imageBuffer.ImageSizeBytes)
                    {
                        pixels[y * width + x] = imageBuffer.RawBufferBytes[source];
                    }
                }
            }
            _DisplayBitmap.WritePixels(new Int32Rect(OffsetX, OffsetY, width, height), pixels, width, 0);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayBitmap"));
        }
    }
}
