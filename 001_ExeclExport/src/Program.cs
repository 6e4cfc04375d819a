using System;
using System.Collections;
using System.Windows.Forms;

namespace ExeclExport
{
    static class Program
    {
        private static Hashtable mFileHashCode = new Hashtable();
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // The argument auto builds every .xls file in the startup folder without the form;
                // no arguments opens the form.
                if (args.Length > 0)
                {
                    if (args[0] == "auto")
                    {
                        System.Console.WriteLine("Start Auto Build");
                        initFileHashCode();

                        string curdir = System.Windows.Forms.Application.StartupPath;

                        string[] allfiles = System.IO.Directory.GetFileSystemEntries(curdir, "*.xls");
                        foreach (string fileName in allfiles)
                        {
                            System.Console.WriteLine(fileName);
                            if (checkHashCode(fileName))
                            {
                                ExcelData data = new ExcelData();
                                System.Console.WriteLine("Start Parse Excel:" + fileName);
                                data.Load(fileName);
                                // A sheet that could not be read, or is too short, is not exported,
                                // and is read again next time.
                                if (data.IsEmpty()) { mFileHashCode.Remove(fileName); continue; }
                                data.WriteDataXml();
                                data.BuildCode();
                                System.Console.WriteLine("Complete Parse Excel:" + fileName);
                            }
                        }
                        saveFileHashCode();
                    }
                }
                else
                {
                    Application.Run(new Form1());
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private static void saveFileHashCode()
        {
            string filename = System.Windows.Forms.Application.StartupPath + "\\CFG.check";
           
            // The file is rewritten from the table on each run, not appended to.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(filename, false, System.Text.Encoding.UTF8);
            IDictionaryEnumerator enumerator = mFileHashCode.GetEnumerator();
            while (enumerator.MoveNext())
            {
                writer.WriteLine(enumerator.Key.ToString()+":" + enumerator.Value.ToString());
            }
            writer.Close();
        }

        private static void initFileHashCode()
        {
            string filename = System.Windows.Forms.Application.StartupPath + "\\CFG.check";
            if (System.IO.File.Exists(filename))
            {
                System.IO.StreamReader reader = new System.IO.StreamReader(filename, System.Text.Encoding.UTF8);
               
                string line = string.Empty;
                line = reader.ReadLine();
                // Reading stops at the first empty line, so entries after a blank line are
                // dropped.
                while (line != null && line != string.Empty)
                {
                    // The last colon splits path from hash, because a full path holds a drive
                    // colon and the dashed hex hash holds none. A line with no colon, or whose
                    // only colon comes first, is skipped.
                    int separator = line.LastIndexOf(':');
                    string[] datas = separator > 0 ? new string[] { line.Substring(0, separator), line.Substring(separator + 1) } : null;
                    if (datas != null && datas.Length == 2)
                    {
                        // When a path appears twice, the first entry is kept.
                        if (!mFileHashCode.ContainsKey(datas[0]))
                        {
                            mFileHashCode.Add(datas[0], datas[1]);
                        }
                    }
                   
                    line = reader.ReadLine();
                }
                reader.Close();
            }
        }

        private static bool checkHashCode(string fileName)
        {
            System.IO.FileStream stream = System.IO.File.OpenRead(fileName);
           
            string fileHash = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(stream));
            stream.Close();
            // The new hash is stored before the export runs. It reaches the file only if the whole
            // run gets to saveFileHashCode; an exception anywhere skips the save.
            if (mFileHashCode.ContainsKey(fileName))
            {
                // Unchanged content returns false, so that file is not exported again.
                if (mFileHashCode[fileName].ToString() == fileHash)
                    return false;
                mFileHashCode[fileName] = fileHash;
            }
            else
            {
                mFileHashCode.Add(fileName, fileHash);
            }
            return true;
        }
    }
}
