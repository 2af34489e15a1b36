/*
 * Declares the UHF reader functions of the native device library and builds a few helpers on them.
 * InitMode closes the serial port, powers the module and tries to connect up to three times. The
 * ScanUHF overloads run one single-tag inventory and return the EPC as hex text with its first
 * four hex characters dropped. FreeMode disconnects and powers down except on the C5050 type,
 * which it reads from function. Two helpers convert between hex text and bytes. Several native
 * calls also have a second overload bound to the same export with differently shaped parameters.
 */
using System;
using System.Runtime.InteropServices;
using WincePda;
using System.Windows.Forms; 
using System.Text;
namespace WincePda.Chinese.RFID_UHF
{
	public class RFID_UHF
	{
        #region RFID_UHF外部调用
        /// <summary>
        /// 打开或关闭串口
        /// </summary>
        /// <param name="ComID">串口号：0 关闭串口，1 使用串口1，以此类推</param>
        [DllImport("DeviceAPI.dll")]
        public static extern void SerialPortSwitch_Ex(
            byte ComID
            );
        /// <summary>
        /// 模式上电
        /// </summary>
        [DllImport("DeviceAPI.dll")]
        public static extern void UHFInit();

        /// <summary>
        /// 模块下电
        /// </summary>
        [DllImport("DeviceAPI.dll")]
        public static extern void UHFFree();

