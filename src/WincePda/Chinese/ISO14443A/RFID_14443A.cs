/*
 * Exposes the reader's ISO14443A functions from DeviceAPI.dll as static methods that read card IDs
 * and types, authenticate and access Mifare Classic blocks, and read and write Ultralight pages.
 * InitModule opens the RF field and selects ISO14443A mode, card calls follow, and freeMode closes
 * the field. Mifare Classic cards accept block reads and writes only after their sector is
 * authenticated, so VerifySector goes before M1_ReadData or M1_WriteData on that sector. Sectors
 * 0–31 hold four blocks each, and sectors 32–39 hold sixteen blocks each starting at absolute
 * block 128. Hex-string helpers build the 16-byte block and 4-byte page buffers that the write
 * methods take.
 */
using System;

namespace WincePda.Chinese.ISO14443A
{
    /// <summary>
    /// ISO14443A接口
    /// </summary>
    public class RFID_14443A
    {
        /// <summary>
        /// 卡片类型
        /// </summary>
        public enum tagType
        {
            /// <summary>
            /// GetTagID picks these values from the two card-type bytes that the request call
            /// returns; Unknow covers any pair it does not match.
            /// </summary>
            Ultra_light = 0,
            S50,
            S70,
            Mifare_DESFire,
            Mifare_Pro,
            Mifare_ProX,
            Mifare_plus,
            Unknow
        }
        /// <summary>
        /// 密钥种类
        /// </summary>
        public enum KeyType
        {
            /// <summary>
            /// Cast to int and passed as the authentication mode, so 0 selects key A and 1 selects
            /// key B.
            /// </summary>
            TypeA = 0,
            TypeB = 1
        }
        /// <summary>
        /// 操作模式
        /// ISO14443A   ： 0
        /// </summary>
        private const int ISO14443A = 0;
        /// <summary>
        /// 初始化ＲＦ模块，调用其他函数前必须先调用该函数
        /// 本函数开启射频场
        /// </summary>
        /// <returns>成功返回ture,否则false</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_init")]
        private static extern bool RF_ISO14443A_init();
        /// <summary>
        /// 释放资源，该函数关闭射频场
        /// </summary>
        /// <returns>成功返回ture,否则false。执行本函数之前必须执行 RF_ISO14443A_halt()</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_free")]
        private static extern bool RF_ISO14443A_free();
        /// <summary>
        /// 卡请求，对符合标准的ISO14443A卡进行初始化
        /// </summary>
        /// <param name="iMode">0：寻找天线范围内的卡/1：</param>
        /// <param name="pszData">数据存放指针</param>
        /// <returns>成功返回0,否则非0；
        /// pszData[0]为数据总长度；
        /// pszData[1]与pszData[2]=卡类型：04 00：MIFARE 1K；02 00：MIFARE 4K；44 00：MIFARE UltraLight；08 00：MIFARE Pro；44 03：MIFARE DESFire；04 03：MIFARE ProX；
        /// pszData[3]=卡号长度；
        /// pszData[4]开始，为卡号
        /// </returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_request_Ex")]
        private static extern int RF_ISO14443A_request_Ex(int iMode, byte[] pszData);
        /// <summary>
        /// M1卡认证，验证卡上密钥，进行后面的验证
        /// </summary>
        /// <param name="iMode">密钥种类	 0：密钥A						1：密钥B</param>
        /// <param name="iBlock">指定认证扇区的块号</param>
        /// <param name="pszKey">密钥数据									pszKey[0]：数据总长度			pszKey[1]之后：数据</param>
        /// <param name="iLenKey">密钥长度</param>
        /// <returns>成功返回0,否则非0</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_authentication")]
        private static extern int RF_ISO14443A_authentication(int iMode, int iBlock, byte[] pszKey, int iLenKey);
        /// <summary>
        /// 读指定M1卡一块数据
        /// </summary>
        /// <param name="iBlock">第几块</param>
        /// <param name="pszData">数据指针</param>
        /// <returns>成功返回0,否则非0</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_read")]
        private static extern int RF_ISO14443A_read(int iBlock, byte[] pszData);
        /// <summary>
        /// 写M1一块数据
        /// </summary>
        /// <param name="iBlock">第几块</param>
        /// <param name="pszData">数据指针</param>
        /// <param name="iLenData">长度</param>
        /// <returns>成功返回0,否则非0</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_write")]
        private static extern int RF_ISO14443A_write(int iBlock, byte[] pszData, int iLenData);
        /// <summary>
        /// 初始化数值区块;写一个指定值到某块
        /// </summary>
        /// <param name="iBlock">指定要操作的区块</param>
        /// <param name="iValue">要写入的值</param>
        /// <returns>
        /// 	0	命令成功执行
        ///   -2	卡号不匹配
        ///  -13	不正确位置参数
        ///  -15	不正确认证模式输入参数
        ///  -16	不正确区块位置输入参数
        ///  -20	通讯错误
        ///  -22	命令错误
        /// </returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_initval")]
        private static extern int RF_ISO14443A_initval(int iBlock, int iValue);
        /// <summary>
        /// 执行一条增加运算
        /// </summary>
        /// <param name="iBlockValue">指定要被操作的原区块</param>
        /// <param name="iBlockResult">指定要运算结果存储的新区块</param>
        /// <param name="iValue">指定要增加的值</param>
        /// <returns>
        /// 0	命令成功执行
        /// -2	卡号不匹配
        /// -13	不正确位置参数
        /// -15	不正确认证模式输入参数
        /// -16	不正确区块位置输入参数
        /// -20	通讯错误
        /// -22	命令错误
        /// </returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_increment")]
        private static extern int RF_ISO14443A_increment(int iBlockValue, int iBlockResult, int iValue);
        /// <summary>
        /// 执行一条递减运算
        /// </summary>
        /// <param name="iBlockValue">指定要被操作的原区块</param>
        /// <param name="iBlockResult">指定要运算结果存储的新区块</param>
        /// <param name="iValue">指定要减小的值</param>
        /// <returns>
        /// 0	命令成功执行
        /// -2	卡号不匹配
        /// -13	不正确位置参数
        /// -15	不正确认证模式输入参数
        /// -16	不正确区块位置输入参数
        /// -20	通讯错误
        /// -22	命令错误
        /// </returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_decrement")]
        private static extern int RF_ISO14443A_decrement(int iBlockValue, int iBlockResult, int iValue);
        /// <summary>
        /// 读取数值
        /// </summary>
        /// <param name="iBlock">指定要操作的区块</param>
        /// <param name="pszValue">指定用于接收值的指针</param>
        /// <returns>	
        /// 	0	命令成功执行
        ///    -2	卡号不匹配
        ///   -13	不正确位置参数
        ///   -15	不正确认证模式输入参数
        ///   -16	不正确区块位置输入参数
        ///   -20	通讯错误
        ///   -22	命令错误
        /// </returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_readval")]
        private static extern int RF_ISO14443A_readval(int iBlock, byte[] pszValue);
        /// <summary>
        /// 模式切换
        /// </summary>
        /// <param name="iMode">
        ///  0： ISO14443A模式
        ///  1： ISO14443B模式
        /// </param>
        /// <returns>成功返回0，否则非0</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ModeSwitch")]
        private static extern int RF_ModeSwitch(int iMode);
        /// <summary>
        /// 让卡进入休眠，防止相邻两张卡时出错
        /// </summary>
        /// <returns>成功返回0，否则非0</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_halt")]
        private static extern int RF_ISO14443A_halt();
        /// <summary>
        /// 写M1 Ultralight一块数据
        /// </summary>
        /// <param name="iBlock">第几块</param>
        /// <param name="pszData">数据指针</param>
        /// <param name="iLenData">长度</param>
        /// <returns>成功返回0,否则非0</returns>
        [System.Runtime.InteropServices.DllImport("DeviceAPI.dll", EntryPoint = "RF_ISO14443A_ul_write")]
        private static extern int RF_ISO14443A_ul_write(int iBlock, byte[] pszData, int iLenData);

