/*
 * Runs one export pass. export checks that protoc.exe is beside the executable and loads saved
 * check codes. It then takes its inputs from getExportList, or else from every top-level .proto
 * file in that folder. It calls exportData once per entry, counting entries whose m_res comes back
 * true, then saves the check codes and calls combine. Subclasses supply exportData, combine and
 * getExportList and set m_checkFile; the base versions do nothing or return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>
/// One mutable object passed through every step: m_fileName holds the current entry, m_res its
/// result, and m_fileList the export list handed to combine.
/// </summary>
public class ExportParam
{
  public string m_workDir;
  public string m_fileName;
  public bool m_res;
  public List<string> m_fileList;
}

public class ExportBase
{
    protected Hashtable m_checkcode = new Hashtable();
    public const string JS_CHECK = "protojs.check";
    protected string m_checkFile;

    public void export()
    {
        Process cur = Process.GetCurrentProcess();
        ProtocolUpdate.Program.ShowWindow(cur.MainWindowHandle, 1);
        string curDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        string protocPath = curDir + "\\protoc.exe";
        bool bIsExeFile = File.Exists(protocPath);
        if (!bIsExeFile) { Console.WriteLine("error: can't find " + protocPath); return; }

        Console.WriteLine("ProtocolUpdate: Start...");
        collectCheckCode();
        ExportParam param = new ExportParam();
        param.m_workDir = curDir;
        int iSum = 0;

        List<string> exportList = getExportList(param);
        IEnumerable<string> files = null;
        if (exportList != null && exportList.Count > 0)
        {
            files = exportList;
        }
        else
        {
            files = Directory.EnumerateFiles(curDir, "*.proto", SearchOption.TopDirectoryOnly);
        }
        foreach (string file in files)
        {
            param.m_fileName = file;
            // Reset before each call so that a file is never counted on the previous file's
            // result.
            param.m_res = false;
            exportData(param);
            if (param.m_res)
            {
                ++iSum;
            }
        }
        exit();
        // Null when there is no export list, in which case ExportJs.combine returns at once.
        param.m_fileList = exportList;
        combine(param);
        Console.WriteLine("ProtocolUpdate: End...");
        Console.WriteLine("共导出{0}个文件, 结果存放到目录jsprotocol中", iSum);
    }

    public virtual void exportData(ExportParam param)
    {

    }

    public virtual void combine(ExportParam param)
    {

    }

    public virtual List<string> getExportList(ExportParam param)
    {
        return null;
    }


    /// <summary>
    /// Reads "key:value" lines until the first empty line or the end of the file. Lines without
    /// exactly one colon and repeated keys are skipped, and a read error is swallowed, keeping
    /// whatever was already loaded.
    /// </summary>
    private void collectCheckCode()
    {
        if (!string.IsNullOrEmpty(m_checkFile))
        {
            try
            {
                StreamReader reader = new StreamReader(m_checkFile, Encoding.UTF8);
                string strCheckCode = string.Empty;
                strCheckCode = reader.ReadLine();
                while (strCheckCode != null && strCheckCode != string.Empty)
                {
                    string[] cc = strCheckCode.Split(':');
                    if (cc != null && cc.Length == 2 && !m_checkcode.ContainsKey(cc[0]))
                    {
                        m_checkcode.Add(cc[0], cc[1]);
                    }
                    strCheckCode = reader.ReadLine();
                }
                reader.Close();
            }
            catch (Exception)
            { }
        }
    }

    /// <summary>
    /// Overwrites m_checkFile with one "key:value" line per entry, in hashtable enumeration order.
    /// </summary>
    private void exit()
    {
        StreamWriter swCheck = new StreamWriter(m_checkFile, false, Encoding.UTF8);
        IDictionaryEnumerator entry = m_checkcode.GetEnumerator();
        while (entry.MoveNext())
        {
            swCheck.WriteLine(entry.Key.ToString() + ":" + entry.Value.ToString());
        }
        swCheck.Close();
    }
}
