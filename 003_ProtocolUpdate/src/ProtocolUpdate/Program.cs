/*
 * Command-line entry point. With --js the whole run goes to ExportJs. Otherwise protoc.exe from
 * the executable's folder is run on each top-level .proto file there, producing C++ output, or Lua
 * output through a protoc-gen-lua plugin with --lua. For C++ runs, a hash of each file's text is
 * kept in proto.check so unchanged files are skipped next time. A file whose protoc run fails is
 * removed from that record so it is retried. Lua runs neither read nor write the record, so every
 * proto is compiled each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ProtocolUpdate
{
    class Program
    {
        /// <summary>
        /// Called with 1 (SW_SHOWNORMAL) to show the console window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow", CharSet = CharSet.Auto)]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        static void Main(string[] args)
        {
            bool bIsOutJS = false;
            bool bIsLua = false;
            bool bIsVs = false;
            bool bIsImport = false;
            if (args.Length > 0)
            {
                // Unknown arguments are ignored, and flags may come in any order and combine, but
                // --js overrides the rest.
                foreach (string arg in args)
                {
                    switch (arg)
                    {
                        case "--lua":
                            bIsLua = true;
                            break;
                        case "--vs":
                            bIsVs = true;
                            break;
                        case "--import":
                            bIsImport = true;
                            break;
                        case "--js":
                            bIsOutJS = true;
                            break;
                    }
                }
            }
            if (bIsOutJS)
            {
                new ExportJs().export();
                return;
            }
            Process cur = Process.GetCurrentProcess();
            Program.ShowWindow(cur.MainWindowHandle, 1);
            string curDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string protocPath = curDir + "\\protoc.exe";
            bool bIsExeFile = File.Exists(protocPath);
            if (!bIsExeFile) { Console.WriteLine("error: can't find " + protocPath); return; }

            Console.WriteLine("ProtocolUpdate: Start...");
            Hashtable checkcode = new Hashtable();
            string checkFile = curDir + "\\proto.check";
            if (File.Exists(checkFile) && !bIsLua)
            {
                StreamReader reader  = new StreamReader(checkFile, Encoding.UTF8);
                string strCheckCode = string.Empty;
                strCheckCode = reader.ReadLine();
                // Stops at the first empty line; malformed lines and repeated keys are skipped.
                while (strCheckCode != null && strCheckCode != string.Empty)
                {
                  string[] cc = strCheckCode.Split(':');
                  if (cc != null &&  cc.Length == 2 && !checkcode.ContainsKey(cc[0]))
                  {
                    checkcode.Add(cc[0], cc[1]);
                  }
                  strCheckCode = reader.ReadLine();
                }
                reader.Close();
            }

            IEnumerable<string> files = Directory.EnumerateFiles(curDir, "*.proto", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                StreamReader reader = new StreamReader(file, Encoding.UTF8);
                // The check code is the string hash of the whole file text; a stored value that
                // matches it means the file is skipped.
                string strCheckCode = reader.ReadToEnd().GetHashCode().ToString();
                reader.Close();
                string strKey = Path.GetFileNameWithoutExtension(file);
                // Keys are file names without extension, so a.proto is stored under "a".
                if (checkcode.ContainsKey(strKey) && checkcode[strKey].ToString() == strCheckCode)
                {
                  //没有修改过代码,拒绝导出
                  continue;
                }
                else if (checkcode.ContainsKey(strKey))
                {
                  checkcode[strKey] = strCheckCode;
                }
                else
                {
                  checkcode.Add(strKey, strCheckCode);
                }

                ProcessStartInfo processInfo = new ProcessStartInfo(protocPath);
                if (bIsLua)
                {
                    string fileArg = file;
                    // Without --vs only the bare file name is passed, and protoc finds it through
                    // --proto_path.
                    if (!bIsVs) fileArg = Path.GetFileName(fileArg);

                    // Lua output goes to luaprotocol beside the executable, created if missing.
                    if (!Directory.Exists(curDir + "\\luaprotocol")) Directory.CreateDirectory(curDir + "\\luaprotocol");
                    processInfo.Arguments = "--proto_path=\"" + curDir + "\" --lua_out=\"" + Path.Combine(curDir, "luaprotocol") + "\" --plugin=protoc-gen-lua=\"" + Path.Combine(curDir, "plugin", "protoc-gen-lua.bat") + "\" \"" + fileArg + "\"";
                }
                else
                {
                    if (!bIsImport)
                    {
                        processInfo.Arguments = "--proto_path=\"" + curDir + "\" --cpp_out=\"" + curDir + "\" \"" + file + "\"";
                    }
                    else
                    {
                        // --import adds <exe dir>\..\..\share\protocol as a second include path,
                        // so imported shared protos resolve.
                        string shareDir = Path.Combine(curDir, "..", "..", "share", "protocol");
                        processInfo.Arguments = "--proto_path=\"" + curDir + "\" --proto_path=\"" + shareDir + "\" --cpp_out=\"" + curDir + "\" \"" + file + "\"";
                    }
                }
                Console.WriteLine("ProtocolUpdate: " + strKey);
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.UseShellExecute = false;
                Process process = Process.Start(processInfo);
                // Files are compiled one after another; the next protoc starts only after this one
                // exits.
                process.WaitForExit();
                //protoc失败,不记录校验码,下次再导出
                if (process.ExitCode != 0) checkcode.Remove(strKey);
            }
            if (bIsLua == false)
            {
              StreamWriter fileCheck = new StreamWriter(checkFile, false, Encoding.UTF8);
              IDictionaryEnumerator entry = checkcode.GetEnumerator();
              while (entry.MoveNext())
              {
                  fileCheck.WriteLine(entry.Key.ToString() + ":" + entry.Value.ToString());
              }
              fileCheck.Close();
            }
            Console.WriteLine("ProtocolUpdate: End...");
        }
    }
}
