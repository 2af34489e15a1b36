/*
 * Runs the application as a single instance. A named auto-reset event is created already
 * signalled. The first process's zero-timeout wait takes that signal, and the process goes on to
 * run Form1. A later process opens the same event and finds it unsignalled, so it shows a message
 * and brings the running window forward. If startup throws, the exception message is written to
 * the log and the application exits.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PDA_Common;
using WincePda;
using WincePda.Chinese.LF_125K;

namespace CeAssistant
{
	static class Program
	{
        [DllImport("CameraAPI.dll")]
        private static extern void FreeCamera();
        [DllImport("coredll.dll")]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, [MarshalAs(UnmanagedType.Bool)] bool bManualReset, [MarshalAs(UnmanagedType.Bool)] bool bInitialState, [MarshalAs(UnmanagedType.LPWStr)] string lpName);
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr Handle, int Wait);
        [System.Runtime.InteropServices.DllImport("coredll.Dll")]
        public static extern void SetForegroundWindow(IntPtr hwnd);
        [DllImport("coredll.dll")]
        public static extern IntPtr FindWindow([MarshalAs(UnmanagedType.LPWStr)] string lpClassName, [MarshalAs(UnmanagedType.LPWStr)] string lpWindowName);

		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		[MTAThread]
		static void Main(string[] args)
		{

            string v = "";
			// 要加的代码，接受命令行的参数
			if (args.Length > 0)
			{
				// Only the count of arguments is passed on, as text. Two arguments give "2"; none
				// leaves the empty string.
				v = args.Length.ToString();
			}

			// 中止
			IntPtr h = CreateEvent(IntPtr.Zero, false, true, "Form1");		//创建窗口（通讯类调用的对象名），看看有没有重复窗口。
            if (WaitForSingleObject(h, 0) != 0)									//判断当前窗口是否已经创建（发一次的信号会结束）
			{
                MessageBox.Show(WincePda.function.isEnglish() ? "Has been opened" : "重复打开");
                // Brings the running copy's window to the front.
                SetForegroundWindow(FindWindow(null, "CeAssistant"));
			}
            else
            {
				try
				{
                    WincePda.function.GetPDAType();

                    Application.Run(new Form1(v));						//Form1唯一一次出现
				}
				catch (Exception ex)
				{
					pcSqlite.myFile.WriterPdaLog(ex.Message);
					Application.Exit();
				}
				finally
				{
				}

            }
		}
	}
}
