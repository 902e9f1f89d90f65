// Stand-in for the sensor device: the image export port. It draws its own images, each with its
// frame number on it, and streams them to every client as the sensor's image export does.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SensorStandIn
{
    public class ImageExportServer : PortServer
    {
        private int _FrameNumber;

        public ImageExportServer(int port) : base(port)
        {
        }

        public int FrameIntervalMilliseconds { get; set; } = 250;

        /// <summary>Header version of the frames sent from now on: 1 (BMP only) or 2 (BMP and JPEG by turns).</summary>
        public uint HeaderVersion { get; set; } = 2;

        protected override void Serve(NetworkStream stream)
        {
            while (!Stopping.IsCancellationRequested)
            {
                byte[] frame = NextFrame();
                stream.Write(frame, 0, frame.Length);
                Thread.Sleep(FrameIntervalMilliseconds);
            }
        }

        /// <summary>One packet: the 64-byte header, then the image.</summary>
        public byte[] NextFrame()
        {
            uint frameNumber = (uint)Interlocked.Increment(ref _FrameNumber);
            uint version = HeaderVersion;
            ushort imageType = (ushort)(version == 2 ? frameNumber % 2 : 0);
            byte[] image = DrawImage(frameNumber, imageType);

            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(packet);
            writer.Write(new byte[16]);
            writer.Write(version);
            writer.Write((uint)image.Length);
            writer.Write(frameNumber);
            writer.Write((ushort)Width);
            writer.Write((ushort)Height);
            writer.Write(imageType);
            writer.Write(new byte[EXPORT_HEADER_SIZE - (int)packet.Length]);
            writer.Write(image);
            writer.Flush();
            return packet.ToArray();
        }

        public const int Width = 320, Height = 240;

        /// <summary>The image of a frame: type 0 is a BMP, any other a JPEG.</summary>
        public static byte[] DrawImage(uint frameNumber, ushort imageType)
        {
            using (Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 28))
            using (MemoryStream stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb((int)(frameNumber * 40 % 256), 64, 96));
                graphics.DrawString("Frame " + frameNumber, font, Brushes.White, 20, Height / 2 - 20);
                bitmap.Save(stream, imageType == 0 ? ImageFormat.Bmp : ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
