// Stands in for Xamarin.Essentials' MediaPicker and FileResult: the stand-in camera takes a
// blank (white) photo, written as a JPEG to the app's cache folder ($BRAROZO_DATA/cache).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        const int Width = 320;
        const int Height = 240;

        /// <summary>
        /// Xamarin.Essentials' CapturePhotoAsync takes optional MediaPickerOptions, opens the
        /// camera and gives null when the user cancels. This stub takes no options, opens nothing
        /// and never gives null.
        /// </summary>
        public static async Task<FileResult> CapturePhotoAsync()
        {
            var folder = Path.Combine(StandIn.Folders.Data, "cache");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg");
            await File.WriteAllBytesAsync(path, BlankJpeg(Width, Height, 255));
            return new FileResult(path);
        }

        /// <summary>A baseline greyscale JPEG of one grey level: every 8x8 block has only its DC term.</summary>
        static byte[] BlankJpeg(int width, int height, byte level)
        {
            var jpeg = new List<byte> { 0xFF, 0xD8 };
            void Segment(byte marker, params byte[] body)
            {
                jpeg.AddRange(new byte[] { 0xFF, marker, (byte)((body.Length + 2) >> 8), (byte)(body.Length + 2) });
                jpeg.AddRange(body);
            }
            Segment(0xE0, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0);
            var quant = new byte[65];
            Array.Fill(quant, (byte)1, 1, 64);
            Segment(0xDB, quant);
            Segment(0xC0, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0);

            // DC: size 0 -> "0", size n -> "10"; AC: end of block -> "0".
            int dc = 8 * (level - 128);
            int size = dc == 0 ? 0 : (int)Math.Log2(Math.Abs(dc)) + 1;
            var dcTable = new byte[1 + 16 + 2];
            dcTable[1] = 1;
            dcTable[2] = 1;
            dcTable[18] = (byte)size;
            var acTable = new byte[1 + 16 + 1];
            acTable[0] = 0x10;
            acTable[1] = 1;
            Segment(0xC4, dcTable);
            Segment(0xC4, acTable);
            Segment(0xDA, 1, 1, 0x00, 0, 63, 0);

            int bits = 0, count = 0;
            void Put(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    bits = (bits << 1) | ((value >> i) & 1);
                    if (++count == 8)
                    {
                        jpeg.Add((byte)bits);
                        if (bits == 0xFF)
                            jpeg.Add(0);
                        bits = count = 0;
                    }
                }
            }
            int blocks = ((width + 7) / 8) * ((height + 7) / 8);
            for (int b = 0; b < blocks; b++)
            {
                if (b == 0 && size > 0)
                {
                    Put(0b10, 2);
                    Put(dc > 0 ? dc : dc + (1 << size) - 1, size);
                }
                else
                    Put(0, 1);
                Put(0, 1);
            }
            if (count > 0)
                Put(0xFF, 8 - count);
            jpeg.AddRange(new byte[] { 0xFF, 0xD9 });
            return jpeg.ToArray();
        }
    }

    /// <summary>
    /// This stub's FileResult offers only OpenReadAsync, while Xamarin.Essentials' FileResult also
    /// exposes FullPath, FileName and ContentType.
    /// </summary>
    public class FileResult
    {
        readonly string _fullPath;

        public FileResult(string fullPath)
        {
            _fullPath = fullPath;
        }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(_fullPath));
        }
    }
}
