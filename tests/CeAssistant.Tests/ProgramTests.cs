/*
 * Drives Form1 as a real shown window together with Program and the static function class, on top
 * of the Device base, whose Field, Typed, Keys and OpenModules calls set up the reads and report
 * the outcome. Each test builds a form through Open, picks a module and a low-frequency mode in
 * the two combo boxes, and presses buttons by name. It then checks the module labels through Slots
 * and the keys that were sent. The scan key is delivered by calling the form's WndProc directly
 * with a hot-key message. Dispose releases the form before the base.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PDA_Common;
using WincePda;
using Xunit;
using Module = WincePda.function.Module;
using Mode = WincePda.function.FunctionRFIDMode;

namespace CeAssistant.Tests
{
    /// <summary>The program, through Program, Form1 and function as they are joined.</summary>
    public class ProgramTests : Device
    {
        /// <summary>
        /// Set by Open and disposed in Dispose, so a test that opens a second form must dispose the
        /// first itself.
        /// </summary>
        Form1 form;

        Form1 Open(string v = "")
        {
            form = new Form1(v);
            form.Show();
            return form;
        }

        public override void Dispose()
        {
            if (form != null) form.Dispose();
            base.Dispose();
        }

        T Find<T>(string name) where T : Control
        {
            // Searches child controls at every depth and takes the first match; a missing name
            // throws IndexOutOfRangeException rather than returning null.
            return (T)form.Controls.Find(name, true)[0];
        }

        string Slots()
        {
            // Takes the second space-separated word of each label, so "Barcode Barcode_1D" and
            // "RFID Unknown" give "Barcode_1D/Unknown"; a label without a space would throw.
            return Find<Label>("lblBarcode").Text.Split(' ')[1] + "/" + Find<Label>("lblRfid").Text.Split(' ')[1];
        }

        void Click(string button, Module module, Mode lf = Mode.Mode125K_ID)
        {
            // Both combo boxes are set before the click, so the button handler reads the module
            // and the mode from the current selection.
            Find<ComboBox>("cmbModule").SelectedItem = module;
            Find<ComboBox>("cmbLFMode").SelectedItem = lf;
            Find<Button>(button).PerformClick();
        }

        // the scan key as a registered hot key: WM_HOTKEY, MOD_KEYUP in lParam's low word on release
        void ScanKey(bool up)
        {
            // The wParam of 1 is the hot-key id, and the high word of lParam carries the virtual
            // key.
            Message m = Message.Create(form.Handle, 0x0312, (IntPtr)1, (IntPtr)(((int)VK.Vk_Scan << 16) | (up ? 0x1000 : 0)));
            // WndProc is protected, so it is reached by reflection; MethodInfo.Invoke on the
            // virtual Form.WndProc dispatches to Form1's override.
            typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { m });
        }

        [Fact]
        public void OnlyOneInstanceTakesTheStartEvent()
        {
            // An auto-reset event created signalled and named "Form1": the first wait returns 0
            // and consumes the signal.
            IntPtr first = Program.CreateEvent(IntPtr.Zero, false, true, "Form1");
            Assert.Equal(0, Program.WaitForSingleObject(first, 0));
            // The same name opens the same event, now unsignalled, so a wait on either handle
            // times out with a non-zero result.
            IntPtr second = Program.CreateEvent(IntPtr.Zero, false, true, "Form1");
            Assert.NotEqual(0, Program.WaitForSingleObject(second, 0));
            Assert.NotEqual(0, Program.WaitForSingleObject(first, 0));

            pcSqlite.myFile.WriterPdaLog("run failed");
            // A log line ends in two spaces, the message and CRLF.
            Assert.EndsWith("  run failed\r\n", File.ReadAllText(Path.Combine(ExeDir, "ce_log.txt")));
        }

        [Fact]
        public void BarcodeEnginesOpenAndCloseFromTheWindow()
        {
            Open();
            Field("barcode=7");
            foreach (Module m in new[] { Module.Barcode_1D, Module.Barcode_2D, Module.Barcode_2D_S })
            {
                Click("btnOpen", m);
                Assert.Equal(m + "/Unknown", Slots());
                Assert.Contains("[CE]" + m, OpenModules());
                Find<Button>("btnScan").PerformClick();
                Assert.Equal("7", Typed());

                Click("btnClose", m);
                Assert.Equal("Unknown/Unknown", Slots());
                Assert.DoesNotContain(m.ToString(), OpenModules());
                // The module's index in this array, 0 to 2, is passed straight to
                // InputBarcode_Scan; once closed, it types nothing.
                function.InputBarcode_Scan(Array.IndexOf(new[] { Module.Barcode_1D, Module.Barcode_2D, Module.Barcode_2D_S }, m));
                Assert.Equal("", Typed());
            }
        }

        [Fact]
        public void RfidModulesOpenAndCloseFromTheWindow()
        {
            Open();
            Field("14443A=0400 0A0B0C0D 08", "15693=E0040100AABBCCDD", "uhf=3008AB12", "lfid=1234",
                "hitag=ABCD", "fdx=900 123", "em4450=0102", "hdx=156 77");
            Click("btnOpen", Module.RFID_14443A);
            Assert.Equal("Unknown/RFID_14443A", Slots());
            Assert.True(function.isRfidCon);
            Assert.Contains("[CE]RFID_14443A", OpenModules());
            Find<Button>("btnScan").PerformClick();
            // Only the middle group of the 14443A read is typed, one key per character.
            Assert.Equal("0,A,0,B,0,C,0,D", Typed());

            Click("btnOpen", Module.RFID_15693);   // switches: 14443A goes off, 15693 on
            Assert.Equal("Unknown/RFID_15693", Slots());
            Assert.Equal("[CE]RFID_15693\r\n", OpenModules());
            Find<Button>("btnScan").PerformClick();
            Assert.Equal("E,0,0,4,0,1,0,0,A,A,B,B,C,C,D,D", Typed());
            function.InputBarcode_Scan(4);
            Assert.Equal("", Typed());
            Click("btnOpen", Module.Barcode_1D);   // a barcode engine powers the RFID reader down
            Assert.Equal("Barcode_1D/RFID_15693", Slots());
            function.InputBarcode_Scan(5);
            Assert.Equal("", Typed());
            Click("btnClose", Module.Barcode_1D);
            Assert.Equal("[CE]RFID_15693\r\n", OpenModules());   // closing the engine keeps the reader's record

            // Animal and HDX reads are typed as the hex of each character's code, so "900 123"
            // becomes "900123" and then 0x39, 0x30, 0x30, 0x31, 0x32, 0x33. UHF letters carry
            // Shift, while Hitag letters do not.
            var expected = new[] {
                new { Module = Module.RFID_15693, Mode = Mode.ModeOff, Keys = "E,0,0,4,0,1,0,0,A,A,B,B,C,C,D,D" },
                new { Module = Module.RFID_UHF, Mode = Mode.ModeOff, Keys = "3,0,0,8,S+A,S+B,1,2" },
                new { Module = Module.RFID_LF, Mode = Mode.Mode125K_ID, Keys = "1,2,3,4" },
                new { Module = Module.RFID_LF, Mode = Mode.Mode125K_Hitag, Keys = "A,B,C,D" },
                new { Module = Module.RFID_LF, Mode = Mode.Mode125K_Animal, Keys = "3,9,3,0,3,0,3,1,3,2,3,3" },
                new { Module = Module.RFID_LF, Mode = Mode.Mode_LF_EM4405, Keys = "0,1,0,2" },
                new { Module = Module.RFID_LF, Mode = Mode.Mode_LF_HDX, Keys = "3,1,3,5,3,6,3,7,3,7" },
            };
            foreach (var c in expected)
            {
                Click("btnOpen", c.Module, c.Mode);
                Assert.Equal("Unknown/" + c.Module, Slots());
                Find<Button>("btnScan").PerformClick();
                Assert.Equal(c.Keys, Typed());
                Click("btnClose", c.Module);
                Assert.Equal("Unknown/Unknown", Slots());
                Assert.False(function.isRfidCon);
                // Calls InputBarcode_Scan with 6 for UHF, 3 for LF and 5 for the other modules.
                function.InputBarcode_Scan(c.Module == Module.RFID_UHF ? 6 : c.Module == Module.RFID_LF ? 3 : 5);
                Assert.Equal("", Typed());   // powered off: the reader answers no more
            }
        }

        [Fact]
        public void ScanKeyTypesTheReadWithTheConfiguredTextAndKeys()
        {
            Open();
            Config("[", "]", true, true);
            Field("barcode=Ab1");
            Click("btnOpen", Module.Barcode_1D);
            // Empties the recorded keys before the scan.
            Keys();
            ScanKey(false);
            // Keys 219 and 221 wrap the read, and Tab (9) and Enter (13) follow it. Releasing the
            // key types nothing more.
            Assert.Equal("219,S+A,B,1,221,9,13", Typed());
            ScanKey(true);
            Assert.Equal("", Typed());

            // With no read left in place, pressing the scan key types nothing.
            Field();
            ScanKey(false);
            Assert.Equal("", Typed());
        }

        [Fact]
        public void CapitalsAndSymbolsTypeTheirKeys()
        {
            Open();
            Field("barcode=Ab1");
            Click("btnOpen", Module.Barcode_1D);
            Keys();
            Find<Button>("btnScan").PerformClick();
            // A capital holds Shift (16) around its letter's down and up; lowercase letters and
            // digits send no Shift.
            Assert.Equal(new[] { "down 16", "down 65", "up 65", "up 16", "down 66", "up 66", "down 49", "up 49" }, Keys());

            Field("barcode=it's (x)-z");   // symbols: the apostrophe key, Shift+9/0, the minus key
            Find<Button>("btnScan").PerformClick();
            Assert.Equal("I,T,222,S,32,S+9,X,S+0,189,Z", Typed());

            Field("barcode=a@b:c_\"`");   // shifted symbols hold Shift; the grave accent has its own key
            Find<Button>("btnScan").PerformClick();
            Assert.Equal("A,S+2,B,S+186,C,S+189,S+222,192", Typed());
        }

        [Fact]
        public void StartedWithArgumentsTheWindowHidesItself()
        {
            Open("");
            // Reads the extended style (index -20) and tests the 0x04000000 bit: a form started
            // without an argument leaves it clear.
            Assert.Equal(0u, function.GetWindowLong(form.Handle, -20) & 0x04000000);
            form.Dispose();
            Open("1");
            // The bit is only checked after pending messages have been handled.
            Application.DoEvents();
            Assert.Equal(0x04000000u, function.GetWindowLong(form.Handle, -20) & 0x04000000);   // on the window itself
            // coredll's ShowWindow answers whether the window was visible: hidden, it is not
            Assert.Equal(0, typeof(function).GetMethod("ShowWindow", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { form.Handle, 0 }));
        }

        [Fact]
        public void OnC5050TheWindowIsScaled()
        {
            // The device type is cached in a static field, so it is reset to Unknown to make the
            // form detect the product type again from the registry.
            FieldInfo cached = typeof(ChangeControls_Size).GetField("pdaDeviceType", BindingFlags.NonPublic | BindingFlags.Static);
            Registry(@"ControlPanel\SystemVersion", "ProductType", "C55");
            cached.SetValue(null, ChangeControls_Size.PDADeviceType.Unknown);
            try
            {
                Open();
                Assert.Equal(Screen.PrimaryScreen.WorkingArea.Width, form.Width);
                // On this device type the close button sits at 168 pixels.
                Assert.Equal(84 * 2, Find<Button>("btnClose").Left);
            }
            finally
            {
                // Restores the registry value and clears the cache again, so later tests detect
                // the device anew.
                Registry(@"ControlPanel\SystemVersion", "ProductType", "C5");
                cached.SetValue(null, ChangeControls_Size.PDADeviceType.Unknown);
            }
        }
    }
}
