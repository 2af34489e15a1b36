/*
 * Lets the user pick a barcode or RFID module, open or close it, and read from it with the Scan
 * button or the device scan key. Shared state lives in the static function class: list_CE[0] holds
 * the barcode module, list_CE[1] the RFID module, and isBarCon and isRfidCon tell which is
 * connected. The scan key is registered as a hotkey once the handle exists. Its press starts a
 * read and its release stops the barcode scan.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PDA_Common;
using WincePda;
using Module = WincePda.function.Module;
using FunctionRFIDMode = WincePda.function.FunctionRFIDMode;

namespace CeAssistant
{
    /// <summary>
    /// 主窗口：开关条码/RFID模块，扫描键或Scan按钮读取数据并模拟键盘输入
    /// </summary>
    public class Form1 : Form
    {
        private Label lblBarcode;
        private Label lblRfid;
        private ComboBox cmbModule;
        private ComboBox cmbLFMode;
        private Button btnOpen;
        private Button btnClose;
        private Button btnScan;

        private const int WM_HOTKEY = 0x0312;
        private const int MOD_KEYUP = 0x1000;
        [DllImport("coredll.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        /// <summary>
        /// Any v other than "", null included, makes the form hide itself as soon as it is first
        /// shown.
        /// </summary>
        public Form1(string v)
        {
            InitializeComponent();
            ChangeControls_Size.SetControl_Point_Size(this);
            ShowModule();
            //开机启动(带参数)时，窗口显示後即隐藏
            if (v != "")
            {
                this.Shown += delegate { function.HideFrom(this.Handle); };
            }
        }

        private void InitializeComponent()
        {
            bool en = function.isEnglish();
            this.lblBarcode = new Label();
            this.lblRfid = new Label();
            this.cmbModule = new ComboBox();
            this.cmbLFMode = new ComboBox();
            this.btnOpen = new Button();
            this.btnClose = new Button();
            this.btnScan = new Button();
            this.SuspendLayout();
            //
            // lblBarcode
            //
            this.lblBarcode.Location = new System.Drawing.Point(5, 5);
            this.lblBarcode.Name = "lblBarcode";
            this.lblBarcode.Size = new System.Drawing.Size(230, 20);
            //
            // lblRfid
            //
            this.lblRfid.Location = new System.Drawing.Point(5, 28);
            this.lblRfid.Name = "lblRfid";
            this.lblRfid.Size = new System.Drawing.Size(230, 20);
            //
            // cmbModule
            //
            this.cmbModule.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbModule.Items.AddRange(new object[] { Module.Barcode_1D, Module.Barcode_2D, Module.Barcode_2D_S, Module.RFID_14443A, Module.RFID_15693, Module.RFID_UHF, Module.RFID_LF });
            this.cmbModule.Location = new System.Drawing.Point(5, 55);
            this.cmbModule.Name = "cmbModule";
            this.cmbModule.Size = new System.Drawing.Size(230, 22);
            this.cmbModule.SelectedIndex = 0;
            //
            // cmbLFMode
            //
            this.cmbLFMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLFMode.Items.AddRange(new object[] { FunctionRFIDMode.Mode125K_ID, FunctionRFIDMode.Mode125K_Hitag, FunctionRFIDMode.Mode125K_Animal, FunctionRFIDMode.Mode_LF_EM4405, FunctionRFIDMode.Mode_LF_HDX });
            this.cmbLFMode.Location = new System.Drawing.Point(5, 82);
            this.cmbLFMode.Name = "cmbLFMode";
            this.cmbLFMode.Size = new System.Drawing.Size(230, 22);
            this.cmbLFMode.SelectedIndex = 0;
            //
            // btnOpen
            //
            this.btnOpen.Location = new System.Drawing.Point(5, 112);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(72, 26);
            this.btnOpen.Text = en ? "Open" : "打开";
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            //
            // btnClose
            //
            this.btnClose.Location = new System.Drawing.Point(84, 112);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(72, 26);
            this.btnClose.Text = en ? "Close" : "关闭";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            //
            // btnScan
            //
            this.btnScan.Location = new System.Drawing.Point(163, 112);
            this.btnScan.Name = "btnScan";
            this.btnScan.Size = new System.Drawing.Size(72, 26);
            this.btnScan.Text = en ? "Scan" : "扫描";
            this.btnScan.Click += new EventHandler(this.btnScan_Click);
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.lblBarcode);
            this.Controls.Add(this.lblRfid);
            this.Controls.Add(this.cmbModule);
            this.Controls.Add(this.cmbLFMode);
            this.Controls.Add(this.btnOpen);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnScan);
            this.Name = "Form1";
            this.Text = "CeAssistant";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 显示目前条码与RFID模块
        /// </summary>
        private void ShowModule()
        {
            bool en = function.isEnglish();
            lblBarcode.Text = (en ? "Barcode: " : "条码: ") + function.list_CE[0];
            lblRfid.Text = "RFID: " + function.list_CE[1];
        }

        private static bool IsBarcode(Module m)
        {
            return m == Module.Barcode_1D || m == Module.Barcode_2D || m == Module.Barcode_2D_S;
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            Module m = (Module)cmbModule.SelectedItem;
            bool ok;
            //先关闭同类已打开的模块，再打开所选模块
            if (IsBarcode(m))
            {
                // Only one module of each kind is kept: the one already in the slot is freed
                // first, and only a successful barcode open is written into list_CE[0] through
                // UpdateEnableModule(m, 1).
                if (function.isBarCon) function.free_Barcode_moduleOff(function.list_CE[0], 0);
                ok = function.init_Barcode_moduleON(m);
                if (ok) function.UpdateEnableModule(m, 1);
            }
            else
            {
                if (function.isRfidCon) function.free_RFID_module_Off(function.list_CE[1], 0);
                // The low-frequency read mode is copied from cmbLFMode only for RFID_LF, and ahead
                // of the open call.
                if (m == Module.RFID_LF) function.function_rfidmode = (FunctionRFIDMode)cmbLFMode.SelectedItem;
                ok = function.init_RFID_module_ON(m);
            }
            if (ok)
                pcSqlite.myFile.WriteOpenModule(m);
            else
                MessageBox.Show(function.isEnglish() ? "Open failed" : "打开失败");
            ShowModule();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The kind comes from the current combo selection, but what gets freed is whatever
            // module sits in that kind's slot.
            if (IsBarcode((Module)cmbModule.SelectedItem))
                function.free_Barcode_moduleOff(function.list_CE[0], 0);
            else
                function.free_RFID_module_Off(function.list_CE[1], 0);
            ShowModule();
        }

        private void btnScan_Click(object sender, EventArgs e)
        {
            Scan();
        }

        /// <summary>
        /// 读取已打开的模块并模拟键盘输入
        /// </summary>
        private void Scan()
        {
            // Barcode wins when both kinds are connected. Barcodes give 0 to 2, and RFID gives 3
            // plus its place in LF, 14443A, 15693, UHF, so RFID_15693 gives 3 + 2 = 5. A slot
            // value missing from its array makes IndexOf return -1.
            if (function.isBarCon)
                function.InputBarcode_Scan(Array.IndexOf(new Module[] { Module.Barcode_1D, Module.Barcode_2D, Module.Barcode_2D_S }, function.list_CE[0]));
            else if (function.isRfidCon)
                function.InputBarcode_Scan(3 + Array.IndexOf(new Module[] { Module.RFID_LF, Module.RFID_14443A, Module.RFID_15693, Module.RFID_UHF }, function.list_CE[1]));
        }

        //扫描键注册为热键：无论哪个窗口有焦点(或本窗口隐藏)，按下与放开都送到本窗口
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Hotkey id 1 with MOD_KEYUP asks for a message on release as well as press; the
            // result is not checked.
            RegisterHotKey(this.Handle, 1, MOD_KEYUP, (uint)VK.Vk_Scan);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_HOTKEY)
            {
                // Without the key-up bit the message is a press, which starts a read. A release
                // stops the scan on the barcode slot, even when an RFID module is reading.
                if ((m.LParam.ToInt64() & MOD_KEYUP) == 0)
                    Scan();
                else
                    function.stop_scan(function.list_CE[0]);
            }
            base.WndProc(ref m);
        }
    }
}
