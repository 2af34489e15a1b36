/*
 * Simulates key presses through keybd_event. SendKey sends a down event and then an up event for
 * the same virtual key, and the up event always has KEYEVENTF_KEYUP added to the caller's flags.
 */
using System;
using System.Runtime.InteropServices;

namespace WincePda
{
    /// <summary>
    /// 模拟键盘输入(coredll.dll keybd_event)
    /// </summary>
    public class Keyboard
    {
        [DllImport("coredll.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        private const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// 按键输出时的dwFlags，0为普通按键
        /// </summary>
        public static uint output = 0;

        /// <summary>
        /// 按下并放开一个键
        /// </summary>
        /// <param name="key">虚拟键码</param>
        /// <param name="flags">dwFlags</param>
        public static void SendKey(byte key, uint flags)
        {
            // No delay is put between the two events.
            SendKey_Down(key, flags);
            SendKey_UP(key, flags);
        }

        /// <summary>
        /// 按下一个键
        /// </summary>
        public static void SendKey_Down(byte key, uint flags)
        {
            keybd_event(key, 0, flags, 0);
        }

        /// <summary>
        /// 放开一个键
        /// </summary>
        public static void SendKey_UP(byte key, uint flags)
        {
            keybd_event(key, 0, flags | KEYEVENTF_KEYUP, 0);
        }
    }
}
