using System;
using System.IO;
using System.Linq;
using WincePda;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CeAssistant.Tests
{
    /// <summary>
    /// The handheld as the tests see it: the stand-ins' field file, key log and registry, and the
    /// config file beside the exe. Each test starts with an empty field, no keys and no modules.
    /// </summary>
    public abstract class Device : IDisposable
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "ce_tests_" + System.Diagnostics.Process.GetCurrentProcess().Id);
        protected static readonly string FieldFile = Path.Combine(Root, "field.txt");
        protected static readonly string KeyLog = Path.Combine(Root, "keys.txt");
        protected static readonly string ExeDir = pcSqlite.myFile.getCurPath();

        static Device()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("CE_FIELD", FieldFile);
            Environment.SetEnvironmentVariable("CE_KEYLOG", KeyLog);
            Environment.SetEnvironmentVariable("CE_EVENT_DIR", Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        protected Device()
        {
            function.free_Barcode_moduleOff(function.list_CE[0], 0);
            function.free_RFID_module_Off(function.list_CE[1], 0);
            function.function_rfidmode = function.FunctionRFIDMode.ModeOff;
            File.Delete(Path.Combine(ExeDir, "OpenModule.txt"));
            Field();
            Config("", "", false, false);
            File.Delete(KeyLog);
        }

        public virtual void Dispose()
        {
            function.free_Barcode_moduleOff(function.list_CE[0], 0);
            function.free_RFID_module_Off(function.list_CE[1], 0);
        }

        /// <summary>Puts tags and barcodes in front of the reader: "kind=value" lines.</summary>
        protected static void Field(params string[] lines)
        {
            File.WriteAllText(FieldFile, string.Join("\n", lines) + "\n");
        }

        protected static void Config(string before, string after, bool tab, bool enter)
        {
            File.WriteAllText(Path.Combine(ExeDir, "Config_CN.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Root><pda>C5000</pda><Before>" + before + "</Before><After>" + after +
                "</After><Tab>" + (tab ? 1 : 0) + "</Tab><Enter>" + (enter ? 1 : 0) + "</Enter></Root>\n");
        }

        /// <summary>The key events typed since the last call, e.g. "down 16", "up 16".</summary>
        protected static string[] Keys()
        {
            string[] keys = File.Exists(KeyLog) ? File.ReadAllLines(KeyLog) : new string[0];
            File.Delete(KeyLog);
            return keys;
        }

        /// <summary>The keys pressed since the last call, as "S+A" for Shift held, else the code.</summary>
        protected static string Typed()
        {
            var typed = new System.Collections.Generic.List<string>();
            bool shift = false;
            foreach (string line in Keys())
            {
                string[] p = line.Split(' ');
                int vk = int.Parse(p[1]);
                if (vk == 0x10) { shift = p[0] == "down"; continue; }
                if (p[0] != "down") continue;
                string key = vk >= 0x30 && vk <= 0x5a ? ((char)vk).ToString() : vk.ToString();
                typed.Add(shift ? "S+" + key : key);
            }
            return string.Join(",", typed);
        }

        protected static void Registry(string key, string name, object value)
        {
            Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + key, name, value);
        }

        protected static string OpenModules()
        {
            string path = Path.Combine(ExeDir, "OpenModule.txt");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }
}
