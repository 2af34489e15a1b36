using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Module = WincePda.function.Module;

namespace pcSqlite {
    public class myFile {
        private static string module_path = myFile.getCurPath() + "\\OpenModule.txt";

        /// <summary>
        /// 取得程序运行路径
        /// </summary>
        /// <returns>运行路径</returns>
        public static string getCurPath () {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="data">数据</param>
        /// <param name="append">是否追加</param>
        public static void WriterFile (string path, string data, bool append) {
            // Any I/O error is swallowed, so a failed write leaves no trace.
            try {
                
                StreamWriter file = new StreamWriter(path, append);
                file.Write(data);
                file.Close();
            } catch (Exception) {
                
            }
        }
        /// <summary>
        /// 记录CE日志
        /// </summary>
        public static void WriterPdaLog (string log) {
            string path = getCurPath() + "\\ce_log.txt";
            string _log = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + log + "\r\n";
            WriterFile(path, _log, true);
        }

        /// <summary>
        /// 记录已打开过的模块
        /// </summary>
        public static void WriteOpenModule (Module m) {
            // One record per line; the read and delete methods look at every line.
            string _log = "[CE]" + m.ToString() + "\r\n";
            WriterFile(myFile.module_path, _log, true);
        }
        /// <summary>
        /// 读取模块是否已打开过，
        /// </summary>
        public static bool ReadOpenModule (Module m) {
            if (File.Exists(myFile.module_path)) {
                StreamReader reader = new StreamReader(myFile.module_path);
                while (!reader.EndOfStream) {
                    string _log = reader.ReadLine();
                    // True only if a line contains both "AppCenter" and the module name.
                    if (_log.Contains("AppCenter") && _log.Contains(m.ToString())) {
                        reader.Close();
                        return true;
                    }
                }
                reader.Close();
            }
            return false;
        }
        /// <summary>
        /// 删除记录
        /// </summary>
        public static void DeleteOpenModule (Module m) {
            if (File.Exists(module_path)) {
                System.Text.StringBuilder txt = new System.Text.StringBuilder();
                StreamReader reader = new StreamReader(myFile.module_path);
                // Every line is read, and the file is then overwritten with the kept lines.
                while (!reader.EndOfStream) {
                    string _log = reader.ReadLine();
                    if (m == Module.ALL) {//删除所有模块运行记录
                        // With ALL, the line survives only if it contains no "CE" at all.
                        if (!_log.Contains("CE"))//【表示非本软件写入的记录】
                            txt.Append(_log + "\r\n");
                    } else {//删除某个模块运行记录
                        // A line mentioning both "CE" and the module name is dropped whole; any
                        // other line is kept.
                        if (!(_log.Contains("CE") && _log.Contains(m.ToString())))
                            txt.Append(_log + "\r\n");
                    }

                }
                reader.Close();
                WriterFile(module_path, txt.ToString(), false);
            }
        }





    }

}