        #region  Public interface
        /// <summary>
        ///  初始化RFID模块，开启射频场
        /// </summary>
        /// <returns>成功返回true，否则false</returns>
        public static bool InitModule()
        {
            // The returned status comes from the init call alone.
            bool status = RF_ISO14443A_init();
            // The result of the mode switch is discarded, so a failed switch still lets InitModule
            // return true.
            RF_ModeSwitch(ISO14443A);
            return status;
        }
        /// <summary>
        /// 释放资源，关闭射频场
        /// </summary>
        /// <returns>成功返回true,否则false</returns>
        public static bool freeMode()
        {
            return RF_ISO14443A_free();
        }
        /// <summary>
        /// 16进制字符串转换为数据
        /// </summary>     
        /// <param name="dataToWrite">写入的数据</param>          
        /// <param name="data">数据流输出</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool M1_GetBlockData(string dataToWrite, out byte[] data)
        {
            try
            {
                // The output is always 16 bytes, one Mifare Classic block, whatever the string's
                // length.
                data = new byte[16];
                int num = dataToWrite.Length;
                // Longer strings keep only their last 32 hex digits, so the leading characters are
                // dropped.
                if (num > 32)
                {
                    dataToWrite = dataToWrite.Substring(num - 32, 32);
                }
                // Shorter strings are left-padded with '0'. For example "1A2" becomes 29 zeros
                // followed by "1A2", which gives data[14] = 0x01 and data[15] = 0xA2, with all
                // earlier bytes zero.
                if (num < 32)
                {
                    for (int j = num; j < 32; j++)
                    {
                        dataToWrite = "0" + dataToWrite;
                    }
                }
                for (int r = 0; r < 16; r++)
                {
                    // A non-hex pair throws FormatException, and a null input throws when its
                    // Length is read; both end in the catch below.
                    data[r] = Convert.ToByte(dataToWrite.Substring(2 * r, 2), 16);
                }
                return true;
            }
            catch (Exception)
            {
                // On failure the caller gets a zeroed 4-byte array, not a 16-byte one, so it
                // should check the return value before using data.
                data = new byte[4];
                return false;
            }
        }
        /// <summary>
        /// 获取标签id
        /// </summary>
        /// <param name="UID">卡号</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool GetID(ref byte[] UID)
        {
            // The reply layout is [0] total length, [1..2] card type, [3] UID length and [4..] UID
            // bytes. Twenty bytes hold a UID of up to 16 bytes.
            byte[] pszData = new byte[20];
            // Mode 1 is passed here, as in GetTagID and Scan14443A_GetTagID.
            int status = RF_ISO14443A_request_Ex(1, pszData);
            if (status == 0)
            {
                // The UID length is taken straight from pszData[3]. Unlike GetTagID, there is no
                // zero or 9-byte limit check here.
                UID = new byte[pszData[3]];
                for (int i = 0; i < UID.Length; i++)
                {
                    UID[i] = pszData[i + 4];
                }
                return true;
            }
            else
            {
                // On failure UID is replaced with a 1-byte array, so callers cannot use its length
                // to detect a missing card.
                UID = new byte[1];
                return false;
            }
        }

