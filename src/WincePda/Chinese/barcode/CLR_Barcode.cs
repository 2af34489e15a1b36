/*
 * Wraps the native 1D and 2D barcode reader entry points of DeviceAPI.dll in static methods that
 * initialise, scan, stop and free each reader. Each scan method passes a fixed byte buffer to the
 * native call and treats a positive return as the number of bytes written. It decodes that many
 * bytes into text, and returns false or an empty string on a zero or negative count or on any
 * exception. The two 2D scan methods share the static barcode field, which holds the most recently
 * decoded 2D text.
 */
using System;

namespace WincePda.Chinese.barcode {
    class CLR_Barcode {
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode2D_init")]
        static extern bool Barcode2D_init ();

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode2D_scan")]
        static extern int Barcode2D_scan (byte[] pszData, int ilen);

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode2D_free")]
        static extern void Barcode2D_free ();

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode1D_init")]
        static extern bool Barcode1D_init ();

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode1D_scan")]
        static extern int Barcode1D_scan (byte[] pszData);

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode1D_free")]
        static extern void Barcode1D_free ();

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode1D_scan_stop")]
        static extern void Barcode1D_scan_stop ();

        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "Barcode2D_scan_stop")]
        static extern void Barcode2D_scan_stop ();

        /// <summary>
        /// Cleared at the start of every 2D scan and set only when that scan returns bytes, so it
        /// stays empty after a failed 2D read.
        /// </summary>
        public static string barcode = string.Empty;
        public static bool ScanBarcode_1D (out byte[] pszData, ref int length) {
            int barLen = 0;
            pszData = new byte[2048];
            string strBarcode = string.Empty;
            try {
                // The 1D native call receives no buffer size, unlike the 2D call, so the 2048-byte
                // buffer is the only bound on what it writes.
                barLen = Barcode1D_scan (pszData);
                if (barLen > 0) {
                    strBarcode = System.Text.ASCIIEncoding.ASCII.GetString (pszData, 0, barLen);
                    // length is written only on success, so after a failed scan it keeps whatever
                    // value the caller passed in.
                    length = barLen;
                    CommonClass.PlaySound ();
                    return true;
                } else {
                    return false;
                }
            } catch (Exception ee) {
                return false;
            }
        }

        public static bool ScanBarcode_2D (out byte[] pszData, ref int length) {
            pszData = new byte[1024];

            try {
                barcode = string.Empty;
                // The 1024-byte buffer length is passed as the limit for the native read.
                int barLen = Barcode2D_scan (pszData, pszData.Length);
                if (barLen > 0) {
                    // Code page 0 selects the system's default ANSI encoding.
                    barcode = System.Text.Encoding.GetEncoding (0).GetString (pszData, 0, barLen);
                    length = barLen;
                    // A decoded result of a single NUL character counts as a failed scan. For
                    // example, a return of 1 with byte 0 yields "\0" and false, although length
                    // has already been set to 1.
                    if (barcode == "\0") {
                        return false;
                    } else {
                        CommonClass.PlaySound ();
                        return true;
                    }
                } else
                    return false;
            } catch (Exception ee) {
                return false;
            }
        }

        public static string Scan_2D (int i) {
            byte[] pszData = new byte[2048];
            try {
                barcode = string.Empty;
                int barLen = Barcode2D_scan (pszData, pszData.Length);
                if (barLen > 0) {
                    // i selects the decoding: 0 for UTF-8, 1 for Windows-1252, 2 for GB2312 and 3
                    // for UTF-16 little-endian, with any other value falling back to UTF-8.
                    if (i == 0)
                        barcode = System.Text.UTF8Encoding.UTF8.GetString (pszData, 0, barLen);
                    else if (i == 1)
                        barcode = System.Text.Encoding.GetEncoding ("Windows-1252").GetString (pszData, 0, barLen);
                    else if (i == 2)
                        barcode = System.Text.Encoding.GetEncoding ("GB2312").GetString (pszData, 0, barLen);
                    else if (i == 3)
                        barcode = System.Text.Encoding.Unicode.GetString (pszData, 0, barLen);
                    else
                        barcode = System.Text.Encoding.UTF8.GetString (pszData, 0, barLen);
                    return barcode;
                } else
                    return string.Empty;
            } catch (Exception ee) {
                return string.Empty;
            }
        }
        public static string Scan_1D () {
            int barLen = 0;
            byte[] pszData = new byte[2048];
            string strBarcode = string.Empty;
            try {
                barLen = Barcode1D_scan (pszData);
                // A count of zero or less leaves the result as an empty string.
                if (barLen > 0) {
                    strBarcode = System.Text.ASCIIEncoding.ASCII.GetString (pszData, 0, barLen);
                }
                return strBarcode;
            } catch (Exception ee) {
                return string.Empty;
            }
        }
        public static void stop_1Dscan () {
            Barcode1D_scan_stop ();
        }
        public static void stop_2Dscan () {
            Barcode2D_scan_stop ();
        }
        /// <summary>
        /// The native result is returned unguarded, so an exception from the call reaches the
        /// caller, unlike the free methods.
        /// </summary>
        public static bool InitModle_1D () {
            return Barcode1D_init ();
        }

        public static bool InitModle_2D () {
            return Barcode2D_init ();
        }
        public static bool FreeModle_1D () {
            try {
                // Reports true whenever the native call returns without throwing, because the call
                // itself gives no status.
                Barcode1D_free ();
                return true;
            } catch (Exception ee) {
                return false;
            }
        }

        public static bool FreeModle_2D () {
            try {
                Barcode2D_free ();
                return true;
            } catch (Exception ee) {
                return false;
            }
        }

    }
}
