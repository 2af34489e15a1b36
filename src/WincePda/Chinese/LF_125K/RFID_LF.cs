/*
 * Reads low-frequency cards and animal ear tags through a native device library and returns the
 * results as byte arrays or animalCard values. Most read methods share one shape. A native call
 * fills a buffer whose first byte is a length, and on a zero return code that many following bytes
 * are copied out. The animal-tag reads instead decode fixed offsets into numeric fields. The Scan
 * methods add a length output and play a sound on success. InitModule and freeMode wrap the native
 * power-up and release calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Policy;
using pcSqlite;
using WincePda;

namespace WincePda.Chinese.LF_125K
{
    /// <summary>
    /// 125K双频卡的读取类
    /// </summary>
    public class RFID_LF
    {

        /// <summary>
        /// Public switch tested by InitModule, freeMode and four read methods. In each of them,
        /// both branches make the same native call with the same arguments, so its value does not
        /// change the result.
        /// </summary>
        public static bool Flag=true;
        /// <summary>
        /// 电子耳标数据块结构
        /// </summary>
        public struct animalCard
        {
            public ulong NationalID;                       //国家动物识别码(电子耳标编码)
            public int CountryID;                          //国家编码
            public int Reserved;                           //预留位
            public int DataBlock;                          //数据块标志
            public int AnimalFlag;                         //动物标志位
        }

        /// <summary>
        /// PDA模块初始化
        /// </summary>
        [DllImport("DeviceAPI.dll")]
        private static extern bool EM125k_init();

        /// <summary>
        /// PDA模块资源释放
        /// </summary>
        [DllImport("DeviceAPI.dll")]
        private static extern bool EM125k_free();

        /// <summary>
        /// 读取HITATG卡卡号
        /// </summary>
        /// <param name="iMode">0读取HITAG I和HITAG II卡</param>
        /// <param name="pszData">卡号缓冲</param>
        /// <returns>返回0读取成功,成功返回时:pszData[0]=0x08 pszData[1-8]为卡号，返回其他值请参考相关说明文档</returns>
        [DllImport("DeviceAPI.dll")]
        private static extern int EM125k_read(int iMode, byte[] pszData);

        /// <summary>
        /// 读取卡号(针对只读设备专用)
        /// </summary>
        /// <param name="iMode">0读取HITAG I和HITAG II卡</param>
        /// <param name="pszData">卡号缓冲</param>
        /// <returns>返回0读取成功,成功返回时:pszData[0]=0x08 pszData[1-8]为卡号，返回其他值请参考相关说明文档</returns>
        [DllImport("DeviceAPI.dll")]
        private static extern int EM_125kread(int iMode, byte[] pszData);

        /// <summary>
        ///读取卡号(区分HITAGS Public和HITAG2卡)
        /// </summary>
        /// <param name="iMode"></param>
        /// <param name="pszData"></param>
        /// <returns></returns>
        [DllImport("DeviceAPI.dll")]
        private static extern int EM125k_UID_REQ(int iMode, byte[] pszData);


        /// <summary>
        /// 获取硬件版本
        /// </summary>
        /// <param name="pszData">硬件版本号缓冲</param>
        /// <returns>返回0读取成功</returns>
        [DllImport("DeviceAPI.dll", EntryPoint = "HardwareVersion_Ex")]
        private static extern int  HardwareVersion_Ex(byte[] pszData);

        [DllImport("DeviceAPI.dll")]
        private static extern int EM125K_GetEm4450UID(byte[] pszData);
        
        /// <summary>
        /// 获取125K硬件版本号
        /// </summary>
        /// <returns></returns>
        public bool Hardware_version()
        {
            // The module is initialised just for the version query and released before the reply
            // is decoded, with its own calls separate from InitModule and freeMode. Any exception
            // gives false instead of propagating. For example, a length byte of 255 asks GetString
            // to read past the 255-byte buffer.
            try
            {
                byte[] versionData = new byte[255];
                EM125k_init();
                int iRes = HardwareVersion_Ex(versionData);
                EM125k_free();

                if (iRes == 0)
                {
                    // versionData[0] is the length of the version text and the text starts at
                    // versionData[1]. If versionData[0] is 5, bytes 1 to 5 are decoded as ASCII.
                    string version = System.Text.Encoding.GetEncoding("ascii").GetString(versionData, 1, versionData[0]);//截取从下标1开始长度为versionData[0]的字符串
                    // The check is a substring match, so any version text containing "2012"
                    // anywhere is accepted.
                    if (version.Contains("2012"))
                        return true;
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception  )
            {
                return false;
            }
        }

        public static bool InitModule()
        {
            if (Flag)
            {
               // Returns the native initializer's result; freeMode is the matching release call.
               return EM125k_init();
            }
            else
            {
               return EM125k_init();
            }
        }
        public static bool freeMode()
        {
            if (Flag)
            {
                return EM125k_free();
            }
            else
            {
                return EM125k_free();
            }
        }
        /// <summary>
        /// Uses the UID request call rather than the plain read. On a zero return, byCardNo[0]
        /// gives the ID length: a reply starting 08 yields the next eight bytes. The buffer is only
        /// 32 bytes, so a length byte above 31 makes the copy index past it and throw. On failure
        /// data_ID becomes a zeroed 2-byte array, so callers must go by the return value, not the
        /// array.
        /// </summary>
        public static bool ReadHiTag(ref byte[] data_ID)
        {
            byte[] byCardNo = new byte[32];
            int iRes = 0;


            ////PDA盘点

            if (Flag)
            {
                iRes = EM125k_UID_REQ(0, byCardNo);
            }
            else
            {
                iRes = EM125k_UID_REQ(0, byCardNo);
            }
            
            if (iRes == 0)
            {
                data_ID = new byte[byCardNo[0]];

                for (int i = 0; i < data_ID.Length; i++)
                {
                    data_ID[i] = byCardNo[i + 1];
                }
                return true;
            }
            else
            {
                data_ID = new byte[2];
                return false;
            }
        }

        public static bool ReadIDCard(ref byte[] data_ID)
        {
            // Mode 0 plain read into a 255-byte buffer. The copy works for length bytes up to 254,
            // and a length of 0 gives an empty array with a true result.
            byte[] byCardNo = new byte[255];
            int iRes = 0;
            if (Flag)
                iRes = EM125k_read(0, byCardNo);
            else
            {
                iRes = EM125k_read(0, byCardNo);
            }
            
            //-----------PDA阅读器---------------
            if (iRes == 0)
            {
                data_ID = new byte[byCardNo[0]];

                for (int i = 0; i < data_ID.Length; i++)
                {
                    data_ID[i] = byCardNo[i + 1];
                }

                return true;
            }
            else
            {
                data_ID = new byte[2];
                return false;
            }
        }

        /// <summary>
        /// 读取FDX类型动物耳标
        /// </summary>
        /// <param name="animalCardInfo"></param>
        /// <returns></returns>
        public static bool readAnimalTags_FDX(ref animalCard animalCardInfo)
        {
            byte[] dataBuffer = new byte[255];         //数据缓冲
            int retval = 0;

            // Mode 1 selects the FDX read; readAnimalTags_HDX uses mode 2 with the same decoding.
            retval = EM125k_read(1, dataBuffer);
            if (retval == 0)
            {
                byte[] tmpData;                        //临时数据

                tmpData = new byte[8];
                for (int i = 0; i < 8; i++) { tmpData[i] = dataBuffer[i + 1]; }
                // BitConverter uses the device's byte order. On a little-endian device, bytes 01
                // 02 followed by six zeros give 513.
                animalCardInfo.NationalID = BitConverter.ToUInt64(tmpData, 0);

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 9]; }
                // Read as a signed 16-bit value. Bytes 84 03 give 900 on a little-endian device,
                // while a second byte of 80 or more gives a negative code.
                animalCardInfo.CountryID = BitConverter.ToInt16(tmpData, 0);

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 11]; }
                // Byte 0 of the reply is not examined by either animal-tag read.
                animalCardInfo.Reserved = BitConverter.ToInt16(tmpData, 0);

                return true;
            }
            else
            {
                // On failure the struct is left as the caller passed it.
                return false;
            }
        }

        /// <summary>
        /// 读取耶哪EM4405 或者HID低频刻字卡的UID（获取EM4450芯片的UID）
        /// </summary>
        /// <param name="data_ID"></param>
        /// <returns></returns>
        public static bool ReadEM4405(ref byte[] data_ID)
        {
            byte[] byCardNo = new byte[255];
            int iRes = 0;

            // Uses the EM4450 UID call instead of EM125k_read, with the same length-prefixed copy
            // and the same 2-byte array on failure.
            iRes = EM125K_GetEm4450UID(byCardNo);

            if (iRes == 0)
            {
                data_ID = new byte[byCardNo[0]];

                for (int i = 0; i < data_ID.Length; i++)
                {
                    data_ID[i] = byCardNo[i + 1];
                }
                return true;
            }
            else
            {
                data_ID = new byte[2];
                return false;
            }
        }

        /// <summary>
        /// 读取HDX类型动物耳标
        /// </summary>
        /// <param name="animalCardInfo"></param>
        /// <returns></returns>
        public static bool readAnimalTags_HDX(ref animalCard animalCardInfo)
        {
            byte[] dataBuffer = new byte[255];         //数据缓冲
            int retval = 0;

            // Mode 2 selects the HDX read; offsets and decoding match readAnimalTags_FDX.
            retval = EM125k_read(2, dataBuffer);
            if (retval == 0)
            {
                byte[] tmpData;                        //临时数据
                tmpData = new byte[8];
                for (int i = 0; i < 8; i++) { tmpData[i] = dataBuffer[i + 1]; }
                animalCardInfo.NationalID = BitConverter.ToUInt64(tmpData, 0);

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 9]; }
                animalCardInfo.CountryID = BitConverter.ToInt16(tmpData, 0);

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 11]; }
                animalCardInfo.Reserved = BitConverter.ToInt16(tmpData, 0);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 基本卡125K的读取方法
        /// </summary>
        /// <param name="data_ID"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool Scan125K_ReadIDCard(out byte[] data_ID, ref int length)
        {
            // data_ID is always assigned, as an out parameter must be. length changes only on
            // success, so on failure it keeps whatever the caller passed in.
            byte[] byCardNo = new byte[255];
            int iRes = 0;

            //-----------PDA阅读器---------------
            if (Flag)
                iRes = EM125k_read(0, byCardNo);
            else
            {
                 iRes = EM125k_read(0, byCardNo);
            }

            if (iRes == 0)
            {
                data_ID = new byte[byCardNo[0]];

                for (int i = 0; i < data_ID.Length; i++)
                {
                    data_ID[i] = byCardNo[i + 1];
                }
                length = data_ID.Length;
                CommonClass.PlaySound();
                return true;
            }
            else
            {
                data_ID = new byte[2];
                return false;
            }
        }

        /// <summary>
        /// 扫描获取卡6789的卡号实现函数
        /// </summary>
        /// <param name="data_ID"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool ScanReadEM4450UID(out byte[] data_ID, ref int length)
        {
            byte[] byCardNo = new byte[255];
            int iRes = 0;

                // Same flow as Scan125K_ReadIDCard, but with the EM4450 UID call.
                iRes = EM125K_GetEm4450UID(byCardNo);

            if (iRes == 0)
            {
                data_ID = new byte[byCardNo[0]];

                for (int i = 0; i < data_ID.Length; i++)
                {
                    data_ID[i] = byCardNo[i + 1];
                }
                length = data_ID.Length;
                CommonClass.PlaySound();
                return true;
            }
            else
            {
                data_ID = new byte[2];
                return false;
            }
        }

        /// <summary>
        /// 扫描读取HDX类型动物耳标
        /// </summary>
        /// <param name="data_ID"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool ScanReadAnimalTags_HDX(out byte[] data_ID, ref int length)
        {
            // Both outputs are cleared first. On failure data_ID is therefore null, unlike the
            // 2-byte array the length-prefix Scan methods return.
            data_ID = null;
            length = 0;
            animalCard animalCardInfo = new animalCard();
            byte[] dataBuffer = new byte[255];         //数据缓冲
            int retval = 0;
            string countryIDDecimal = string.Empty;     //十 转进制 925
            string nationalIDDecimal = string.Empty;
            retval = EM125k_read(2, dataBuffer);
            if (retval == 0)
            {
                byte[] tmpData;                        //临时数据
                tmpData = new byte[8];
                for (int i = 0; i < 8; i++) { tmpData[i] = dataBuffer[i + 1]; }
                animalCardInfo.NationalID = BitConverter.ToUInt64(tmpData, 0);
                // NationalID as a decimal string.
                nationalIDDecimal = BitConverter.ToUInt64(tmpData, 0).ToString();//转换为十进制

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 9]; }
                animalCardInfo.CountryID = BitConverter.ToInt16(tmpData, 0);
                countryIDDecimal = BitConverter.ToInt16(tmpData, 0).ToString();

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 11]; }
                animalCardInfo.Reserved = BitConverter.ToInt16(tmpData, 0);

                // The ID is the decimal country code followed directly by the decimal national ID,
                // with no padding or separator: country 900 and national ID 123456 give
                // "900123456". Every character is a digit or a minus sign, so each encodes to one
                // byte and length matches data_ID's length.
                data_ID = System.Text.Encoding.Default.GetBytes(countryIDDecimal + nationalIDDecimal);
                length = countryIDDecimal.Length + nationalIDDecimal.Length;
                CommonClass.PlaySound();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 扫描读取HITAG卡号
        /// </summary>
        /// <param name="data_ID"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool Scan125K_ReadHiTag(out byte[] data_ID, ref int length)
        {
            // Same flow as ReadHiTag, with its 32-byte buffer, plus the length output and a sound
            // on success.
            byte[] byCardNo = new byte[32];
            int iRes = 0;

            ////PDA盘点
            if (Flag)
                iRes = EM125k_UID_REQ(0, byCardNo);
            else
            {
                 iRes = EM125k_UID_REQ(0, byCardNo);
            }

            if (iRes == 0)
            {
                data_ID = new byte[byCardNo[0]];

                for (int i = 0; i < data_ID.Length; i++)
                {
                    data_ID[i] = byCardNo[i + 1];
                }
                length = data_ID.Length;
                CommonClass.PlaySound();
                return true;
            }
            else
            {
                data_ID = new byte[2];
                return false;
            }
        }

        /// <summary>
        /// 扫描读取FDX类型动物耳标
        /// </summary>
        /// <param name="data_ID"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool Scan125K_ReadAnimail(out byte[] data_ID, ref int length)
        {
            // FDX counterpart of ScanReadAnimalTags_HDX: a mode 1 read, the same decoding and the
            // same country-then-national decimal text.
            data_ID = null;
            length = 0;
            animalCard animalCardInfo = new animalCard();
            byte[] dataBuffer = new byte[255];         //数据缓冲
            int retval = 0;
            string countryIDDecimal = string.Empty;     //十 转进制 925
            string nationalIDDecimal = string.Empty;
            retval = EM125k_read(1, dataBuffer);
            if (retval == 0)
            {
                byte[] tmpData;                        //临时数据

                tmpData = new byte[8];
                for (int i = 0; i < 8; i++) { tmpData[i] = dataBuffer[i + 1]; }
                animalCardInfo.NationalID = BitConverter.ToUInt64(tmpData, 0);
                nationalIDDecimal = BitConverter.ToUInt64(tmpData, 0).ToString();

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 9]; }
                animalCardInfo.CountryID = BitConverter.ToInt16(tmpData, 0);
                countryIDDecimal = BitConverter.ToInt16(tmpData, 0).ToString();

                tmpData = new byte[2];
                for (int i = 0; i < 2; i++) { tmpData[i] = dataBuffer[i + 11]; }
                animalCardInfo.Reserved = BitConverter.ToInt16(tmpData, 0);
                data_ID = System.Text.Encoding.Default.GetBytes(countryIDDecimal + nationalIDDecimal);
                // length counts characters of the joined text, so a 3-digit country and a 12-digit
                // ID give 15.
                length = countryIDDecimal.Length + nationalIDDecimal.Length;
                CommonClass.PlaySound();
                return true;
            }
            else
            {
                return false;
            }
        }
    }

}
