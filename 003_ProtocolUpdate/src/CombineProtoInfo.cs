/*
 * Collects one package's content: an import list without duplicates, the package name and body
 * lines. These are written back as import lines first, then the package line, then the body in the
 * order it was added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

public class CombineProtoInfo
{
    List<string> m_importList = new List<string>();
    StringBuilder m_builder = new StringBuilder();
    private string m_package;

    public void setPackage(string pakName)
    {
        m_package = pakName;
    }

    public void addImport(string strImport)
    {
        if (!m_importList.Contains(strImport))
        {
            m_importList.Add(strImport);
        }
    }

    public void addLine(string strLine)
    {
        m_builder.AppendLine(strLine);
    }

    public void writeToFile(System.IO.StreamWriter sw)
    {
        foreach (string import in m_importList)
        {
            sw.WriteLine("import " + import + ";");
        }
        sw.WriteLine("package " + m_package + ";");
        sw.WriteLine(m_builder.ToString());
    }

    /// <summary>
    /// Appends the other info's body after the current body and adds only the imports not already
    /// present.
    /// </summary>
    public void copyFrom(CombineProtoInfo other)
    {
        foreach (string import in other.m_importList)
        {
            addImport(import);
        }
        m_builder.AppendLine(other.m_builder.ToString());
    }
}
