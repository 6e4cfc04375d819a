/*
 * Merges several .proto files into one file per package. combine reads every listed file and
 * routes its lines into a CombineProtoInfo stored in m_dic under the key "<package>.proto", then
 * writes each entry into the tmpproto folder under the work directory. Lines that come before a
 * file's first package statement are held in a temporary info and merged into that package's info
 * once the name is known. m_dic survives between calls, so init must clear it before reuse.
 * getAllPackage returns that same dictionary, so callers can list the file names that were
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

public class CombineProto
{
    public void init()
    {
        m_dic.Clear();
    }

    public Dictionary<string, CombineProtoInfo> getAllPackage()
    {
        return m_dic;
    }

    /// <summary>
    /// All input files are read before any output is written, so a package spread over several
    /// files is written once with all of its content.
    /// </summary>
    public void combine(List<string> exportProtoList, ExportParam param)
    {
        foreach (string file in exportProtoList)
        {
            readProtoFile(file, param);
        }
        foreach (KeyValuePair<string, CombineProtoInfo> pair in m_dic)
        {
            combineToFile(pair.Value, pair.Key, param);
        }
    }

    private void readProtoFile(string fileName, ExportParam param)
    {
        try
        {
            if (!File.Exists(fileName)) return;

            // True until the first package line matches; after that each line goes straight into
            // the package's info.
            bool foundFirstPackage = true;
            CombineProtoInfo tmp = new CombineProtoInfo();
            StreamReader reader = new StreamReader(fileName, Encoding.UTF8);
            string strLine = reader.ReadLine();
            while (strLine != null)
            {
                if (string.IsNullOrEmpty(strLine))
                {
                    strLine = reader.ReadLine();
                    continue;
                }

                if (foundFirstPackage)
                {
                    Match match = Regex.Match(strLine, Exp.EXP_PACKAGE);
                    if (match.Success)
                    {
                        foundFirstPackage = false;
                        // A line "package game.login;" captures "game.login", which becomes the
                        // key "game.login.proto"; later files with the same package reuse that
                        // info.
                        CombineProtoInfo info = findProto(Convert.ToString(match.Groups[1]));
                        if (info == null) 
                        {
                            reader.Close();
                            return;
                        }
                        // Moves the imports and body lines seen before the package statement into
                        // the shared info, ahead of this file's remaining lines.
                        info.copyFrom(tmp);
                        tmp = info;
                    }
                    else
                    {
                        addLine(tmp, strLine);
                    }
                }
                else
                {
                    addLine(tmp, strLine);
                }
                strLine = reader.ReadLine();
            }
            reader.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }
    }

    /// <summary>
    /// Import paths are stored with their quotes and without duplicates; package lines are dropped
    /// because writeToFile writes a single package line itself.
    /// </summary>
    private void addLine(CombineProtoInfo proto, string strline)
    {
        Match m = Regex.Match(strline, Exp.EXP_IMPORT);
        if (m.Success)
        {
            proto.addImport(Convert.ToString(m.Groups[1]));
        }
        else
        {
            m = Regex.Match(strline, Exp.EXP_PACKAGE);
            if (!m.Success)
            {
                proto.addLine(strline);
            }
        }
    }

    private void combineToFile(CombineProtoInfo info, string toFile, ExportParam param)
    {
        System.IO.StreamWriter sw = null;
        try
        {
            // Writes to <workDir>\tmpproto, created on first use; a file of the same name is
            // overwritten.
            string dirname = Path.Combine(param.m_workDir, Exp.PROTO_TMP);
            bool bIsDir = Directory.Exists(dirname);
            if (!bIsDir)
            {
                Directory.CreateDirectory(dirname);
            }
            sw = new StreamWriter(Path.Combine(dirname, toFile), false, Encoding.UTF8);
            info.writeToFile(sw);
            sw.Close();
        }
        catch (Exception e)
        {
            if (sw != null)
            {
                sw.Close();
            }
            Console.WriteLine(e.ToString());
        }
    }

    private CombineProtoInfo findProto(string package)
    {
        CombineProtoInfo ret = null;
        string key = package + ".proto";
        if (m_dic.ContainsKey(key))
        {
            ret = m_dic[key];
        }
        else
        {
            ret = new CombineProtoInfo();
            ret.setPackage(package);
            m_dic.Add(key, ret);
        }
        return ret;
    }

    private Dictionary<string, CombineProtoInfo> m_dic = new Dictionary<string, CombineProtoInfo>();
}
