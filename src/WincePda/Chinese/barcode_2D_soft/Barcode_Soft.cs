/*
 * Wraps the DeviceAPI.dll software decoder for 2D barcodes and adds helpers that scan into one
 * shared static 2050-byte buffer. mode_init starts the decoder in scan mode, scan or
 * ScanBarcode_2D_soft then read one barcode each, and mode_free releases the decoder. The decoder
 * writes a reported size in buffersize[0] that counts a 2-byte prefix, so both helpers skip the
 * first two buffer bytes and use that size minus two. stop_2D_S_scan ends a scan from another
 * thread.
 */
using System;

namespace WincePda.Chinese.barcode_2D_soft
{
    /// <summary>
    ///自研二维条码模块类
    /// </summary>
    public class Barcode_Soft
    {
        #region 软解
        /// <summary>
        /// 初始化，并选用默认扫描模式
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Init")]
        public static extern bool SoftDecoding_Init();

        /// <summary>
        /// 释放软解占用的资源
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Deinit")]
        public static extern bool SoftDecoding_Deinit();

        /// <summary>
        /// 选择扫描模式
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Select_ScanMode")]
        public static extern bool SoftDecoding_Select_ScanMode();

        /// <summary>
        /// 扫描条码数据，
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Scan")]
        public static extern bool SoftDecoding_Scan(uint nTimeout, byte[] bacodeData, uint bufSize, uint[] ReadDataSize);

        /// <summary>
        /// 设置条码类型的开关
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_BarcodeType_OnOff")]
        public static extern bool SoftDecoding_BarcodeType_OnOff(byte[] parameter, int parameterSize);

        /// <summary>
        /// 选择拍照模式
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Select_SnapshotMode")]
        public static extern bool SoftDecoding_Select_SnapshotMode();

        /// <summary>
        /// 预览拍照
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Snapshot")]
        public static extern bool SoftDecoding_Snapshot(int nTimeout, string fileName);
        /// <summary>
        /// 终止软解
        /// 仅限于使用在新线程
        /// </summary>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "SoftDecoding_Scan_Stop")]
        public static extern void SoftDecoding_Scan_Stop();
        #endregion
        #region 函数定义
        /// <summary>
        /// One buffer is shared by every call, and each scan clears it first. Two scans running at
        /// once would overwrite each other's data. Its 2050 bytes are the 2048-byte limit passed to
        /// the decoder plus the 2-byte offset.
        /// </summary>
        private static byte[] barcodeData = new byte[2050];
        public static string barcode = string.Empty;
        /// <summary>
        /// 开启一维切换为二维模式
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        public static bool mode_init()
        {
            // The init result is ignored; the return value comes from the scan-mode selection
            // alone.
            SoftDecoding_Init();
            return Select_ScanMode();
        }
        /// <summary>
        /// 释放资源，关闭摄像头
        /// </summary>
        /// <returns>成功返回ture,否则false。</returns>
        public static bool mode_free()
        {
            return SoftDecoding_Deinit();
        }
        /// <summary>
        /// 终止扫描
        /// </summary>
        public static void stop_2D_S_scan()
        {
            SoftDecoding_Scan_Stop();
        }
        /// <summary>
        /// 选择扫描模式
        /// </summary>
        /// <returns>成功返回ture,否则false</returns>
        public static bool Select_ScanMode()
        {
            return SoftDecoding_Select_ScanMode();
        }
        /// <summary>
        /// 扫描
        /// </summary>
        /// <param name="n">编码：n=0,UTF8;n=1,Windows-1252;n=2,GB2312;n=3,Unicode;其他,UTF8</param>
        /// <returns></returns>
        public static string scan(int n)
        {
            uint timeout = 3000;
            // The timeout passed to the decoder is 3000, or 2000 while function.flag_TS is set.
            if (function.flag_TS) timeout = 2000;
            System.Array.Clear(barcodeData, 0, barcodeData.Length);
            try
            {
                uint[] buffersize = new uint[5];
                buffersize[0] = 0;
                // Only buffersize[0] is read back; the other elements are not used.
                bool status = SoftDecoding_Scan(timeout, barcodeData, 2048, buffersize);
                string barcodeText = string.Empty;
                if (!status)
                {
                    return string.Empty;
                }
                // For example, a reported size of 12 gives a length of 10, and bytes 2 through 11
                // are decoded.
                int length = (int)buffersize[0] - 2;
                // Capping at 2048 keeps offset 2 plus length within the 2050-byte buffer.
                if (length >= 2048)
                {
                    length = 2048;
                }
                // n selects the text encoding, and any value other than 0 through 3 falls back to
                // UTF-8.
                if (n == 0)
                {
                    barcodeText = System.Text.Encoding.UTF8.GetString(barcodeData, 2, length);
                }
                else if (n == 1)
                {
                    barcodeText = System.Text.Encoding.GetEncoding("Windows-1252").GetString(barcodeData, 2, length);
                }
                else if (n == 2)
                {
                    barcodeText = System.Text.Encoding.GetEncoding("GB2312").GetString(barcodeData, 2, length);
                }
                else if (n == 3)
                {
                    barcodeText = System.Text.Encoding.Unicode.GetString(barcodeData, 2, length);
                }
                else
                {
                    barcodeText = System.Text.Encoding.UTF8.GetString(barcodeData, 2, length);
                }
                // Zero characters are removed, so trailing nulls left by the decoding do not
                // appear in the result.
                return barcodeText.Replace("\0", "");
            }
            catch (Exception)
            {
                // A reported size below 2 makes the length negative, and GetString then throws;
                // that case, like an unavailable encoding, ends here with an empty string.
                return string.Empty;
            }
        }
        /// <summary>
        /// 扫描条码，约定一个上限，超过2048，返回false停止扫描
        /// </summary>
        /// <param name="pszData">数据流输出</param>
        /// <param name="length">条码长度</param>
        /// <returns>成功返回ture,否则false</returns>
        public static bool ScanBarcode_2D_soft(out byte[] pszData, ref int length)
        {
            uint timeout = 3000;
            if (function.flag_TS) timeout = 2000;
            // A fresh 2050-byte output array is returned even on failure, so callers must use
            // length and the return value rather than pszData.Length.
            pszData = new byte[2050];
            uint[] buffersize = new uint[5];
            System.Array.Clear(barcodeData, 0, barcodeData.Length);
            try
            {
                bool status = SoftDecoding_Scan(timeout, barcodeData, 2048, buffersize);
                if (!status)
                {
                    return false;
                }
                // The size is worked out as in scan: the reported size minus the 2-byte prefix,
                // capped at 2048.
                int nlength = (int)buffersize[0] - 2;
                if (nlength >= 2048)
                {
                    nlength = 2048;
                }
                // Succeeds only if a zero byte follows the data inside the buffer, so a barcode
                // that fills the whole buffer returns false and no sound plays.
                for (int i = 2; i < barcodeData.Length; i++)
                {
                    if (barcodeData[i] == 0)
                    {
                        break;
                    }
                    if (i == barcodeData.Length - 1)
                    {
                        return false;
                    }
                }
                // The data is copied without its 2-byte prefix. A negative nlength makes
                // Array.Copy throw, which the catch turns into false.
                System.Array.Copy(barcodeData, 2, pszData, 0, nlength);
                length = nlength;
                CommonClass.PlaySound();
                return true;
            }
            catch (Exception)
            {
                // length keeps the caller's value on any failure path.
                return false;
            }
        }
        #endregion
    }
}
