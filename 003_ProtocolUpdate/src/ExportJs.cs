/*
 * Turns .proto files into CommonJS JavaScript and TypeScript declarations by running pbjs and pbts
 * through a cmd.exe shell, then joins the generated modules into proto_msg.js. Each export list
 * line has the form "<output>.js <proto files...>", and exportData handles one such line. combine
 * first merges every listed proto by package through CombineProto, then regenerates one .js per
 * package from tmpproto and concatenates them. During that join the shared header is written once,
 * each module's leading lines are dropped, and a repeated "$root.X = (function() {" block is
 * skipped with a brace counter, so each namespace is defined once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

public class ExportJs : ExportBase
{
  public const string JS_DIR = "\\jsprotocol\\";

  public const string EXPORT_LIST = "JsExportProtoList.txt";

  public const string EXP_ROOT    = @"^\$root\..+ = \(function\(\) \{$";

  public int m_state = 0;
  /// <summary>
  /// Holds every $root assignment line already written to the combined file, across all modules.
  /// </summary>
  private Dictionary<string, bool> m_dic = new Dictionary<string, bool>();

  private CMD m_genCMD = new CMD();
  /// <summary>
  /// Ensures the common header is written once per ExportJs instance, before the first module's
  /// content.
  /// </summary>
  private bool m_first = true;
  private CombineProto m_combineProto = new CombineProto();

  public ExportJs()
  {
    m_checkFile = JS_CHECK;
    m_combineProto.init();
  }

  public override void exportData(ExportParam param)
  {
    _exportData(param, null, null);
  }

  public override void combine(ExportParam param)
  {
    if (param.m_fileList == null)    return;

    List<string> protoList = new List<string>();
    foreach (string line in param.m_fileList)
    {
      // For "login.js login.proto common.proto" this adds "login.proto" and "common.proto"; the
      // first token is the output name and is dropped.
      string[] args = line.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 1; i < args.Length; ++i)
        protoList.Add(args[i]);
    }
    m_combineProto.combine(protoList, param);

    List<string> jsList = new List<string>();
    foreach (string package in m_combineProto.getAllPackage().Keys)
    {
      string filePure = Path.GetFileNameWithoutExtension(package);
      // Builds an entry such as "game.js game.proto", so _exportData reads the merged file from
      // tmpproto and writes jsprotocol\game.js.
      param.m_fileName = filePure + ".js " + package;
      _exportData(param, Exp.PROTO_TMP, null);
      jsList.Add(Path.Combine(param.m_workDir, Exp.JS_SUB_DIR, filePure + ".js"));
    }
    _combine(param, jsList);
  }

  public void _combine(ExportParam param, IEnumerable<string> filenames)
  {
    StreamWriter sw = genWriter(param, Exp.ALL_PROTO);
    if (sw != null)
    {
      foreach (string filename in filenames)
      {
        if (m_first)
        {
          m_first = false;
          writeStr(sw, "\"use strict\";");
          writeStr(sw, "let $protobuf = protobuf;");
          writeStr(sw, "var $Reader = $protobuf.Reader, $Writer = $protobuf.Writer, $util = $protobuf.util;");
          writeStr(sw, "var $root = $protobuf.roots[\"default\"] || ($protobuf.roots[\"default\"] = {});");
          writeStr(sw, "");
        }
        writeFile(sw, filename);
      }
      writeStr(sw, "");
      writeStr(sw, "module.exports = $root;");
      try
      {
        sw.Close();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.ToString());
      }
    }
  }

  public void _exportData(ExportParam param, string protoDir, string jsDir)
  {
    // Needs an output name and at least one proto; a line with fewer tokens returns without
    // running anything.
    string[] args = param.m_fileName.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
    if (args.Length < 2)    return;

    string fileName = args[0];
    string protoName = "";
    // Rejoined with trailing spaces so that several proto files reach pbjs in one command.
    for (int i = 1; i < args.Length; ++i)
      protoName = protoName + args[i] + " ";
    Console.WriteLine("export " + protoName);

    string dirname = Path.Combine(param.m_workDir, string.IsNullOrEmpty(jsDir) ? Exp.JS_SUB_DIR : jsDir);
    bool bIsDir = Directory.Exists(dirname);
    if (!bIsDir)
    {
      Directory.CreateDirectory(dirname);
    }

    // For "a.js a.proto" with no folders given, this yields "pbjs -t static-module -w commonjs
    // ./a.proto  > ./jsprotocol/a.js".
    string commandStr = string.Format("pbjs -t static-module -w commonjs ./{0} > ./{1}/{2}", string.IsNullOrEmpty(protoDir) ? protoName : protoDir + "/" + protoName, string.IsNullOrEmpty(jsDir) ? Exp.JS_SUB_DIR : jsDir, fileName);
    m_genCMD.execBat(commandStr);
    //修改文件内容
    param.m_res = changeContent(fileName, dirname);

    //产生.d.ts
    string filePure = Path.GetFileNameWithoutExtension(fileName);
    // pbts reads the .js file that changeContent just rewrote, so it must run after that step.
    commandStr = string.Format("pbts -t -o {0} {1}", (string.IsNullOrEmpty(jsDir) ? Exp.JS_SUB_DIR : jsDir) + "/" + filePure + ".d.ts", (string.IsNullOrEmpty(jsDir) ? Exp.JS_SUB_DIR : jsDir) + "/" + fileName);
    m_genCMD.execBat(commandStr);
  }

  /// <summary>
  /// Replaces the fourth line (index 3) of the generated file with "let $protobuf = protobuf;" and
  /// rewrites the file in place. Returns false for an empty file or any I/O error.
  /// </summary>
  private bool changeContent(string filename, string dirname)
  {
    try
    {
      string path = Path.Combine(dirname, filename);
      string[] lines  = File.ReadAllLines(path, Encoding.UTF8);

      StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8);
      for (int i = 0; i < lines.Length; ++i)
      {
        if (i == 3)
        {
          writer.WriteLine("let $protobuf = protobuf;");
        }
        else
        {
          writer.WriteLine(lines[i]);
        }
      }
      writer.Close();
      //pbjs失败时重定向只留下空文件
      return lines.Length > 0;
    }
    catch (Exception e)
    {
        Console.WriteLine(e.ToString());
    }
    return false;
  }

  public override List<string> getExportList(ExportParam param)
  {
    // A relative path, so it is resolved against the current directory, not m_workDir.
    if (!File.Exists(EXPORT_LIST))
    {
        return null;
    }

    List<string> exportList = null;
    try
    {
        exportList = new List<string>();
        StreamReader reader = new StreamReader(EXPORT_LIST, Encoding.UTF8);
        string strLine = string.Empty;
        strLine = reader.ReadLine();
        while (strLine != null)
        {
            exportList.Add(strLine);
            strLine = reader.ReadLine();
        }
        reader.Close();
    }
    catch (Exception e)
    {
        Console.WriteLine(e.ToString());
    }
    return exportList;
  }

  /// <summary>
  /// Opens &lt;workDir&gt;\jsprotocol\&lt;fileName&gt; for overwrite; on failure it returns null
  /// and _combine writes nothing.
  /// </summary>
  private StreamWriter genWriter(ExportParam param, string fileName)
  {
    try
    {
        StreamWriter sw = new StreamWriter(param.m_workDir + JS_DIR + fileName, false, Encoding.UTF8);
        return sw;
    }
    catch (Exception e)
    {
        Console.WriteLine(e.ToString());
    }
    return null;
  }

  /// <summary>
  /// Empty strings are skipped, so writeStr(sw, "") adds no blank line.
  /// </summary>
  private void writeStr(StreamWriter sw, string str)
  {
    if (!string.IsNullOrEmpty(str))
    {
        sw.WriteLine(str);
    }
  }

  /// <summary>
  /// The read at the top of the loop discards the first line, and the next ten lines are counted
  /// off before writeState sees anything, so the module's own header is left out. "module.exports =
  /// $root;" lines are dropped.
  /// </summary>
  private void writeFile(StreamWriter sw, string fileName)
  {
    try
    {
        //每次进入,置为开始状态
        m_state = 0;//开始状态
        StreamReader reader = new StreamReader(fileName, Encoding.UTF8);
        string strLine = string.Empty;
        int i = 1;
        strLine = reader.ReadLine();
        while (strLine != null)
        {
            strLine = reader.ReadLine();
            if (strLine == "module.exports = $root;")
            {
                //废弃
                continue;
            }
            if (i > 10)
            {
                writeState(sw, strLine);
            }
            else
            {
                ++i;
            }
        }
        reader.Close();
    }
    catch (Exception e)
    {
        Console.WriteLine(e.ToString());
    }
  }

  //写入状态切换
  private void writeState(StreamWriter sw, string strline)
  {
    // State 0 copies lines, except for a repeated $root assignment. If that line's braces do not
    // balance, state 1 drops lines until the brace depth returns to zero.
    switch (m_state)
    {
      case 0://开始状态
        {
          if (!string.IsNullOrEmpty(strline))
          {
            Match mC  = Regex.Match(strline, EXP_ROOT);
            if (mC.Success)
            {
              if (!m_dic.ContainsKey(strline))
              {
                m_dic.Add(strline, true);
                writeStr(sw, strline);
              }
              else if (!runMatch(strline))
              {
                m_state = 1;
              }
            }
            else
            {
              writeStr(sw, strline);
            }
          }
        }
        break;
      case 1://全局结构体,跳过空的函数集合,如果不跳过,会有异常
        {
          if (runMatch(strline))
          {
            m_state = 0;
          }
        }
        break;
    }
  }

  //{写入需要注释，会有}这种符号
  private bool runMatch(string strline)
  {
    // Keeps a running brace depth in m_braceStack across calls. For example, "$root.a =
    // (function() {" leaves depth 1 and returns false, and a later "})();" pops back to 0 and
    // returns true.
    for (int i = 0; i < strline.Length; ++i)
    {
      if (strline[i] == '{')
      {
        m_braceStack.Push('{');
      }
      else if (strline[i] == '}')
      {
        m_braceStack.Pop();
      }
    }

    return m_braceStack.Count == 0;
  }

  private Stack<char> m_braceStack = new Stack<char>();
}
