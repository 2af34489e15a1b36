/*
 * Wraps the ISO 15693 functions of DeviceAPI.dll. InitModule and freeMode switch the RF field on
 * and off. ScanSingleTag runs a single-card inventory and copies the UID out of the raw buffer.
 * Scan15693_ScanSingleTag adds the UID length and a beep on success.
 */
using System;

namespace WincePda.Chinese.ISO15693
{
    /// <summary>
    /// ISO15693接口
    /// </summary>
    public class RFID_15693
    {
        /// <summary>
        /// 初始化ＲＦ模块(ISO15693)，开启射频场
        /// </summary>
        /// <returns>成功返回ture,否则false</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO15693_init")]
        private static extern bool RF_ISO15693_init();
        /// <summary>
        /// 释放资源，该函数关闭射频场
        /// </summary>
        /// <returns>成功返回ture,否则false</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO15693_free")]
        private static extern bool RF_ISO15693_free();
        /// <summary>
        /// 寻卡，读取天线范围内一张卡的UID
        /// </summary>
        /// <param name="iMode">0：单张卡</param>
        /// <param name="pszData">数据存放指针</param>
        /// <returns>成功返回0,否则非0；
        /// pszData[0]为UID长度；
        /// pszData[1]开始，为UID
        /// </returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO15693_inventory")]
        private static extern int RF_ISO15693_inventory(int iMode, byte[] pszData);

        #region  Public interface
        /// <summary>
        ///  初始化RFID模块，开启射频场
        /// </summary>
        /// <returns>成功返回true，否则false</returns>
        public static bool InitModule()
        {
            return RF_ISO15693_init();
        }
        /// <summary>
        /// 释放资源，关闭射频场
        /// </summary>
        /// <returns>成功返回true,否则false</returns>
        public static bool freeMode()
        {
            return RF_ISO15693_free();
        }
        /// <summary>
        /// 获取标签UID
        /// </summary>
        /// <param name="UID">卡号</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool ScanSingleTag(ref byte[] UID)
        {
            // The native call puts the UID length in byte 0 and the UID from byte 1 on. The length
            // must be 1 to 19 so that i + 1 stays inside the 20-byte buffer. An 8-byte UID such as
            // E0040100AABBCCDD has length 8 and is copied from bytes 1 to 8.
            byte[] pszData = new byte[20];
            int status = RF_ISO15693_inventory(0, pszData);
            if (status == 0 && pszData[0] > 0 && pszData[0] < 20)
            {
                UID = new byte[pszData[0]];
                for (int i = 0; i < UID.Length; i++)
                {
                    UID[i] = pszData[i + 1];
                }
                return true;
            }
            else
            {
                // A failed read still hands back a one-byte array rather than null.
                UID = new byte[1];
                return false;
            }
        }
        /// <summary>
        /// 扫描并获取标签UID
        /// </summary>
        /// <param name="UID">卡号</param>
        /// <param name="length">输出标签长度</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool Scan15693_ScanSingleTag(out byte[] UID, ref int length)
        {
            // When no tag is read, length is left as it was, and the beep plays only after a
            // successful read.
            UID = new byte[1];
            if (ScanSingleTag(ref UID))
            {
                length = UID.Length;
                CommonClass.PlaySound();
                return true;
            }
            return false;
        }
        #endregion
    }
}
