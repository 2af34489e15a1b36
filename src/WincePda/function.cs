/*
 * Drives a handheld's barcode and RFID reader modules and turns what they read into keystrokes or
 * clipboard pastes in the window that has focus. It also offers a few device queries through
 * native calls and the registry. The static array list_CE records the open barcode module in slot
 * 0 and the open RFID module in slot 1, and the flags isBarCon and isRfidCon track whether each
 * side is connected. The init methods read these before opening a module: opening a barcode module
 * frees whatever RFID module slot 1 names, and switching RFID modules frees the barcode module
 * slot 0 names. InputBarcode_Scan sends barcode and UHF bytes through InputBarcode, which types
 * each ASCII character as virtual-key presses, and sends other RFID bytes through InputRfid, which
 * types them as hex; configured Before and After strings and optional Tab and Enter keys wrap the
 * output.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Windows;
using System.Net.Sockets;
using System.Runtime.InteropServices;



namespace WincePda
{
    /// <summary>
    /// All members are static, so the module slots, flags and device type below are shared by every
    /// caller in the process.
    /// </summary>
    public class function
    {
        [DllImport("DeviceAPI.dll", EntryPoint = "SerialPortSwitch_Ex")]

        public static extern void SerialPortSwitch_Ex(byte ComID);

        [DllImport("Coredll.dll", EntryPoint = "GetSystemMetrics")]
        public static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// 獲取螢幕的寬度
        /// </summary>
        /// <returns></returns>
        public static int getScreenWidth()
        {
            // Index 0 asks the system for the primary screen width in pixels.
            return GetSystemMetrics(0);
        }

        /// <summary>
        /// 獲取螢幕的高度
        /// </summary>
        /// <returns></returns>
        public static int getScreenHeight()
        {
            // Index 1 asks the system for the primary screen height in pixels.
            return GetSystemMetrics(1);
        }

        #region 隐藏窗口最小化
        [DllImport("coredll.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Show command passed to ShowWindow by HideFrom; its name is used as it stands.
        /// </summary>
        private const int SW_MINIMIZED = 6;

        /// <summary>
        /// Works on the same window handle twice: it minimizes the window first, then adds the
        /// extended-style bit through NotShowInTaskbar. The ShowWindow return value is ignored, so
        /// a failed minimize does not stop the style change.
        /// </summary>
        public static void HideFrom(IntPtr intptr)
        {
            ShowWindow(intptr, SW_MINIMIZED);
            NotShowInTaskbar(intptr);
        }
        #endregion

        #region 不顯示任務列
        /// <summary>
        /// 不在任務列上顯示應用程式
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern void SetWindowLong(IntPtr hWnd, int GetWindowLongParam, UInt32 nValue);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern UInt32 GetWindowLong(IntPtr hWnd, int nItem);

        /// <summary>
        /// -20 is the extended-style index accepted by GetWindowLong and SetWindowLong.
        /// </summary>
        private const int EXSTYLE = -20;
        private const uint WS_EX_NOANIMATION = 0x04000000;

        /// <summary>
        /// Reads the extended style, modifies it and writes it back. Reading first keeps every
        /// other bit already set, so only 0x04000000 is added. A second call writes the same value
        /// again and changes nothing more.
        /// </summary>
        public static void NotShowInTaskbar(IntPtr hwnd)
        {
            UInt32 extendedStyle = GetWindowLong(hwnd, EXSTYLE);
            extendedStyle |= WS_EX_NOANIMATION;
            SetWindowLong(hwnd, EXSTYLE, extendedStyle);
        }
        #endregion

        /// <summary>
        /// Slot 0 holds the barcode module and slot 1 the RFID module, as written by
        /// UpdateEnableModule. Both start as Unknown because a new enum array is zero-filled. The
        /// init and free methods read these slots to decide which module to release.
        /// </summary>
        public static Module[] list_CE = new Module[2];
        /// <summary>
        /// True while a barcode module is open. init_Barcode_moduleON sets it and
        /// free_Barcode_moduleOff clears it, including the release that init_RFID_module_ON
        /// triggers.
        /// </summary>
        public static Boolean isBarCon = false;
        /// <summary>
        /// True while an RFID module is open. When it is false, init_RFID_module_ON reinitialises
        /// even if slot 1 already names the requested module.
        /// </summary>
        public static Boolean isRfidCon = false;
        public static Boolean flag_TS = false;
        /// <summary>
        /// Chooses which low-frequency read InputBarcode_Scan performs when n is 3.
        /// </summary>
        public static FunctionRFIDMode function_rfidmode = FunctionRFIDMode.ModeOff;

        public static Boolean isAllEnable = true;


        /// <summary>
        /// 初始化條碼模塊
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static Boolean init_Barcode_moduleON(Module module)
        {
            // The wait cursor is set before any hardware work and reset to Default on both the
            // success path and in the catch, so an exception from an init call does not leave it
            // showing.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Boolean bFlag = false;
            try
            {
                // A module that is not a barcode type skips everything and still returns true. A
                // call made while isBarCon is already true does the same, even if it names a
                // different barcode type from the one that is open.
                if (Module.Barcode_1D == module || Module.Barcode_2D == module || Module.Barcode_2D_S == module)
                {

                    if (!function.isBarCon)
                    {
                        // Releases the RFID module recorded in slot 1 with type 1. That clears
                        // isRfidCon but keeps slot 1 and its stored record. If slot 1 is Unknown,
                        // the call does nothing.
                        function.free_RFID_module_Off(function.list_CE[1], 1);//關閉模塊1, 表示喚起切換
                        switch (module)
                        {
                            case Module.Barcode_1D:

                                Chinese.barcode.CLR_Barcode.InitModle_1D();
                                // Only the 1D init is followed by a 200 ms pause before isBarCon
                                // is set and the method returns.
                                System.Threading.Thread.Sleep(200);
                                break;
                            case Module.Barcode_2D:
                                Chinese.barcode.CLR_Barcode.InitModle_2D();

                              
                                break;
                            case Module.Barcode_2D_S:
                                Chinese.barcode_2D_soft.Barcode_Soft.mode_init();
                                CommonClass.SetBarcodeType();
                                break;
                            default:
                                break;
                        }

                        // Only isBarCon changes here. Slot 0 of list_CE, which init_RFID_module_ON
                        // reads to pick the barcode module to free, is written separately through
                        // UpdateEnableModule(module, 1).
                        function.isBarCon = true;
                    }
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                bFlag = true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                bFlag = false;
            }
            return bFlag;
        }
        /// <summary>
        /// 停止條碼掃描
        /// </summary>
        public static void stop_scan(Module module)
        {
            // Non-barcode modules, Unknown included, match no branch, so nothing is stopped.
            if (Module.Barcode_1D == module)
            {
                Chinese.barcode.CLR_Barcode.stop_1Dscan();
            }
            else if (Module.Barcode_2D == module)
            {
                Chinese.barcode.CLR_Barcode.stop_2Dscan();
            }
            else if (Module.Barcode_2D_S == module)
            {
                Chinese.barcode_2D_soft.Barcode_Soft.stop_2D_S_scan();
            }
        }

        /// <summary>
        /// 釋放相應的條碼模塊
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static Boolean free_Barcode_moduleOff(Module module, int type)
        {
            // Type 0 is a full close: it releases the hardware, resets slot 0 to Unknown and
            // deletes the stored record. Any other type, as used by init_RFID_module_ON, only
            // releases the hardware and clears isBarCon, leaving slot 0 and the record in place.
            try
            {
                if (Module.Barcode_1D == module || Module.Barcode_2D == module || Module.Barcode_2D_S == module)
                {
                    switch (module)
                    {
                            
                        case Module.Barcode_1D:
                            Chinese.barcode.CLR_Barcode.FreeModle_1D();
                            break;
                        case Module.Barcode_2D:
                            Chinese.barcode.CLR_Barcode.FreeModle_2D();
                            break;
                        case Module.Barcode_2D_S:
                            Chinese.barcode_2D_soft.Barcode_Soft.mode_free();
                            break;
                     
                    }
                    // isBarCon is cleared only when module is a barcode type. For Unknown or an
                    // RFID value the method touches nothing and returns true.
                    function.isBarCon = false;
                    if (type == 0)
                    {
                        //重設Lable與DB使用條碼狀態
                        function.UpdateEnableModule(Module.Unknown, 1);
                        // DeleteOpenModule receives the module that was passed in, not slot 0,
                        // which the line above has just set to Unknown.
                        pcSqlite.myFile.DeleteOpenModule(module);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception from a free call or the database call returns false. isBarCon may
                // then still be true, because it is only cleared after the free call succeeds.
                return false;
            }
        }

        /// <summary>
        /// RFID模塊打開
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static Boolean init_RFID_module_ON(Module module)
        {
            try
            {
                // RFID_14443B is not in this list, so asking for it, or for any barcode value,
                // does nothing and returns true.
                if (Module.RFID_14443A == module || Module.RFID_15693 == module || Module.RFID_UHF == module || Module.RFID_LF == module)
                {
                    // A full switch runs when no RFID module is connected or slot 1 records a
                    // different one. Example: slot 1 holds RFID_15693, isRfidCon is true and
                    // module is RFID_UHF. The barcode in slot 0 is released with type 1,
                    // RFID_15693 is released with type 0 (its record deleted and slot 1 cleared),
                    // then the UHF module is initialised and slot 1 becomes RFID_UHF.
                    if (!function.isRfidCon || function.list_CE[1] != module)
                    {
                        // Type 1 keeps slot 0 and the barcode's stored record while clearing
                        // isBarCon, so SelectModuleIsEnable(1) still reports the barcode as
                        // enabled afterwards.
                        free_Barcode_moduleOff(function.list_CE[0], 1);
                        function.free_RFID_module_Off(function.list_CE[1], 0);
                        switch (module)
                        {
                            case Module.RFID_14443A:
                                Chinese.ISO14443A.RFID_14443A.InitModule();
                                break;
                            case Module.RFID_15693:
                                Chinese.ISO15693.RFID_15693.InitModule();
                                break;
                            case Module.RFID_UHF:
                                Chinese.RFID_UHF.RFID_UHF.InitMode();
                                break;
                            case Module.RFID_LF:
                                Chinese.LF_125K.RFID_LF.InitModule();
                                break;
                        }
                    }
                    // When the same RFID module is already connected, the switch above is skipped
                    // and only the slot and the flag are set again.
                    UpdateEnableModule(module, 2);
                    function.isRfidCon = true;
                }
                // An exception from any free or init call returns false. The slot and flag updates
                // after the failing call are then skipped.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 關閉RFID模塊
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public static Boolean free_RFID_module_Off(Module module, int type)
        {
            // Type 0 deletes the stored record and resets slot 1 to Unknown. Other types only
            // release the hardware and clear isRfidCon.
            try
            {
                // RFID_14443B and Unknown match none of these values, so for them isRfidCon is
                // left unchanged and true is returned.
                if (Module.RFID_14443A == module || Module.RFID_15693 == module || Module.RFID_UHF == module || Module.RFID_LF == module)
                {
                    switch (module)
                    {
                        case Module.RFID_14443A:
                            Chinese.ISO14443A.RFID_14443A.freeMode();
                            break;
                        case Module.RFID_15693:
                            Chinese.ISO15693.RFID_15693.freeMode();
                            break;
                        case Module.RFID_UHF:
                            Chinese.RFID_UHF.RFID_UHF.FreeMode();
                            break;
                        case Module.RFID_LF:
                            Chinese.LF_125K.RFID_LF.freeMode();
                            break;
                        default:
                            break;
                    }
                    if (type == 0)
                    {
                        pcSqlite.myFile.DeleteOpenModule(module);
                        UpdateEnableModule(Module.Unknown, 2);
                    }
                    // Cleared after the release call, so an exception thrown by a free call leaves
                    // isRfidCon true and makes the method return false.
                    function.isRfidCon = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }



        /// <summary>
        /// 將數據寫進剪切版
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Boolean clipboard_Write(String data)
        {
            String strBefore;
            String strAfter;

            if (!string.IsNullOrEmpty(data))  //判斷條碼或RFID資料不為空
            {
                // A string that is exactly one NUL character counts as no data. A NUL inside
                // longer text is kept.
                if (data == "\0") return false;

                //將\n替换成\r\n
                data = data.Replace("\n", "\r\n");

                //設定前後加入字串
                strBefore = CommonClass.GetXMLData("Before");
                strAfter = CommonClass.GetXMLData("After");
                // Before and After come from the XML settings and wrap the data on the clipboard,
                // so the single paste below inserts all three at once.
                System.Windows.Forms.Clipboard.SetDataObject(strBefore + data + strAfter);

                //貼上指令
                Keyboard.SendKey_Down(0x11, 0);
                // V is sent between the key-down and key-up of 0x11, the Windows Control virtual
                // key, so the focused window receives Ctrl+V and pastes the clipboard text.
                Keyboard.SendKey((byte)VK.Vk_v,Keyboard.output);
                Keyboard.SendKey_UP(0x11, 0);

                //读条码後播放音乐
                if (!string.IsNullOrEmpty(data)) CommonClass.PlaySound();
                
                //在条码後加入Tab键
                if (CommonClass.flagTab)
                {
                    // Tab is sent before Enter when both flags are set, and both follow the paste.
                    Keyboard.SendKey(9,Keyboard.output);
                }
                //在条码後加入Enter键
                if (CommonClass.flagEnter)
                {
                    Keyboard.SendKey((byte)VK.Vk_enter, Keyboard.output);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the data on the clipboard without the Before and After strings and sends key 35
        /// instead of Ctrl+V. It skips the Tab and Enter options, and the sound plays on every
        /// non-empty call.
        /// </summary>
        public static Boolean clipboard_WriteNOV(String data)
        {
            if (!string.IsNullOrEmpty(data))  //判斷條碼或RFID資料不為空
            {
                if (data == "\0") return false;

                //將\n替换成\r\n
                data = data.Replace("\n", "\r\n");

                System.Windows.Forms.Clipboard.SetDataObject(data);

                Keyboard.SendKey(35, Keyboard.output);

                //读条码之後播放音乐

                CommonClass.PlaySound();

               
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 將數據直接模擬鍵盤輸入
        /// </summary>
        /// <param name="n"></param>
        public static void InputBarcode_Scan(int n)
        {
            //讀取條碼或RFID數據
            Byte[] data = null;
            int length = 0;
            //前後加入字串
            String strBefore = CommonClass.GetXMLData("Before");
            // Before and After are converted with Encoding.Default, the system ANSI code page, and
            // later typed through InputBarcode, so any of their characters outside printable ASCII
            // produce no key.
            Byte[] arraybefore = System.Text.Encoding.Default.GetBytes(strBefore);

            String strAfter = CommonClass.GetXMLData("After");
            Byte[] arrayafter = System.Text.Encoding.Default.GetBytes(strAfter);

            // Values of n outside 0 to 6 match no case, so this stays false and the method returns
            // before any key is sent.
            Boolean flagRead = false;  //判斷是否讀取成功
            //讀取資料
            switch (n)
            {
                case 0:
                    flagRead = Chinese.barcode.CLR_Barcode.ScanBarcode_1D(out data, ref length);
                    break;
                case 1:
                    flagRead = Chinese.barcode.CLR_Barcode.ScanBarcode_2D(out data, ref length);
                    break;
                case 2://條碼軟解
                    flagRead = Chinese.barcode_2D_soft.Barcode_Soft.ScanBarcode_2D_soft(out data, ref length);
                    break;
                case 3://125K
                    // For n == 3 the LF read depends on function_rfidmode. If the mode is none of
                    // these five, flagRead stays false and the scan produces no output.
                    if (function_rfidmode == FunctionRFIDMode.Mode125K_ID)
                    {
                        flagRead = Chinese.LF_125K.RFID_LF.Scan125K_ReadIDCard(out data, ref length);
                    }
                    else if (function_rfidmode == FunctionRFIDMode.Mode125K_Hitag)
                    {
                        flagRead = Chinese.LF_125K.RFID_LF.Scan125K_ReadHiTag(out data, ref length);
                    }
                    else if (function_rfidmode == FunctionRFIDMode.Mode125K_Animal)
                    {
                        flagRead = Chinese.LF_125K.RFID_LF.Scan125K_ReadAnimail(out data, ref length);
                    }
                    else if (function_rfidmode == FunctionRFIDMode.Mode_LF_EM4405)
                    {
                        flagRead = Chinese.LF_125K.RFID_LF.ScanReadEM4450UID(out data, ref length);
                    }
                    else if (function_rfidmode == FunctionRFIDMode.Mode_LF_HDX)
                    {
                        flagRead = Chinese.LF_125K.RFID_LF.ScanReadAnimalTags_HDX(out data, ref length);
                    }
                    break;
                case 4://14443A
                    flagRead = Chinese.ISO14443A.RFID_14443A.Scan14443A_GetTagID(out data, ref length);
                    break;
                case 5://15693
                    flagRead = Chinese.ISO15693.RFID_15693.Scan15693_ScanSingleTag(out data, ref length);
                    break;
                case 6://UHF
                    flagRead = Chinese.RFID_UHF.RFID_UHF.ScanUHF(out data,ref length
 );
                    break;
            }

            if (flagRead)  //判斷條碼或RFID資料不為空  所有模式均取消空值判定(對秤不產生Enter)
            {
                // Barcode and UHF data are typed as the characters their bytes encode, while the
                // other RFID tags take the hex path. Example: tag bytes 0x0A 0xBC become the keys
                // 0, A, B, C through InputRfid. Through InputBarcode, 0x0A is a control character
                // and types nothing.
                if (n == 0 || n == 1 || n == 2 || n == 6)  //條碼的情況
                {
                    InputBarcode(arraybefore, arraybefore.Length);
                    InputBarcode(data, length);
                    InputBarcode(arrayafter, arrayafter.Length);
                }
                else  //RFID
                {
                    InputBarcode(arraybefore, arraybefore.Length);
                    InputRfid(data, length);
                    InputBarcode(arrayafter, arrayafter.Length);
                }
            }
            else
            {
                // A failed read returns here, so Tab and Enter are only sent after output has been
                // typed.
                return;
            }


            //读条码之后加入Tab键
            if (CommonClass.flagTab)
            {
                Keyboard.SendKey(9, Keyboard.output);
            }
            //读条码之后加入Enter键
            if (CommonClass.flagEnter)
            {

                Keyboard.SendKey((byte)VK.Vk_enter, Keyboard.output);
            }
        }

        #region 回傳RFID的資料
        /// <summary>
        /// 獲取125K ID數據
        /// </summary>
        /// <returns></returns>
        public static String data_125k_ID()
        {
            String str_read_info = string.Empty;
            // A one-byte placeholder. ReadIDCard receives it by ref and may replace it, and
            // whatever array it holds afterwards is converted in full.
            byte[] data = new byte[1];

            if (Chinese.LF_125K.RFID_LF.ReadIDCard(ref data))  //可以讀取數據
            {
                // BitConverter gives dash-separated uppercase hex pairs, and the Replace removes
                // the dashes: {0x12, 0xAB} becomes "12AB". A failed read returns the empty string.
                str_read_info = System.BitConverter.ToString(data, 0, data.Length).Replace("-", "");
            }
            return str_read_info;
        }

        /// <summary>
        /// 獲取125K Hitag數據
        /// </summary>
        /// <returns></returns>
        public static String data_125k_Hitag()
        {
            String str_read_info = string.Empty;
            // Same by-ref buffer and hex conversion as data_125k_ID, using the HiTag reader.
            byte[] data = new byte[1];

            if (Chinese.LF_125K.RFID_LF.ReadHiTag(ref data))  //可以讀取數據
            {
                str_read_info = System.BitConverter.ToString(data, 0, data.Length).Replace("-", "");
            }
            return str_read_info;
        }

        /// <summary>
        /// 獲取125K Animail數據
        /// </summary>
        /// <returns></returns>
        public static String data_125k_Animal()
        {
            String str_read_info = string.Empty;
            Chinese.LF_125K.RFID_LF.animalCard data = new Chinese.LF_125K.RFID_LF.animalCard();

            if (Chinese.LF_125K.RFID_LF.readAnimalTags_FDX(ref data))  //可以讀取數據
            {
                // CountryID and NationalID are joined with no separator, so 900 and 12345 give
                // "90012345" and the split point cannot be recovered from the string alone.
                str_read_info = data.CountryID.ToString() + data.NationalID.ToString();
                return str_read_info;
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// 獲取EM4450 UID數據
        /// </summary>
        /// <returns></returns>
        public static String data_125k_EM4405()
        {
            String str_read_info = string.Empty;
            byte[] data = new byte[1];


            // Same by-ref buffer and hex conversion as data_125k_ID, using the EM4405 reader.
            if (Chinese.LF_125K.RFID_LF.ReadEM4405(ref data))  //可以讀取數據
            {
                str_read_info = System.BitConverter.ToString(data, 0, data.Length).Replace("-", "");
            }
            return str_read_info;
        }

        /// <summary>
        /// 獲取HDX數據
        /// </summary>
        /// <returns></returns>
        public static String data_Animal_HDX()
        {
            String str_read_info = string.Empty;
            Chinese.LF_125K.RFID_LF.animalCard str_data = new Chinese.LF_125K.RFID_LF.animalCard();

            if (Chinese.LF_125K.RFID_LF.readAnimalTags_HDX(ref str_data))  //可以讀取數據
            {
                // Same joining of CountryID and NationalID as data_125k_Animal, but filled by the
                // HDX reader.
                str_read_info = str_data.CountryID.ToString() + str_data.NationalID.ToString();
                return str_read_info;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 獲取14443A數據
        /// </summary>
        /// <returns></returns>
        public static String data_14443A()
        {
            String str_read_info = string.Empty;
            // Eight bytes are preallocated. If GetTagID keeps this buffer, all eight are converted
            // into 16 hex digits, and any bytes it does not fill appear as 00.
            byte[] data = new byte[8];
            Chinese.ISO14443A.RFID_14443A.tagType str_tagType = Chinese.ISO14443A.RFID_14443A.tagType.Unknow;

            if (Chinese.ISO14443A.RFID_14443A.GetTagID(ref data, ref str_tagType))  //可以讀取數據
            {
                str_read_info = System.BitConverter.ToString(data, 0, data.Length).Replace("-", "");

                return str_read_info;
            }
            else return "";
        }

        /// <summary>
        /// 獲取15693的數據
        /// </summary>
        /// <returns></returns>
        public static String data_15693()
        {
            String str_read_info = string.Empty;
            byte[] data = new byte[1];
            // Same by-ref buffer and hex conversion as data_125k_ID, using the single-tag scan.
            if (Chinese.ISO15693.RFID_15693.ScanSingleTag(ref data))  //可以讀取數據
            {
                str_read_info = System.BitConverter.ToString(data, 0, data.Length).Replace("-", "");
            }
            return str_read_info;

        }

        public static String data_uhf6c()
        {
            // Unlike the other data_ methods, this one returns the reader's string directly with
            // no hex conversion here.
            return Chinese.RFID_UHF.RFID_UHF.ScanUHF();
        }
        /// <summary>
        /// 將數據直接模擬鍵盤輸入條碼
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        private static void InputBarcode(Byte[] data, int length)
        {
            // Each byte is taken as an ASCII character and mapped to virtual-key presses for a
            // US-style layout, with Shift held around the base key for shifted characters. Bytes
            // below 32 or above 126, such as CR, LF, Tab or non-ASCII bytes from Encoding.Default,
            // match no branch and are dropped.
            foreach (Byte BCharputByte in data)
            {

                // Letter virtual keys equal the uppercase ASCII codes, so an uppercase letter is
                // sent as its own code with Shift held.
                if ((BCharputByte >= 65) && (BCharputByte <= 90))  //A~Z
                {
                    Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                    Keyboard.SendKey(BCharputByte, Keyboard.output);
                    Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                }
                else if ((BCharputByte >= 97) && (BCharputByte <= 122))  //a~z
                {
                    // Lowercase letters are sent unshifted after subtracting 32, so 'a' (97)
                    // becomes key 65, the A key.
                    Keyboard.SendKey((byte)(BCharputByte - 32), Keyboard.output);
                }
                else if ((BCharputByte >= 48) && (BCharputByte <= 57))  //0~9
                {
                    // Digit virtual keys equal their ASCII codes, so '0' (48) to '9' (57) go out
                    // unchanged.
                    Keyboard.SendKey(BCharputByte, Keyboard.output);
                }
                else if ((BCharputByte >= 32) && (BCharputByte <= 47))  //空白鍵!"#$%$'()*+,./
                {
                    if (BCharputByte == 32) //空白鍵
                    {
                        Keyboard.SendKey((byte)VK.Vk_Space, Keyboard.output);
                    }
                    else if (BCharputByte == 33) //!
                    {
                        // Several shifted characters press and release the base key separately
                        // instead of using SendKey. In both forms Shift goes down first and comes
                        // up last.
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_1, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_1, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 34) //"
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        // 222 is the quote key: with Shift it gives the double quote, and without
                        // Shift it gives the single quote handled at 39.
                        Keyboard.SendKey(222, Keyboard.output);//'"'
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 35) //#
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_3, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_3, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 36) //$
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_4, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_4, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 37) //%
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_5, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_5, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 38) //&
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_7, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_7, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 39) //'
                    {
                        Keyboard.SendKey(222, Keyboard.output);
                    }
                    else if (BCharputByte == 40) //(
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_9, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_9, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 41) //)
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_0, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_0, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 42) //*
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey_Down((byte)VK.Vk_8, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_8, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 43) //+
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(187, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 44) //,
                    {
                        Keyboard.SendKey(188, Keyboard.output);
                    }
                    else if (BCharputByte == 45) //-
                    {
                        Keyboard.SendKey(189, Keyboard.output);
                    }
                    else if (BCharputByte == 46) //.
                    {
                        Keyboard.SendKey(190, Keyboard.output);
                    }
                    else if (BCharputByte == 47) // /
                    {
                        Keyboard.SendKey(191, Keyboard.output);
                    }
                }
                else if ((BCharputByte >= 58) && (BCharputByte <= 64)) //	:;<=>?@
                {
                    // Characters 58 to 64 reuse the semicolon, comma, equals, period, slash and 2
                    // keys. They differ from their partners only in whether Shift is held.
                    if (BCharputByte == 58)//:
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(186, Keyboard.output);//;
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 59)//;
                    {
                        Keyboard.SendKey(186, Keyboard.output);//;
                    }
                    else if (BCharputByte == 60)//<
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(188, Keyboard.output);//<
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 61)//=
                    {
                        Keyboard.SendKey(187, Keyboard.output);//+
                    }
                    else if (BCharputByte == 62)//>
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(190, Keyboard.output);//>
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 63)//?
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(191, Keyboard.output);///
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 64)//@
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey((byte)VK.Vk_2, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                }
                else if ((BCharputByte >= 91) && (BCharputByte <= 96))//[\]^_`
                {
                    // In 91 to 96 only ^ and _ need Shift. The brackets, backslash and backquote
                    // are unshifted keys.
                    if (BCharputByte == 91)//[
                    {
                        Keyboard.SendKey(219, Keyboard.output);//[
                    }
                    else if (BCharputByte == 92)//\
                    {
                        Keyboard.SendKey(220, Keyboard.output);
                    }
                    else if (BCharputByte == 93)//]
                    {
                        Keyboard.SendKey(221, Keyboard.output);//]
                    }
                    else if (BCharputByte == 94)//^
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey((byte)VK.Vk_6, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 96)//`
                    {
                        Keyboard.SendKey(192, Keyboard.output);//`
                    }
                    else if (BCharputByte == 95)//-
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(189, Keyboard.output);//-
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                }
                else if ((BCharputByte >= 123) && (BCharputByte <= 126))//{|}~
                {
                    // Braces, bar and tilde reuse the bracket, backslash and backquote keys of the
                    // previous range with Shift held.
                    if (BCharputByte == 123)//{
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(219, Keyboard.output);//[
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 124)//|
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(220, Keyboard.output);
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 125)//}
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(221, Keyboard.output);//]
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                    else if (BCharputByte == 126)//~
                    {
                        Keyboard.SendKey_Down((byte)VK.Vk_Shift, Keyboard.output);
                        Keyboard.SendKey(192, Keyboard.output);//~
                        Keyboard.SendKey_UP((byte)VK.Vk_Shift, Keyboard.output);
                    }
                }
            }
        }
        #region rfid

        /// <summary>
        /// Builds uppercase hex with two digits per byte, so {0x0A, 0xBC} gives "0ABC". An empty
        /// array gives the empty string.
        /// </summary>
        private static String bytetostr(byte[] data)
        {
            int len = data.Length;
            if (len == 0) return "";
            string str = string.Empty;
            for (int i = 0; i < len; i++)
            {
                str += data[i].ToString("X2");
            }
            return str;
        }

        private static void InputRfid(Byte[] data, int length)
        {
            // The raw tag bytes become hex text and are then encoded again, so each source byte
            // turns into two ASCII bytes from 0-9 and A-F.
            string str_in = bytetostr(data);
            data = System.Text.Encoding.Default.GetBytes(str_in);
            // Because only 0-9 and A-F arrive here, each character takes the uppercase-letter or
            // the digit branch. Letters are sent as their key without Shift, unlike in
            // InputBarcode.
            foreach (Byte BCharputByte in data)
            {
                if ((BCharputByte >= 65) && (BCharputByte <= 90))  //A~Z
                {

                    Keyboard.SendKey(BCharputByte, Keyboard.output);
                }
                else if ((BCharputByte >= 97) && (BCharputByte < 122))  //a~z
                {
                    Keyboard.SendKey((byte)(BCharputByte - 32), Keyboard.output);
                }
                else if ((BCharputByte >= 48) && (BCharputByte <= 57))  //0~9
                {
                    Keyboard.SendKey(BCharputByte, Keyboard.output);
                }
                else if ((BCharputByte >= 33) && (BCharputByte <= 47))  //!"#$%$'()*+,./
                {
                    if (BCharputByte == 33) //!
                    {
                        Keyboard.SendKey((byte)VK.Vk_1, Keyboard.output);
                    }
                    else if (BCharputByte == 34) //"
                    {
                        Keyboard.SendKey(222, Keyboard.output);//'"'
                    }
                    else if (BCharputByte == 36) //$
                    {
                        Keyboard.SendKey((byte)VK.Vk_4, Keyboard.output);
                    }
                    else if (BCharputByte == 37) //%
                    {
                        Keyboard.SendKey((byte)VK.Vk_5, Keyboard.output);
                    }
                    else if (BCharputByte == 38) //&
                    {
                        Keyboard.SendKey((byte)VK.Vk_7, Keyboard.output);
                    }
                    else if (BCharputByte == 39) //'
                    {
                        Keyboard.SendKey(40, Keyboard.output);
                    }
                    else if (BCharputByte == 40) //(
                    {
                        Keyboard.SendKey((byte)VK.Vk_9, Keyboard.output);

                    }
                    else if (BCharputByte == 41) //)
                    {
                        Keyboard.SendKey((byte)VK.Vk_0, Keyboard.output);
                    }
                    else if (BCharputByte == 43) //+
                    {
                        Keyboard.SendKey(187, Keyboard.output);
                    }
                    else if (BCharputByte == 44) //,
                    {
                        Keyboard.SendKey(188, Keyboard.output);
                    }
                    else if (BCharputByte == 45) //-
                    {
                        Keyboard.SendKey(189, Keyboard.output);
                    }
                    else if (BCharputByte == 46) //.
                    {
                        Keyboard.SendKey(190, Keyboard.output);
                    }
                    else if (BCharputByte == 47) // /
                    {
                        Keyboard.SendKey(191, Keyboard.output);
                    }
                }
                else if ((BCharputByte >= 58) && (BCharputByte <= 64)) //	:;<=>?@
                {
                    if (BCharputByte == 58)//:
                    {
                        Keyboard.SendKey(186, Keyboard.output);//;
                    }
                    else if (BCharputByte == 59)//;
                    {
                        Keyboard.SendKey(186, Keyboard.output);//;
                    }
                    else if (BCharputByte == 60)//<
                    {
                        Keyboard.SendKey(188, Keyboard.output);//<
                    }
                    else if (BCharputByte == 61)//=
                    {
                        Keyboard.SendKey(187, Keyboard.output);//+
                    }
                    else if (BCharputByte == 62)//>
                    {
                        Keyboard.SendKey(190, Keyboard.output);//>
                    }
                    else if (BCharputByte == 63)//?
                    {
                        Keyboard.SendKey(191, Keyboard.output);///
                    }
                    else if (BCharputByte == 64)//@
                    {
                        Keyboard.SendKey((byte)VK.Vk_2, Keyboard.output);
                    }
                }
                else if ((BCharputByte >= 91) && (BCharputByte <= 96))//[\]^_`
                {
                    if (BCharputByte == 91)//[
                    {
                        Keyboard.SendKey(219, Keyboard.output);//[
                    }
                    else if (BCharputByte == 92)//\
                    {
                        Keyboard.SendKey(220, Keyboard.output);
                    }
                    else if (BCharputByte == 93)//]
                    {
                        Keyboard.SendKey(221, Keyboard.output);//]
                    }
                    else if (BCharputByte == 94)//^
                    {
                        Keyboard.SendKey((byte)VK.Vk_6, Keyboard.output);
                    }
                    else if (BCharputByte == 96)//`
                    {
                        Keyboard.SendKey(220, Keyboard.output);
                    }
                    else if (BCharputByte == 95)//-
                    {
                        Keyboard.SendKey(189, Keyboard.output);//-
                    }
                }
                else if ((BCharputByte >= 123) && (BCharputByte <= 126))//{|}~
                {
                    if (BCharputByte == 123)//{
                    {
                        Keyboard.SendKey(219, Keyboard.output);//[
                    }
                    else if (BCharputByte == 124)//|
                    {
                        Keyboard.SendKey(220, Keyboard.output);
                    }
                    else if (BCharputByte == 125)//}
                    {
                        Keyboard.SendKey(221, Keyboard.output);//]
                    }
                    else if (BCharputByte == 126)//~
                    {
                        Keyboard.SendKey(192, Keyboard.output);//~
                    }
                }
            }
        }
        #endregion
        #endregion

        #region 判讀屬於PDA 哪一種型號


        /// <summary>
        /// Starts as Unknown and afterwards holds whatever GetPDAType last stored.
        /// </summary>
        public static PDADeviceType pdaDeviceType = PDADeviceType.Unknown; // 初始設定為不知道

        public static PDADeviceType GetPDAType()
        {
            // A missing ProductType value falls back to "C5". Only the exact strings C3, C2 and
            // C55 select their own types; every other value, the fallback included, yields C5000.
            // This method never stores Unknown.
            string str_answer = (String)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\ControlPanel\SystemVersion",
                "ProductType", "C5");

            if (str_answer == "C3") pdaDeviceType = PDADeviceType.C3000;
            else if (str_answer == "C2") pdaDeviceType = PDADeviceType.C2000;
            else { if (str_answer == "C55") { pdaDeviceType = PDADeviceType.C5050; } else pdaDeviceType = PDADeviceType.C5000; }

            return pdaDeviceType;
        }


        public enum PDADeviceType
        {
            C5000,
            C3000,
            C2000,
            C5050,
            Unknown
        }
        #endregion


        #region 判斷目前機器系統語言是否為英文
        public static Boolean isEnglish()
        {
            try
            {
                // Only LCID 2052, marked as Chinese, returns false. A missing value reads as 0 and
                // returns true, and if the read or the cast to int throws, the catch also returns
                // true.
                int reg_value = (int)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\nls", "DefaultLCID", 0);

                if (reg_value == 2052) return false; //中文

                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }
        #endregion


        #region 设置IE http监视
        /// <summary>
        /// 設置IE http監視(將1407設置為0,0代表永不提示,1代表會提示)
        /// </summary>
        /// <returns></returns>
        public static Boolean setValue(int n)
        {
            //0或1
            if (n == 0 || n == 1)
            {
                // Only 0 and 1 are written, as a DWORD named 1407 under zone 3 of the Internet
                // Settings; any other n returns false without opening the key. The key is opened
                // writable and closed right after the single write.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3", true);
                key.SetValue("1407", n, Microsoft.Win32.RegistryValueKind.DWord);
                key.Close();
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 更新目前可使用模組狀態
        /// </summary>
        /// <param name="module"></param>
        /// <param name="type"></param>
        public static void UpdateEnableModule(Module module, int type)
        {
            // Type 1 writes the barcode slot 0 and type 2 writes the RFID slot 1; any other type
            // changes nothing. Passing Module.Unknown marks the slot empty, which is how the free
            // methods reset it.
            if (type == 1)
            {
                //Lable1
                list_CE[0] = module;
            }
            else if (type == 2)
            {
                //Lable2
                list_CE[1] = module;
            }
        }

        /// <summary>
        /// 開機時檢查模組是否啟用
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Boolean SelectModuleIsEnable(int type)
        {

            // Reads only the slots, not isBarCon or isRfidCon, so a module released with type 1
            // still counts as enabled. Type 2 also accepts RFID_14443B, which init_RFID_module_ON
            // does not open. Any other type returns false.
            if (type == 1) //判斷條碼模組
            {
                if (list_CE[0] == Module.Barcode_1D || list_CE[0] == Module.Barcode_2D || list_CE[0] == Module.Barcode_2D_S)
                {
                    return true;
                }
            }
            else if (type == 2) //判斷RFID模組
            {
                if (list_CE[1] == Module.RFID_14443A || list_CE[1] == Module.RFID_14443B || list_CE[1] == Module.RFID_15693 || list_CE[1] == Module.RFID_LF || list_CE[1] == Module.RFID_UHF)
                {
                    return true;
                }
            }
            return false;
        }
        #region 掛載模塊
        /// <summary>
        /// Unknown is the first member, so it is the default value and the value every list_CE slot
        /// holds until UpdateEnableModule writes it.
        /// </summary>
        public enum Module
        {
            Unknown,  //無,空白
            RFID_14443A,
            RFID_15693,
            RFID_UHF,
            RFID_LF,
            Barcode_1D,
            Barcode_2D,
            Barcode_2D_S,
            RFID_14443B,
            ALL
        }
        #endregion

        #region RFID模塊判斷
        /// <summary>
        /// ModeOff is the default of function_rfidmode. When n is 3, InputBarcode_Scan reads only
        /// the five low-frequency modes of this enum.
        /// </summary>
        public enum FunctionRFIDMode
        {
            ModeOff,
            Mode125K_ID,
            Mode125K_Hitag,
            Mode125K_Animal,
            Mode_LF_EM4405,
            Mode_LF_HDX,
            Mode14443A,
            Mode15693,
            ModeUHF
        }
        #endregion
    }
}
