/*
 * Reads single values from the configuration root that clsXMl.GetRootNode returns, plays the
 * success beep, and switches every soft-decoded barcode symbology on or off together. The Tab and
 * Enter flags call GetXMLData on every access, so a changed configuration shows on the next read.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace WincePda
{
    /// <summary>
    /// 公共方法：读取配置文件(Config_CN.xml)、扫描提示音、软解条码类型设置
    /// </summary>
    public class CommonClass
    {
        [DllImport("coredll.dll")]
        private static extern bool MessageBeep(uint uType);

        private const uint MB_OK = 0;

        /// <summary>
        /// 软解条码类型的个数，每种类型占参数中的一个字节(1开，0关)
        /// </summary>
        private const int BarcodeTypeCount = 32;

        /// <summary>
        /// 读取配置文件中指定节点的内容，节点或文件不存在时返回""
        /// </summary>
        /// <param name="name">节点名称</param>
        /// <returns>节点内容</returns>
        public static string GetXMLData(string name)
        {
            // A missing root and a missing node both give "", so an absent flag node reads as
            // false, as does any text other than "1".
            XmlNode rootNode = clsXMl.GetRootNode();
            if (rootNode == null) return "";
            XmlNode node = rootNode.SelectSingleNode(name);
            if (node == null) return "";
            return node.InnerText;
        }

        /// <summary>
        /// 数据後是否加入Tab键(配置文件Tab为1)
        /// </summary>
        public static bool flagTab
        {
            get { return GetXMLData("Tab") == "1"; }
        }

        /// <summary>
        /// 数据後是否加入Enter键(配置文件Enter为1)
        /// </summary>
        public static bool flagEnter
        {
            get { return GetXMLData("Enter") == "1"; }
        }

        /// <summary>
        /// 读取成功後播放提示音
        /// </summary>
        public static void PlaySound()
        {
            MessageBeep(MB_OK);
        }

        /// <summary>
        /// 设置软解条码类型的开关：function.isAllEnable为true时全部打开，否则全部关闭
        /// </summary>
        /// <returns>成功返回true,否则false</returns>
        public static bool SetBarcodeType()
        {
            // All 32 bytes get the same value from function.isAllEnable; there is no per-symbology
            // choice here.
            byte[] parameter = new byte[BarcodeTypeCount];
            for (int i = 0; i < parameter.Length; i++)
            {
                parameter[i] = (byte)(function.isAllEnable ? 1 : 0);
            }
            return Chinese.barcode_2D_soft.Barcode_Soft.SoftDecoding_BarcodeType_OnOff(parameter, parameter.Length);
        }
    }
}