        /// <summary>
        /// 获取RFID标签ID，及标签类型
        /// </summary>                                            
        /// <param name="UID">卡号</param>
        /// <param name="type">标签类型</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool GetTagID(ref byte[] UID, ref tagType type)
        {
            byte[] pszData = new byte[20];
            int status = RF_ISO14443A_request_Ex(1, pszData);
            if (status == 0)
            {
                // An empty UID counts as failure, and UID and type keep the values the caller
                // passed in.
                if (pszData[3] == 0)
                {
                    return false;
                }
                UID = new byte[pszData[3]];

                // UID has already been reassigned at this point, so a length above 9 returns false
                // with a zeroed array of that length.
                if (UID.Length > 9)
                    return false;
                for (int i = 0; i < UID.Length; i++)
                {
                    UID[i] = pszData[i + 4];
                }
                // The two type bytes are compared as ordered pairs. For example 0x04,0x00 gives
                // S50 and 0x04,0x03 gives Mifare_ProX.
                if (pszData[1] == 0x44 && pszData[2] == 0x00)
                {
                    // Pair 0x44,0x00 is shared by two types. The byte at the index stored in
                    // pszData[0] is checked: zero gives Ultra_light and anything else gives
                    // Mifare_plus.
                    if (pszData[pszData[0]] == 0)
                    {
                        type = tagType.Ultra_light;
                    }
                    else
                    {
                        type = tagType.Mifare_plus;
                    }
                }
                else if (pszData[1] == 0x04 && pszData[2] == 0x00)
                {
                    type = tagType.S50;
                }
                else if (pszData[1] == 0x02 && pszData[2] == 0x00)
                {
                    type = tagType.S70;
                }
                else if (pszData[1] == 0x44 && pszData[2] == 0x03)
                {
                    type = tagType.Mifare_DESFire;
                }
                else if (pszData[1] == 0x08 && pszData[2] == 0x00)
                {
                    type = tagType.Mifare_Pro;
                }
                else if (pszData[1] == 0x04 && pszData[2] == 0x03)
                {
                    type = tagType.Mifare_ProX;
                }
                else
                {
                    // An unmatched pair still returns true, because the UID was read.
                    type = tagType.Unknow;
                }
                return true;
            }
            else
            {
                // A failed request sets UID to a 1-byte array and type to Unknow.
                UID = new byte[1];
                type = tagType.Unknow;
                return false;
            }
        }

