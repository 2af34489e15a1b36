/*
 * Keeps a configuration XML file in one static XmlDocument. GetRootNode loads the first existing
 * file, checking the application folder before two fixed Flash Disk paths, and returns its root.
 * AddXmlNode appends an Item holding Text, path and imageIndex children and saves the whole
 * document back to the chosen file. When no file exists, AddXmlNode points fileName at the
 * application folder, writes a new Root document and loads it.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Text;
using PDA_Common;
using pcSqlite;


namespace WincePda
{
    public class clsXMl
	{
		/// <summary>
		/// Reloaded from disk on each GetRootNode call, which replaces any unsaved changes.
		/// AddXmlNode saves straight after appending, so its node survives the next load.
		/// </summary>
		private static XmlDocument xmlDoc = new XmlDocument();//显示XML文档的所有节点。

		/// <summary>
		/// Set only when a file is found or created, so it keeps its last value when later checks
		/// find nothing.
		/// </summary>
		public static string fileName = string.Empty;
        public static string fileNameEN_old = @"Flash Disk\测试程序\Config_CN.xml";
        public static string fileNameEN_old_en = @"Flash Disk\AppCenter\Config_CN.xml";


        public static string fileNameEN = myFile.getCurPath() + @"\Config_CN.xml";

        public static bool YuYan_isEnglish = false;

        /// <summary>
        /// 返回根节点
        /// </summary>
        /// <returns></returns>
        public static XmlNode GetRootNode()
        {

            if (File.Exists(fileNameEN))
            {
                fileName = fileNameEN;
            }
            else if (File.Exists(fileNameEN_old_en))
            {
                fileName = fileNameEN_old_en;
                }
            else if (File.Exists(fileNameEN_old))
            {
                fileName = fileNameEN_old;
            }

            // Returns null when none of the files exist. AddXmlNode then creates the file in the
            // application folder.
            if (fileName == string.Empty)
                return null;
            // With no resolver, loading does not fetch external resources such as a DTD.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(fileName);

            //从XML文件中取出根节点
            XmlNode rootNode = xmlDoc.DocumentElement;
            return rootNode;

        }

        /// <summary>
        /// 保存到XML文件
        /// </summary>
        public static void xmlSave()
        {
            xmlDoc.Save(fileName);
        }



        /// <summary>
        /// 新建XML文件
        /// </summary>
        /// <param name="pda_type">PDA类型</param>
        public static void CreateXmlConfigFile(string pda_type)
        {
            // Overwrites any file at fileName with a Root element holding a single pda element
            // whose text is pda_type; an empty pda_type leaves that element empty.
            XmlTextWriter textWriter = new XmlTextWriter(fileName, Encoding.UTF8);
            textWriter.Formatting = Formatting.Indented;

            //XML开始
            textWriter.WriteStartDocument();
            textWriter.WriteStartElement("Root");

            //内容
            textWriter.WriteStartElement("pda");
            textWriter.WriteString(pda_type);
            textWriter.WriteEndElement();

            //Root结束
            textWriter.WriteEndElement();

            textWriter.Close();
            textWriter = null;

            GC.Collect();
        }


        /// <summary>
        /// 在XMl中添加节点
        /// </summary>
        /// <param name="name">功能名称</param>
        /// <param name="path">功能路径</param>
        /// <param name="imageIndex">图片索引</param>
        public static void AddXmlNode(string name, string path, int imageIndex)
        {

            XmlNode rootNode = GetRootNode();
            if (rootNode == null)
            {
                fileName = fileNameEN;
                CreateXmlConfigFile(string.Empty);
                rootNode = GetRootNode();
            }

            //创建子节点
            XmlElement childElement = xmlDoc.CreateElement("Item");

            //子节点中的子节点
            XmlElement childTextNode = xmlDoc.CreateElement("Text");
            childTextNode.InnerText = name;
            childElement.AppendChild(childTextNode);

            childTextNode = xmlDoc.CreateElement("path");
            childTextNode.InnerText = path;
            childElement.AppendChild(childTextNode);

            childTextNode = xmlDoc.CreateElement("imageIndex");
            childTextNode.InnerText = imageIndex.ToString();
            childElement.AppendChild(childTextNode);

            //把子节点的数据追加到父节点的下面
            rootNode.AppendChild(childElement);
            xmlSave();
        }
	}
}