        /// <summary>
        /// 获取读写器功率
        /// </summary>
        /// <param name="uPower">功率大小</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFGetPower(
            byte[] uPower
        );
        /// <summary>
        /// Second binding of the same export that passes one byte by reference instead of an array;
        /// both hand the native side a pointer to a byte.
        /// </summary>
        [DllImport("DeviceAPI.dll", EntryPoint = "UHFGetPower")]
        public static extern bool UHFGetPower(
            ref byte uPower
            );
        /// <summary>
        /// 设置读写器功率
        /// </summary>
        /// <param name="uPower">功率大小</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFSetPower(
            byte uPower
            );
        /// <summary>
        /// 获取读写器工作频率
        /// </summary>
        /// <param name="uFreMode">工作频率</param>
        /// <param name="uFreBase">基础工作频率</param>
        /// <param name="uBaseFre">基础频率</param>
        /// <param name="uChannNum">频道数</param>
        /// <param name="uChannSpc">频道间隔</param>
        /// <param name="uFreHop">0是跳频，1是固定频道，可以设置固定频道值：前提是已经进行过一次搜索</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFGetFrequency(
            byte[] uFreMode,
            byte[] uFreBase,
            byte[] uBaseFre,
            byte[] uChannNum,
            byte[] uChannSpc,
            byte[] uFreHop
        );
        /// <summary>
        /// 设置读写器频率
        /// </summary>
        /// <param name="FreMode">工作频率</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFSetFrequency_EX(
            byte FreMode
        );
        /// <summary>
        /// 获取读写器硬件版本信息
        /// </summary>
        /// <param name="uSerial">硬件序列号</param>
        /// <param name="uVersion">硬件版本信息</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFGetVersion(
            byte[] uSerial,
            byte[] uVersion
        );
        /// <summary>
        /// 链接并打开读写器
        /// </summary>
        /// <param name="status">0查询波特率,1波特率9600,2波特率19200,3波特率38400,4波特率57600,5波特率115200</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFOpenAndConnect(
            byte[] status
        );
        /// <summary>
        /// Binds the same export with a baud-rate byte and a status byte by reference; InitMode
        /// uses the one-array form above.
        /// </summary>
        [DllImport("DeviceAPI.dll", EntryPoint = "UHFOpenAndConnect")]
        public static extern bool UHFOpenAndConnect(
            byte BaudRate,
            ref byte status
            );
        /// <summary>
        /// 关闭并断开读写器
        /// </summary>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFCloseAndDisconnect();
        [DllImport("DeviceAPI.dll")]
        public static extern void UHFFlagCrcOn();
        /// <summary>
        /// 盘存标签
        /// </summary>
        /// <param name="flagAnti">无符号标记，为0时只读取CRC正确的编码</param>
        /// <param name="initQ">冲突后读取编码的次数</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFInventory(
            byte flagAnti,
            byte initQ
        );
        /// <summary>
        /// 取EPC编码
        /// </summary>
        /// <param name="uLenUii">表示编码的长度</param>
        /// <param name="uUii">编码EPC</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFGetReceived(
            int[] uLenUii,
            byte[] uUii
        );
        /// <summary>
        /// 停止取EPC编码
        /// </summary>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFStopGet();
        /// <summary>
        /// 单次盘存单个标签/获取EPC编码
        /// </summary>
        /// <param name="uLenUii">表示编码的长度</param>
        /// <param name="uUii">编码EPC</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFInventorySingle(
            int[] uLenUii,
            byte[] uUii
        );
        /// <summary>
        /// 写编码数据
        /// </summary>
        /// <param name="uAccessPwd">访问密码</param>
        /// <param name="uBank">标签的数据区域</param>
        /// <param name="uPtr">起始地址</param>
        /// <param name="uCnt">长度</param>
        /// <param name="uUii">编码</param>
        /// <param name="uWriteData">要写入的数据</param>
        /// <param name="uErrorCode">错误代码</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFWriteData(
            byte[] uAccessPwd,
            byte uBank,
            int uPtr,
            byte uCnt,
            byte[] uUii,
            byte[] uWriteData,
            byte[] uErrorCode
        );
        /// <summary>
        /// 读编码数据
        /// </summary>
        /// <param name="uAccessPwd">访问密码</param>
        /// <param name="uBank">标签的数据区域</param>
        /// <param name="uPtr">起始地址</param>
        /// <param name="uCnt">长度</param>
        /// <param name="uUii">编码</param>
        /// <param name="uReadData">读出的数据</param>
        /// <param name="uErrorCode">错误代码</param>
        /// <returns>成功则返回true</returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFReadData(
            byte[] uAccessPwd,
            byte uBank,
            int uPtr,
            byte uCnt,
            byte[] uUii,
            byte[] uReadData,
            byte[] uErrorCode
        );
        /// <summary>
        /// 单次盘存单个标签/写入数据
        /// </summary>
        /// <param name="uAccessPwd">访问密码</param>
        /// <param name="uBank">标签的数据区域</param>
        /// <param name="uPtr">起始地址</param>
        /// <param name="uCnt">长度</param>
        /// <param name="uWriteData">要写入的数据</param>
        /// <param name="uUii">编码</param>
        /// <param name="uLenUii">编码长度</param>
        /// <param name="uErrorCode">错误代码</param>
        /// <returns></returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFWriteDataSingle(
            byte[] uAccessPwd,
            byte uBank,
            int uPtr,
            byte uCnt,
            byte[] uWriteData,
            byte[] uUii,
            byte[] uLenUii,
            byte[] uErrorCode
        );
        /// <summary>
        /// 单次盘存单个标签/读取数据
        /// </summary>
        /// <param name="uAccessPwd">访问密码</param>
        /// <param name="uBank">标签的数据区域</param>
        /// <param name="uPtr">起始地址</param>
        /// <param name="uCnt">长度</param>
        /// <param name="uReadData">读取的数据</param>
        /// <param name="uUii">编码</param>
        /// <param name="uLenUii">编码长度</param>
        /// <param name="uErrorCode">错误代码</param>
        /// <returns></returns>
        [DllImport("DeviceAPI.dll")]
        public static extern bool UHFReadDataSingle(
            byte[] uAccessPwd,
            byte uBank,
            int uPtr,
            byte uCnt,
            byte[] uReadData,
            byte[] uUii,
            byte[] uLenUii,
            byte[] uErrorCode
            );

        /// <summary>
        /// Binds the same export with an int count and an int array for the EPC length instead of
        /// bytes.
        /// </summary>
        [DllImport("DeviceAPI.dll", EntryPoint = "UHFReadDataSingle")]
        public static extern bool UHFReadDataSingle(
            byte[] uAccessPwd,
            byte uBank,
            int uPtr,
            int uCnt,
            byte[] uReadData,
            byte[] uUii,
            int[] uLenUii,
            byte[] uErrorCode
            );

        /// <summary>
        /// Writes through a single-tag inventory with bank 1 and a count of 1 fixed, and returns
        /// only the call's success. uLenUii and uErrorCode are local buffers whose contents are
        /// dropped. The ref on uUii lets the native call fill the array's contents, but this method
        /// never replaces the array.
        /// </summary>
        public static bool WriteEpcDataFree(int uPtr,ref byte[] uUii, byte[] uWriteData)
        {
            byte[] uErrorCode = new byte[8];
            byte[] uLenUii = new byte[2];
            byte uCnt = 1;
            byte[] uAccessPwd = new byte[4];
            byte uBank = 1;

            return UHFWriteDataSingle(uAccessPwd, uBank, uPtr, uCnt, uWriteData, uUii,uLenUii, uErrorCode);
        }
        #endregion RFID_UHF外部函数

        public static byte[] HexStringToByteArray(string s)
        {
            // Spaces are stripped before parsing, so "0A 1F" and "0A1F" both give 0x0A, 0x1F. An
            // odd number of remaining characters makes the last Substring throw, and a non-hex
            // pair makes Convert.ToByte throw.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            return sb.ToString().ToUpper();
        }

        //初始化模块，设置工作模式为内部读卡器识读
        public static bool InitMode()
        {
            SerialPortSwitch_Ex(0);//关闭串口连接
            UHFInit();//上电
            byte[] baudRate = new byte[1];
            // 0 asks the reader to query the baud rate rather than set one. The same array goes to
            // each of up to three connect attempts, and the first success returns true. Three
            // failures return false with the module left powered.
            baudRate[0] = 0;//测试查询
            for (int i = 0; i < 3; i++)
            {
                if (UHFOpenAndConnect(baudRate))
                {
                    return true;
                }
            }
            return false;
        }
        
        //模块掉电
        public static bool FreeMode()
        {
            try
            {
                // On the C5050 type the reader is neither disconnected nor powered down. The
                // results of both native calls are ignored, so this returns true unless an
                // exception is thrown.
                if (function.pdaDeviceType != function.PDADeviceType.C5050)
                { 
                    UHFCloseAndDisconnect();//断开串口连接
                    UHFFree();//掉电
                }
                return true;
            }
            catch { return false; }
        }

        //扫描UHF
        public static string ScanUHF()
        {
            string sReturn = "";
            int[] uLenUii=new int[1];
            byte[] uUii=new byte[128];
            // UHFInventorySingle fills the EPC length in uLenUii[0] and its bytes in uUii.
            if (UHFInventorySingle(uLenUii, uUii))
            {
                if (uLenUii[0] > 0)
                {
                    string txt = BitConverter.ToString(uUii, 0, uLenUii[0]).Replace("-", "");
                    // Bytes 30 00 E2 00 become "3000E200" and then "E200", so the first two bytes
                    // are dropped. A length of 1 gives a 2-character string, so Substring throws,
                    // and with no try here the exception reaches the caller.
                    sReturn = txt.Substring(4, txt.Length - 4);//截掉前四位
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
            // Reached only after a tag was read; the empty-result returns leave before this call.
            UHFStopGet();
            return sReturn;
        }

        public static bool ScanUHF(out byte[] data_ID, ref int length)
        {
            data_ID = null;
            // Cleared first so both outputs are defined on every false return; any exception also
            // yields false.
            length = 0;
            try
            {
                string sReturn = "";
                int[] uLenUii = new int[1];
                byte[] uUii = new byte[128];
                if (UHFInventorySingle(uLenUii, uUii))
                {
                    if (uLenUii[0] > 0)
                    {
                        string txt = BitConverter.ToString(uUii, 0, uLenUii[0]).Replace("-", "");
                        sReturn = txt.Substring(4, txt.Length - 4);
                        // data_ID holds the hex text's characters, not the EPC bytes. A 14-byte
                        // EPC gives 28 hex digits, 24 after the cut, so data_ID has 24 bytes and
                        // length is 24.
                        data_ID = Encoding.Default.GetBytes(sReturn);
                        length = sReturn.Length;
                        // Unlike the string overload, this one does not call UHFStopGet.
                        CommonClass.PlaySound();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch { return false; }
        }
        

    }
}