        /// <summary>
        /// 验证指定M1卡扇区
        /// </summary>                                            
        /// <param name="sector">需要验证的扇区</param>
        /// <param name="key">密钥</param>
        /// <param name="keyType">密钥种类</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool VerifySector(int sector, string key, KeyType keyType)
        {
            // The sector is turned into its first absolute block, the block that gets
            // authenticated. Sector 5 gives 5 * 4 = 20, and sector 33 gives 128 + 1 * 16 = 144.
            // Only sectors 32–39 use the 16-block layout.
            int block = 0;
            if (sector > 31 && sector < 40)
            {
                block = 128 + (sector - 32) * 16;
            }
            else
                block = sector * 4;

            // The key is always sent as 6 bytes. Unfilled bytes stay zero.
            byte[] data = new byte[6];
            try
            {
                for (int i = 0; i < data.Length; i++)
                {
                    // Parsing stops when fewer than two characters remain. "FFFF" fills data[0]
                    // and data[1] and leaves the other four bytes zero, and an odd final digit is
                    // ignored.
                    if ((2 * i + 2) > key.Length)
                        break;
                    data[i] = Convert.ToByte(key.Substring(2 * i, 2), 16);
                }
            }
            catch (Exception)
            {
                // A non-hex pair or a null key fails here before any card access.
                return false;
            }
            // The 6-byte buffer holds raw key bytes with no length prefix.
            int lret = RF_ISO14443A_authentication((int)keyType, block, data, 6);
            if (lret == 0)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// 写M1一扇区内一块数据
        /// </summary>
        /// <param name="sector">扇区</param>
        /// <param name="block">数据块（扇区相对块号）</param>
        /// <param name="dataW">数据</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool M1_WriteData(int sector, int block, byte[] dataW)
        {
            // Only the sector is range-checked (0-39). The block is added unchanged to the
            // sector's first block, so block 4 of sector 1 addresses absolute block 8.
            if (sector < 0 || sector > 39)
            {
                return false;
            }
            int pos = 0;
            // Input longer than 16 bytes is truncated. Shorter input is zero-padded, so the card
            // always receives a full 16-byte block.
            int length = dataW.Length > 16 ? 16 : dataW.Length;
            byte[] data = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                data[i] = 0;
            }
            for (int i = 0; i < length; i++)
            {
                data[i] = dataW[i];
            }
            // This uses the same sector-to-block mapping as VerifySector, so the same sector must
            // have been authenticated beforehand.
            if (sector > 31 && sector < 40)
            {
                pos = 128 + (sector - 32) * 16;
            }
            else
            {
                pos = sector * 4;
            }
            // For example sector 33, block 2 writes absolute block 144 + 2 = 146.
            int lret = RF_ISO14443A_write(pos + block, data, data.Length);
            if (lret == 0) return true;
            else return false;
        }
        /// <summary>
        /// 读M1一扇区内一块数据
        /// </summary>    
        /// <param name="sector">扇区</param>
        /// <param name="block">数据块（扇区相对块号）</param>
        /// <param name="dataInBlock">数据流输出</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool M1_ReadData(int sector, int block, ref byte[] dataInBlock)
        {
            // Only the sector is range-checked; the block offset is added unchanged below.
            if (sector < 0 || sector > 39)
            {
                return false;
            }
            int pos = 0;
            if (sector > 31 && sector < 40)
            {
                pos = 128 + (sector - 32) * 16;
            }
            else
            {
                pos = sector * 4;
            }
            // The read fills a length-prefixed buffer: datas[0] is the byte count and the block
            // data starts at datas[1].
            byte[] datas = new byte[20];
            int lret = RF_ISO14443A_read(pos + block, datas);
            if (lret == 0)
            {
                // The output length follows datas[0], normally 16 for one Classic block.
                dataInBlock = new byte[datas[0]];
                for (int j = 0; j < dataInBlock.Length; j++)
                {
                    dataInBlock[j] = datas[j + 1];//M1数据从datas[1]开始
                }
                return true;
            }
            else
            {
                // On failure the caller's array is replaced with a 1-byte array.
                dataInBlock = new byte[1];
                return false;
            }
        }

