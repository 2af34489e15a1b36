/*
 * Captures the primary screen, or a control's window, on Windows CE through coredll GDI calls into
 * a 24-bit DIB section, then builds a complete BMP file in memory: a 14-byte file header written
 * by hand, the 40-byte info header, and the raw pixels. SaveScreenToFile is the public capture
 * path: it calls GetScreenBitmapArray and writes the returned bytes to the given file. Three
 * helpers support a capture flow that uses the static imagePath folder. creatPath makes sure the
 * folder exists, getPicName picks the next unused dated name there starting from the shared
 * picNumbers counter, and PlaySound plays a shutter sound if the file is present. SaveScreenToFile
 * creates no folders, so the target folder must already exist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace WincePda
{
    public class BitmapHelper
    {
        #region Import P/Invoke

		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		private struct BITMAP
		{
			public int bmType;
			public int bmWidth;
			public int bmHeight;
			public int bmWidthBytes;
			public ushort bmPlanes;
			public ushort bmBitsPixel;
			public byte[] bmBits;
		};

        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct BITMAPFILEHEADER
        {
            /// <summary>
            /// With Pack = 2 the fields sit at offsets 0, 2, 6, 8 and 10, giving the 14-byte BMP
            /// file header layout. The capture methods still write these bytes by hand rather than
            /// marshalling this struct.
            /// </summary>
            public ushort bfType;
            public uint bfSize;

            public ushort bfReserved1;
            public ushort bfReserved2;
            
            public uint bfOffBits;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BITMAPINFOHEADER
        {
            /// <summary>
            /// With Pack = 1 the struct marshals to exactly 40 bytes (nine 4-byte ints or uints and
            /// two 2-byte ushorts). The capture methods rely on this for biSize and for the 54-byte
            /// pixel offset (14 + 40).
            /// </summary>
            public int biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct RGBQUAD
        {
            public byte rgbBlue;
            public byte rgbGreen;
            public byte rgbRed;
            public byte rgbReserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFO
        {
            public BITMAPINFOHEADER bmiHeader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public RGBQUAD[] bmiColors;
        }

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetCapture();

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr LocalAlloc(uint flags, int cb);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateDIBSection(IntPtr hdc, IntPtr hdr, uint colors, ref IntPtr pBits, IntPtr hFile, uint offset);

        [DllImport("coredll.dll", SetLastError = false)]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll", SetLastError = false)]
        private static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll", SetLastError = false)]
        private static extern void DeleteDC(IntPtr hDC);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll", SetLastError = false)]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObj);

        [DllImport("coredll.dll", SetLastError = false)]
        private static extern void DeleteObject(IntPtr hObj);

        /// <summary>
        /// 2834 pixels per meter is about 72 pixels per inch (2834 / 39.37). It is stored in the
        /// header only as resolution metadata.
        /// </summary>
        const int PelsPerMeter = 2834;
        /// <summary>
        /// GPTR asks LocalAlloc for fixed, zero-initialised memory, so the returned handle can be
        /// used directly as a pointer.
        /// </summary>
        const int GPTR = 0x0040;
        const int SRCCOPY = 0x00CC0020;

    #endregion

        #region 抓拍图片的字符串变量
        //图片文件夹路径
        static int picNumbers = 1;
        /// <summary>
        /// getPicName and creatPath both read this public static field, so changing it redirects
        /// both the folder check and the name search.
        /// </summary>
        public static string imagePath = "\\Flash Disk\\Screenshots";
        //快门提示音路径
        private const string filePath = "\\windows\\Shutter.wav";
        #endregion

        #region 抓拍图片的方法
        public static bool PlaySound()
        {
            try
            {
                // A missing sound file is not an error: the method still returns true. It returns
                // false only when playback throws.
                if (File.Exists(filePath))
                {
                    System.Media.SoundPlayer player = new System.Media.SoundPlayer(filePath);
                    // SoundPlayer.Play starts playback asynchronously and returns without waiting
                    // for the sound to finish.
                    player.Play();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static void creatPath()
        {
            try
            {
                // Any failure while checking or creating the folder is swallowed, so a later file
                // write into it may still throw.
                if (!Directory.Exists(imagePath))
                {
                    Directory.CreateDirectory(imagePath);
                }

            }
            catch (Exception)
            {
            }
        }

        public static string getPicName()
        {
            string path = imagePath + "\\Pic";
            string curDate = DateTime.Now.ToString("yyyyMMdd");
            string temp = string.Empty;
            // The search starts from the last index handed out rather than 1, so repeated calls
            // skip numbers already known to be taken. The counter is not reset when the date
            // changes. If every index up to 55554 exists, the method returns an empty string.
            // Example: on 20240101 with Pic20240101_1.jpg present, the first call returns
            // ...\Pic20240101_2.jpg and sets picNumbers to 2.
            for (int i = picNumbers; i < 55555; i++)
            {
                temp = path + curDate + "_" + i + ".jpg";
                if (!File.Exists(temp))
                {
                    // The index is stored but the file is not created here, so a second call
                    // before the file is saved returns the same name.
                    picNumbers = i;
                    return temp;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Any existing file with this name is overwritten. The stream is closed even if Write or
        /// Flush throws.
        /// </summary>
        public static void SaveScreenToFile(string fileName)
        {
            // The bytes form a BMP image whatever extension fileName carries.
            byte[] screenByte = GetScreenBitmapArray();
            FileStream screenFileStream = new FileStream(fileName, FileMode.Create);
            try
            {
                screenFileStream.Write(screenByte, 0, screenByte.Length);
                screenFileStream.Flush();
            }
            finally
            {
                screenFileStream.Close();
            }
        }

        private static byte[] GetControlBitmapArray(Control control)
        {
            // Setting Capture makes the control's window the capture window, so GetCapture returns
            // its native handle; releasing capture right away restores normal mouse input.
            control.Capture = true;
            IntPtr hWnd = GetCapture();
            control.Capture = false;

            IntPtr hdc = GetDC(hWnd);                //此处取得的是屏幕的句柄，如果传入一个窗口句柄，则得到的是那个窗体的句柄  
            IntPtr hMemDC = CreateCompatibleDC(hdc);

            BITMAPINFOHEADER bitmapHead = new BITMAPINFOHEADER();
            bitmapHead.biSize = Marshal.SizeOf(bitmapHead);
            bitmapHead.biBitCount = 24;
            bitmapHead.biClrUsed = 0;
            bitmapHead.biClrImportant = 0;
            bitmapHead.biCompression = 0;
            bitmapHead.biHeight = control.Height;
            bitmapHead.biWidth = control.Width;
            bitmapHead.biPlanes = 1;

            // The pixel size is height × width × 3 bytes with no row padding added. Example: 240 ×
            // 320 gives 320 × 240 × 24 / 8 = 230400 bytes.
            int bmp_ImageSize = bitmapHead.biHeight * bitmapHead.biWidth * bitmapHead.biBitCount / 8;
            bitmapHead.biSizeImage = bmp_ImageSize;
            bitmapHead.biXPelsPerMeter = PelsPerMeter;
            bitmapHead.biYPelsPerMeter = PelsPerMeter;

            IntPtr pBit = IntPtr.Zero;
            IntPtr bmpHeaderPtr = LocalAlloc(GPTR, bitmapHead.biSize);
            Marshal.StructureToPtr(bitmapHead, bmpHeaderPtr, false);

            // Passing 0 for colors means RGB values in the header. On success pBit receives a
            // pointer to the bitmap's own pixel memory, which lives until the bitmap is deleted.
            // The header is read back before the buffer is freed, because the buffer is needed
            // only for this call.
            IntPtr hBitmap = CreateDIBSection(hdc, bmpHeaderPtr, 0, ref pBit, IntPtr.Zero, 0);
            BITMAPINFOHEADER dibHeader = (BITMAPINFOHEADER)Marshal.PtrToStructure(bmpHeaderPtr, typeof(BITMAPINFOHEADER));
            LocalFree(bmpHeaderPtr);

            IntPtr hOld = SelectObject(hMemDC, hBitmap);

            // The DIB must already be selected into the memory DC so that the blit lands in the
            // memory that pBit points to. After this call the pixels can be copied straight out.
            BitBlt(hMemDC, 0, 0, bitmapHead.biWidth, bitmapHead.biHeight, hdc, 0, 0, SRCCOPY);

            byte[] bitmapArray = new byte[bmp_ImageSize];
            Marshal.Copy(pBit, bitmapArray, 0, bmp_ImageSize);

            BITMAPFILEHEADER fileheader = new BITMAPFILEHEADER();
            // 54 is the 14-byte file header plus the 40-byte info header. For the 240 × 320
            // example bfSize is 230454.
            fileheader.bfSize = (uint)(bmp_ImageSize + 54);
            fileheader.bfType = 0x4D42;
            fileheader.bfOffBits = 0x0036;

            // BitConverter writes in the machine's byte order, which on little-endian devices
            // matches the BMP format. The reserved bytes at offsets 6–9 stay zero from array
            // creation.
            int fileheaderLength = 2 + 4 + 8;
            byte[] fileheaderBytes = new byte[fileheaderLength];
            BitConverter.GetBytes(fileheader.bfType).CopyTo(fileheaderBytes, 0);
            BitConverter.GetBytes(fileheader.bfSize).CopyTo(fileheaderBytes, 2);
            BitConverter.GetBytes(fileheader.bfOffBits).CopyTo(fileheaderBytes, 10);

            byte[] allBitmapArray = new byte[bmp_ImageSize + fileheader.bfOffBits];
            fileheaderBytes.CopyTo(allBitmapArray, 0);

            byte[] infoheaderBytes = new byte[Marshal.SizeOf(bitmapHead)];
            IntPtr infoheaderPtr = LocalAlloc(GPTR, Marshal.SizeOf(bitmapHead));
            Marshal.StructureToPtr(dibHeader, infoheaderPtr, false);
            Marshal.Copy(infoheaderPtr, infoheaderBytes, 0, Marshal.SizeOf(bitmapHead));
            LocalFree(infoheaderPtr);

            infoheaderBytes.CopyTo(allBitmapArray, fileheaderLength);
            // Positive biHeight marks a bottom-up BMP, matching the row order the DIB section
            // stores, so the pixels are copied as-is after the headers.
            bitmapArray.CopyTo(allBitmapArray, (int)fileheader.bfOffBits);

            // Selecting hOld back returns hBitmap and deselects it, which must happen before it
            // can be deleted. The memory DC is deleted, and the DC from GetDC is released rather
            // than deleted.
            DeleteObject(SelectObject(hMemDC, hOld));
            DeleteDC(hMemDC);
            ReleaseDC(hWnd, hdc);
            return allBitmapArray;
        }

        private static byte[] GetScreenBitmapArray()
        {
            // Passing a zero handle to GetDC returns the whole screen's DC, so the blit below
            // copies from the screen's top-left corner.
            IntPtr hdc = GetDC(IntPtr.Zero);                //此处取得的是屏幕的句柄，如果传入一个窗口句柄，则得到的是那个窗体的句柄  
            IntPtr hMemDC = CreateCompatibleDC(hdc);

            //取得屏幕信息，创建兼容位图
            BITMAPINFOHEADER bitmapHead = new BITMAPINFOHEADER();
            bitmapHead.biSize = Marshal.SizeOf(bitmapHead);
            bitmapHead.biBitCount = 24;
            bitmapHead.biClrUsed = 0;
            bitmapHead.biClrImportant = 0;
            bitmapHead.biCompression = 0;
            // The capture size comes from the primary screen's bounds, so the pixel buffer and
            // both headers always match the full display.
            bitmapHead.biHeight = Screen.PrimaryScreen.Bounds.Height;
            bitmapHead.biWidth = Screen.PrimaryScreen.Bounds.Width;
            bitmapHead.biPlanes = 1;

            int bmp_ImageSize = bitmapHead.biHeight * bitmapHead.biWidth * bitmapHead.biBitCount / 8;
            bitmapHead.biSizeImage = bmp_ImageSize;
            bitmapHead.biXPelsPerMeter = PelsPerMeter;
            bitmapHead.biYPelsPerMeter = PelsPerMeter;

            IntPtr pBit = IntPtr.Zero;
            IntPtr bmpHeaderPtr = LocalAlloc(GPTR, bitmapHead.biSize);
            Marshal.StructureToPtr(bitmapHead, bmpHeaderPtr, false);

            IntPtr hBitmap = CreateDIBSection(hdc, bmpHeaderPtr, 0, ref pBit, IntPtr.Zero, 0);
            BITMAPINFOHEADER dibHeader = (BITMAPINFOHEADER)Marshal.PtrToStructure(bmpHeaderPtr, typeof(BITMAPINFOHEADER));
            LocalFree(bmpHeaderPtr);

            IntPtr hOld = SelectObject(hMemDC, hBitmap);

            BitBlt(hMemDC, 0, 0, bitmapHead.biWidth, bitmapHead.biHeight, hdc, 0, 0, SRCCOPY);

            byte[] bitmapArray = new byte[bmp_ImageSize];
            Marshal.Copy(pBit, bitmapArray, 0, bmp_ImageSize);

            BITMAPFILEHEADER fileheader = new BITMAPFILEHEADER();
            fileheader.bfSize = (uint)(bmp_ImageSize + 54);
            fileheader.bfType = 0x4D42;
            fileheader.bfOffBits = 0x0036;

            int fileheaderLength = 2 + 4 + 8;
            byte[] fileheaderBytes = new byte[fileheaderLength];
            BitConverter.GetBytes(fileheader.bfType).CopyTo(fileheaderBytes, 0);
            BitConverter.GetBytes(fileheader.bfSize).CopyTo(fileheaderBytes, 2);
            BitConverter.GetBytes(fileheader.bfOffBits).CopyTo(fileheaderBytes, 10);

            byte[] allBitmapArray = new byte[bmp_ImageSize + fileheader.bfOffBits];
            fileheaderBytes.CopyTo(allBitmapArray, 0);

            byte[] infoheaderBytes = new byte[Marshal.SizeOf(bitmapHead)];
            IntPtr infoheaderPtr = LocalAlloc(GPTR, Marshal.SizeOf(bitmapHead));
            Marshal.StructureToPtr(dibHeader, infoheaderPtr, false);
            Marshal.Copy(infoheaderPtr, infoheaderBytes, 0, Marshal.SizeOf(bitmapHead));
            LocalFree(infoheaderPtr);

            infoheaderBytes.CopyTo(allBitmapArray, fileheaderLength);
            bitmapArray.CopyTo(allBitmapArray, (int)fileheader.bfOffBits);

            DeleteObject(SelectObject(hMemDC, hOld));
            DeleteDC(hMemDC);
            // The screen DC was obtained with a zero window handle, so it is released with the
            // same zero handle.
            ReleaseDC(IntPtr.Zero, hdc);
            return allBitmapArray;
        }

        #endregion
    }
}