        /// <summary>
        /// 读取Ultralight一页数据
        /// </summary>       
        /// <param name="nBlock">页数</param>       
        /// <param name="data">数据流输出</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool readUltData(int nBlock, ref byte[] data)
        {
            try
            {
                // No sector mapping is applied here: nBlock is passed straight to the native read
                // as a page number.
                byte[] datas = new byte[20];
                int status = RF_ISO14443A_read(nBlock, datas);
                if (status == 0)
                {
                    // Exactly 4 bytes, one Ultralight page, are taken from datas[1], whatever
                    // length datas[0] reports.
                    data = new byte[4];
                    for (int j = 0; j < data.Length; j++)
                    {
                        data[j] = datas[j + 1];
                    }
                    return true;
                }
                else
                {
                    data = new byte[1];
                    return false;
                }
            }
            catch (Exception)
            {
                // If an exception occurs, data keeps whatever the caller passed in.
                return false;
            }
        }
        /// <summary>
        /// 16进制字符串转换为数据
        /// </summary>
        /// <param name="dataToWrite">写入数据</param>
        /// <param name="data">数据流输出</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool getUltData(string dataToWrite, out byte[] data)
        {
            try
            {
                // This is the 4-byte page version of M1_GetBlockData and works with 8 hex digits
                // instead of 32.
                data = new byte[4];
                int num = dataToWrite.Length;
                // For example "123456789A" keeps its last eight digits, "3456789A", which gives
                // bytes 0x34, 0x56, 0x78, 0x9A.
                if (num > 8)
                {
                    dataToWrite = dataToWrite.Substring(num - 8, 8);
                }
                // "ABC" is padded to "00000ABC", which gives 0x00, 0x00, 0x0A, 0xBC.
                if (num < 8)
                {
                    for (int j = num; j < 8; j++)
                    {
                        dataToWrite = "0" + dataToWrite;
                    }
                }
                for (int r = 0; r < 4; r++)
                {
                    data[r] = Convert.ToByte(dataToWrite.Substring(2 * r, 2), 16);
                }
                return true;
            }
            catch (Exception)
            {
                data = new byte[4];
                return false;
            }

        }

        /// <summary>
        /// 写M1 Ultralight一页数据
        /// </summary>       
        /// <param name="nBlock">页数</param>      
        /// <param name="data">写入的数据</param>      
        /// <returns>成功返回true,否则false</returns>
        public static bool data_ul_write(int nBlock, byte[] data)
        {
            // The page buffer is always 4 bytes. Longer input is cut to its first 4 bytes, and
            // shorter input leaves the trailing bytes zero.
            byte[] datas = new byte[4];
            int length = 4 > data.Length ? data.Length : 4;
            for (int j = 0; j < length; j++)
            {
                datas[j] = data[j];
            }
            // This uses the Ultralight write entry point rather than RF_ISO14443A_write, with
            // nBlock as the page number.
            int status = RF_ISO14443A_ul_write(nBlock, datas, datas.Length);
            if (status == 0) return true;
            else return false;
        }

        /// <summary>
        /// 扫描并获取标签ID
        /// 约定长度上限为9
        /// </summary>       
        /// <param name="UID">卡号</param>
        /// <param name="length">输出标签长度</param>
        /// <returns>成功返回true,否则false</returns>
        public static bool Scan14443A_GetTagID(out byte[] UID, ref int length)
        {
            byte[] pszData = new byte[20];
            int status = RF_ISO14443A_request_Ex(1, pszData);
            if (status == 0)
            {
                // UID is assigned before the checks, so on a zero-length or over-9 result the
                // caller still gets an array of that size. length is left unchanged in those
                // cases.
                UID = new byte[pszData[3]];
                if (pszData[3] == 0)
                {
                    return false;
                }
                // The same 9-byte limit as in GetTagID applies.
                if (UID.Length > 9)
                    return false;
                for (int i = 0; i < UID.Length; i++)
                {
                    UID[i] = pszData[i + 4];
                }
                // length repeats UID.Length for callers that use the count on its own.
                length = UID.Length;
                // A sound plays only on a successful read, after the UID is copied.
                CommonClass.PlaySound();
                return true;
            }
            else
            {
                // A failed request leaves length unchanged and sets UID to a 1-byte array.
                UID = new byte[1];
                return false;
            }
        }

        #endregion
    }
}
