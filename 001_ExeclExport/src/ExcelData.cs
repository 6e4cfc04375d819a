/*
 * Loads the first worksheet of an Excel file and turns it into config outputs. LoadExcel reads the
 * sheet as raw rows through OLE DB. ParseColumns builds a typed column-definition table from the
 * header rows: row 0 holds names, row 1 captions and row 2 types. ParseData copies the data rows
 * from row 4 onward into a second, all-string table. BuildCode feeds the definition table to the
 * client, server and Lua generators, WriteDataXml writes XML and then TypeScript, and
 * WriteDataJson writes a JavaScript variant. Load has to succeed before any of these, as it sets
 * the output paths and both tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace ExeclExport
{
    class ExcelData
    {
        const int ColumnNameIndex = 0; //列名称索引
        const int ColumnCaptionIndex = 1; //描述索引
        const int ColumnTypeIndex = 2; //字段类型索引
        const int ColumnParamIndex = 3; //参数索引
        const int ColumnDataIndex = 4; //数据起始索引
        /// <summary>
        /// Output folders, set by Load under the working directory with a trailing backslash; the
        /// writers append file names directly.
        /// </summary>
        string XmlPath = "";
        string ClientCodePath = "";
        string ServerCodePath = "";
        string LuaCodePath = "";
        string m_jsonPath = "";

        /// <summary>
        /// Appended after the data object, inside the class; both writers close the class brace
        /// after it, and WriteDataJson drops the TypeScript types.
        /// </summary>
        const string CODE_TEMPLATE = @"
    static getData(key: any): any {
        if (key == null || key == undefined)
            return null;
        return this.data[key];
    }

    static getAllData(): any {
        return this.data;
    }
";

        /// <summary>
        /// mData holds the data rows with every column typed string; mColumnDefine has the same
        /// columns with their declared types and no rows. Both leave out KEY_VALUE and stop at the
        /// same header column, so jsonWriteValue can look up a column's type by its mData position.
        /// </summary>
        DataTable mData = new DataTable();
        DataTable mColumnDefine = new DataTable();
        /// <summary>
        /// Stays true until a Load gets past its row check; ClearUp sets it back to true.
        /// </summary>
        bool mIsEmpty = true;
        /// <summary>
        /// mIsKeyValue is set by a KEY_VALUE header column, and mIsList by a LIST&lt;INT&gt; type
        /// on column 0; both go to the server generator.
        /// </summary>
        bool mIsKeyValue = false;
        bool mIsList = false;


        public ExcelData()
        {

        }

        public bool IsEmpty()
        {
            return mIsEmpty;
        }

        public void BuildCode() //生成代码
        {
            // Each generator gets its own new BuildCPlusPlusCode writer; only the Lua generator
            // also receives the data rows.
            BuildClientCFGLoadCode buildClientCFG = new BuildClientCFGLoadCode(mColumnDefine, new BuildCPlusPlusCode());
            buildClientCFG.BuildCode();
            buildClientCFG.SaveCode(ClientCodePath);

            BuildServerCFGLoadCode buildServerCFG = new BuildServerCFGLoadCode(mColumnDefine, new BuildCPlusPlusCode(), mIsKeyValue, mIsList);
            buildServerCFG.BuildCode();
            buildServerCFG.SaveCode(ServerCodePath);

            BuildLuaCFGLoadCode buildLuaCFG = new BuildLuaCFGLoadCode(mColumnDefine, mData);
            buildLuaCFG.BuildCode();
            buildLuaCFG.SaveCode(LuaCodePath);
        }

        /// <summary>
        /// Writes a Root element with one Data element per row and one attribute per column holding
        /// the cell text, e.g. &lt;Data Id="1" Name="a" /&gt;. This is the layout the generated
        /// server Load walks.
        /// </summary>
        public void WriteDataXml() //输出Xml数据
        {

            Directory.CreateDirectory(XmlPath);
            string filepath = XmlPath + mData.TableName + ".xml";
            System.Xml.XmlWriterSettings xSettings = new System.Xml.XmlWriterSettings();
            xSettings.Indent = true;
            xSettings.IndentChars = "\t";
            xSettings.Encoding = System.Text.Encoding.UTF8;

            System.Xml.XmlWriter xWriter = System.Xml.XmlWriter.Create(filepath, xSettings);
            xWriter.WriteStartDocument();
            xWriter.WriteStartElement("Root");

            foreach (DataRow item in mData.Rows)
            {
                xWriter.WriteStartElement("Data");
                foreach (DataColumn column in mData.Columns)
                {
                    xWriter.WriteAttributeString(column.ColumnName, item[column.ColumnName].ToString());
                }
                xWriter.WriteEndElement();
            }

            xWriter.WriteEndElement();
            xWriter.WriteEndDocument();
            xWriter.Flush();
            xWriter.Close();

            // The XML export always produces the TypeScript file as well; WriteDataJson runs only
            // when called separately.
            WriteDataJsonTS();
        }

        /// <summary>
        /// Builds a JavaScript class whose static data is an object keyed by each row's
        /// first-column text, each value holding every column typed by jsonWriteValue. The file is
        /// the caption line, the class with its data, the caption line again, then the template and
        /// the closing brace. Rows with the same first-column text produce repeated property names,
        /// and the later one wins when the object literal is evaluated.
        /// </summary>
        public void WriteDataJson() //输出Json数据
        {
            bool isCatch = false;
            Directory.CreateDirectory(m_jsonPath);
            string filepath = m_jsonPath + mData.TableName + ".js";

            StringWriter strWriter = new StringWriter();
            // For table Item this gives "var Item_Data = class {".
            strWriter.WriteLine("var {0} = class {1}", mData.TableName + "_Data", "{");
            strWriter.WriteLine("  static data =");
            Newtonsoft.Json.JsonWriter writer = new Newtonsoft.Json.JsonTextWriter(strWriter);
            writer.WriteStartObject();

            foreach (DataRow item in mData.Rows)
            {
                DataColumn firstColumn = mData.Columns[0];
                writer.WritePropertyName(item[firstColumn.ColumnName].ToString());
                writer.WriteStartObject();
                for (int i = 0; i < mData.Columns.Count; ++i)
                {
                    try
                    {
                        DataColumn column = mData.Columns[i];
                        writer.WritePropertyName(column.ColumnName);
                        jsonWriteValue(writer, i, item[column.ColumnName].ToString());
                    }
                    catch (Exception e)
                    {
                        // Only the first conversion error is shown, to avoid one dialog per bad
                        // cell. A failed cell is null, or a list keeps the values before it.
                        if (writer.WriteState == Newtonsoft.Json.WriteState.Array) writer.WriteEndArray();
                        else writer.WriteNull();
                        // isCatch is per call, so each export shows at most one conversion dialog.
                        if (!isCatch)
                        {
                            string strError = string.Format("{0}, 检测表{1}, 列{2}", e.ToString(), mData.TableName, mData.Columns[i].ColumnName);
                            MessageBox.Show(strError);
                            isCatch = true;
                        }
                    } 
                }
                writer.WriteEndObject();
                strWriter.Write("\n");
                strWriter.Write("\n");
            }

            writer.WriteEndObject();
            writer.Flush();

            try
            {
                // Caption line such as "// Id:id, Atk:attack"; Remove drops the trailing ", " left
                // after the last column.
                StringBuilder builder = new StringBuilder();
                builder.Append("// ");
                for (int i = 0; i < mData.Columns.Count; ++i)
                {
                    DataColumn column = mData.Columns[i];
                    builder.Append(column.ColumnName);
                    builder.Append(":");
                    builder.Append(column.Caption);
                    builder.Append(", ");
                }
                builder.Remove(builder.Length - 2, 2);
                builder.Append("\n");
                builder.Append("\n");

                // WriteAllText replaces any earlier file, and the remaining parts are appended in
                // order.
                File.WriteAllText(filepath, builder.ToString(), Encoding.UTF8);
                string head = strWriter.GetStringBuilder().ToString();
                File.AppendAllText(filepath, head, Encoding.UTF8);
                File.AppendAllText(filepath, builder.ToString(), Encoding.UTF8);
                // For example, "static getData(key: any): any {" becomes "static getData(key) {".
                string code = CODE_TEMPLATE.Replace(": any", "") + "\n}";
                File.AppendAllText(filepath, code, Encoding.UTF8);

            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Same layout as WriteDataJson, but as a default-exported TypeScript class named after the
        /// table, with private static data and the template's type annotations kept. The extra
        /// six-space writes indent each row object.
        /// </summary>
        public void WriteDataJsonTS() //输出Json数据
        {
            bool isCatch = false;
            Directory.CreateDirectory(m_jsonPath);
            string filepath = m_jsonPath + mData.TableName + ".ts";

            StringWriter strWriter = new StringWriter();
            // For table Item this gives "export default class Item {".
            strWriter.WriteLine("export default class {0} {1}", mData.TableName, "{");
            strWriter.WriteLine("  private static data =");
            strWriter.Write("      ");
            Newtonsoft.Json.JsonWriter writer = new Newtonsoft.Json.JsonTextWriter(strWriter);
            writer.WriteStartObject();

            foreach (DataRow item in mData.Rows)
            {
                DataColumn firstColumn = mData.Columns[0];
                writer.WritePropertyName(item[firstColumn.ColumnName].ToString());
                writer.WriteStartObject();
                for (int i = 0; i < mData.Columns.Count; ++i)
                {
                    try
                    {
                        DataColumn column = mData.Columns[i];
                        writer.WritePropertyName(column.ColumnName);
                        jsonWriteValue(writer, i, item[column.ColumnName].ToString());
                    }
                    catch (Exception e)
                    {
                        if (writer.WriteState == Newtonsoft.Json.WriteState.Array) writer.WriteEndArray();
                        else writer.WriteNull();
                        if (!isCatch)
                        {
                            string strError = string.Format("{0}, 检测表{1}, 列{2}", e.ToString(), mData.TableName, mData.Columns[i].ColumnName);
                            MessageBox.Show(strError);
                            isCatch = true;
                        }
                    }
                }
                writer.WriteEndObject();
                strWriter.Write("\n");
                strWriter.Write("\n");
                strWriter.Write("      ");
            }

            writer.WriteEndObject();
            writer.Flush();

            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("// ");
                for (int i = 0; i < mData.Columns.Count; ++i)
                {
                    DataColumn column = mData.Columns[i];
                    builder.Append(column.ColumnName);
                    builder.Append(":");
                    builder.Append(column.Caption);
                    builder.Append(", ");
                }
                builder.Remove(builder.Length - 2, 2);
                builder.Append("\n");
                builder.Append("\n");

                File.WriteAllText(filepath, builder.ToString(), Encoding.UTF8);
                string head = strWriter.GetStringBuilder().ToString();
                File.AppendAllText(filepath, head, Encoding.UTF8);
                File.AppendAllText(filepath, builder.ToString(), Encoding.UTF8);
                string code = CODE_TEMPLATE + "\n}";
                File.AppendAllText(filepath, code, Encoding.UTF8);

            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// The JSON form comes from the declared type in mColumnDefine at the same index, because
        /// every column in mData is string. int, float, double and bool become JSON scalars, the
        /// four list types become arrays, and strings stay text.
        /// </summary>
        void jsonWriteValue(Newtonsoft.Json.JsonWriter writer, int colIndex, string value)
        {
            Type type = mColumnDefine.Columns[colIndex].DataType;
            if (type == typeof(int) || type == typeof(float) || type == typeof(double) || type == typeof(bool))
            {
                writeNumberValue(writer, colIndex, value, type);
            }
            else if (type == typeof(List<int>) || type == typeof(List<string>) || type == typeof(List<float>) || type == typeof(List<double>))
            {
                writeArrayValue(writer, colIndex, value, type);
            }
            else
            {
                writeStringValue(writer, colIndex, value);
            }
        }

        void writeStringValue(Newtonsoft.Json.JsonWriter writer, int colIndex, string value)
        {
            writer.WriteValue(value);
        }

        /// <summary>
        /// Empty cells become 0, or false for bool. Other text goes through Convert, which parses
        /// with the current culture and throws on text such as "abc", or "1" for a bool; the catch
        /// in the caller then writes null.
        /// </summary>
        void writeNumberValue(Newtonsoft.Json.JsonWriter writer, int colIndex, string value, Type t)
        {
            if (t == typeof(int))
            {
                if (string.IsNullOrEmpty(value))
                {
                    writer.WriteValue(0);
                }
                else
                {
                    writer.WriteValue(Convert.ToInt32(value));
                }
            }
            else if (t == typeof(float))
            {
                if (string.IsNullOrEmpty(value))
                {
                    writer.WriteValue(0);
                }
                else
                {
                    // Parsed as a double, then narrowed to float before writing.
                    writer.WriteValue((float)Convert.ToDouble(value));
                }
            }
            else if (t == typeof(double))
            {
                if (string.IsNullOrEmpty(value))
                {
                    writer.WriteValue(0);
                }
                else
                {
                    writer.WriteValue(Convert.ToDouble(value));
                }
            }
            else if (t == typeof(bool))
            {
                if (string.IsNullOrEmpty(value))
                {
                    writer.WriteValue(false);
                }
                else
                {
                    writer.WriteValue(Convert.ToBoolean(value));

                }
            }
        }
        /// <summary>
        /// Splits on commas and drops empty pieces, so "1,,3" gives [1,3] and an empty cell gives
        /// []. Pieces are not trimmed: numeric conversion accepts surrounding spaces, but string
        /// items keep them.
        /// </summary>
        void writeArrayValue(Newtonsoft.Json.JsonWriter writer, int colIndex, string value, Type t)
        {
            string[] items = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            writer.WriteStartArray();
            if (t == typeof(List<int>))
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    writer.WriteValue(Convert.ToInt32(items[i]));
                }
            }
            else if (t == typeof(List<float>))
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    writer.WriteValue((float)Convert.ToDouble(items[i]));
                }
            }
            else if (t == typeof(List<double>))
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    writer.WriteValue(Convert.ToDouble(items[i]));
                }
            }
            else if (t == typeof(List<bool>))
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    writer.WriteValue(Convert.ToBoolean(items[i]));
                }
            }
            else
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    writer.WriteValue(items[i]);
                }
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// A sheet with fewer than three rows, including the empty table from a failed read,
        /// returns before ClearUp, so the previously loaded table, paths and IsEmpty stay as they
        /// were.
        /// </summary>
        public void Load(string fileName) //载入Excel数据
        {
            DataTable dataTable = LoadExcel(fileName);
            if (dataTable.Rows.Count < 3)
            {
                return;
            }

            ClearUp();
            ParseColumns(dataTable);
            ParseData(dataTable);

            // Fixed subfolders of the current working directory, each ending in a backslash that
            // the writers depend on when they append file names.
            XmlPath = Directory.GetCurrentDirectory() + @"\Xml\";
            ClientCodePath = Directory.GetCurrentDirectory() + @"\Code\Client\";
            ServerCodePath = Directory.GetCurrentDirectory() + @"\Code\Server\";
            LuaCodePath = Directory.GetCurrentDirectory() + @"\Lua\";
            m_jsonPath = Directory.GetCurrentDirectory() + @"\ts\";
            mIsEmpty = false;
        }

        /// <summary>
        /// Columns are cleared too, so the next sheet can define a different set of columns.
        /// </summary>
        protected void ClearUp()
        {
            mIsEmpty = true;
            mIsKeyValue = false;
            mIsList = false;
            mData.Clear();
            mColumnDefine.Clear();
            mData.Columns.Clear();
            mColumnDefine.Columns.Clear();
        }

        /// <summary>
        /// Name and caption come from rows 0 and 1, and the type from row 2, upper-cased and
        /// trimmed, e.g. " vector&lt;int&gt;" becomes VECTOR&lt;INT&gt;, which maps to
        /// List&lt;int&gt;. A KEY_VALUE column only sets the flag and is left out; the first column
        /// with an empty name or caption ends the header, and every column after it is ignored.
        /// </summary>
        protected void ParseColumns(DataTable dataTable) //载入表头
        {
            for (int col = 0; col < dataTable.Columns.Count; col++)
            {

                DataColumn column = new DataColumn();
                column.ColumnName = dataTable.Rows[ColumnNameIndex][col] as string;
                column.Caption = dataTable.Rows[ColumnCaptionIndex][col] as string;
                if (column.ColumnName == "KEY_VALUE")
                {
                    mIsKeyValue = true;
                    continue;
                }

                if (string.IsNullOrEmpty(column.ColumnName)
                    || string.IsNullOrEmpty(column.Caption))
                {
                    break;
                }
                string type = dataTable.Rows[ColumnTypeIndex][col] as string;
                type = (type ?? "").ToUpper().Trim();
                // A LIST<INT> type on the key column keeps the key as int and marks the table as
                // list-valued for the server generator; in any other column LIST<INT> is not a
                // known name and becomes string.
                if(col==0 && type == "LIST<INT>")
                {
                    type = "INT";
                    mIsList = true;
                }
                column.DataType = GetColumnsType(type);
                // Once KEY_VALUE has been seen, any later column that is not int, string, float or
                // double turns key-value mode off; columns before KEY_VALUE are not checked.
                if (mIsKeyValue && column.DataType != typeof(int) && column.DataType != typeof(string) && column.DataType != typeof(float) && column.DataType != typeof(double))
                {
                    mIsKeyValue = false;
                }
                
                mColumnDefine.Columns.Add(column);
            }
            mColumnDefine.TableName = dataTable.TableName;
        }

        /// <summary>
        /// Repeats the header walk with the same skip and stop rules, so mData gets the same column
        /// names as mColumnDefine, all typed string.
        /// </summary>
        protected void ParseData(DataTable dataTable) //载入数据
        {
            for (int col = 0; col < dataTable.Columns.Count; col++)
            {
                DataColumn column = new DataColumn();
                column.ColumnName = dataTable.Rows[ColumnNameIndex][col] as string;
                column.Caption = dataTable.Rows[ColumnCaptionIndex][col] as string;
                if (column.ColumnName == "KEY_VALUE")
                {
                    continue;
                }

                if (string.IsNullOrEmpty(column.ColumnName)
                    || string.IsNullOrEmpty(column.Caption))
                {
                    break;
                }

                column.DataType = typeof(string);
                mData.Columns.Add(column);
            }

            for (int row = ColumnDataIndex; row < dataTable.Rows.Count; row++)
            {
                // Copying stops at the first row whose first cell is empty or DBNull, so rows
                // after a blank key are dropped; with no columns nothing is copied.
                if (mData.Columns.Count == 0 || string.IsNullOrEmpty(dataTable.Rows[row][0].ToString()))
                {
                    break;
                }
                DataRow dataRow = mData.NewRow();
                for (int i = 0; i < dataRow.ItemArray.Length; ++i)
                {
                    var srcIdx = i;
                    // With KEY_VALUE present, every target column after the first reads one sheet
                    // column further right, e.g. target 1 reads sheet column 2; this assumes
                    // KEY_VALUE sits in sheet column 1.
                    if (mIsKeyValue && i > 0)
                        srcIdx++;
                    dataRow[i] = dataTable.Rows[row][srcIdx];
                }
                mData.Rows.Add(dataRow);
            }
            mData.TableName = dataTable.TableName;
        }

        protected void CheckValue(string value)
        {

        }

        /// <summary>
        /// Expects an upper-cased, trimmed name; any other name, including an empty type cell,
        /// gives string.
        /// </summary>
        public static Type GetColumnsType(string type)
        {
            switch (type)
            {
                case "INT":
                    return typeof(int);
                case "STRING":
                    return typeof(string);
                case "FLOAT":
                    return typeof(float);
                case "DOUBLE":
                    return typeof(double);
                case "BOOL":
                    return typeof(bool);
                case "VECTOR<INT>":
                    return typeof(List<int>);
                case "VECTOR<STRING>":
                    return typeof(List<string>);
                case "VECTOR<FLOAT>":
                    return typeof(List<float>);
                case "VECTOR<DOUBLE>":
                    return typeof(List<double>);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// C++ spelling of each column type used by the generated code, e.g. List&lt;float&gt;
        /// gives std::vector&lt;float&gt;.
        /// </summary>
        public static string getCTypeString(Type type)
        {
            if (type == typeof(int))
            {
                return "int";
            }
            else if (type == typeof(float))
            {
                return "float";
            }
            else if (type == typeof(double))
            {
                return "double";
            }
            else if (type == typeof(string))
            {
                return "std::string";
            }
            else if (type == typeof(bool))
            {
                return "bool";
            }
            else if (type == typeof(List<int>))
            {
                return "std::vector<int>";
            }
            else if (type == typeof(List<string>))
            {
                return "std::vector<std::string>";
            }
            else if (type == typeof(List<float>))
            {
                return "std::vector<float>";
            }
            else if (type == typeof(List<double>))
            {
                return "std::vector<double>";
            }
            // Unmapped types become "int" in generated C++.
            return "int";
        }

        /// <summary>
        /// Opens an Excel 8.0 workbook through the Jet OLE DB provider with HDR=NO, so the header
        /// rows come back as ordinary rows. The table is named after the file without its
        /// extension, e.g. Item.xls gives Item, and that name carries into every output file and
        /// generated class.
        /// </summary>
        protected DataTable LoadExcel(string fileName)
        {
            DataSet dataSet = new DataSet();
            try
            {
                string tableName = Path.GetFileNameWithoutExtension(fileName);
                System.Data.OleDb.OleDbConnectionStringBuilder connBuilder = new System.Data.OleDb.OleDbConnectionStringBuilder();
                connBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                connBuilder.DataSource = fileName;
                connBuilder["Extended Properties"] = "Excel 8.0;HDR=NO;IMEX=1"; //IMEX: 1 强制所有数据以文本形式读取，需要修改注册表 HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Jet\4.0\Engines\Excel TypeGuessRows 0
                string strConn = connBuilder.ConnectionString;

                using (System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(strConn))
                {
                    conn.Open();
                    // Only the worksheet named Sheet1 is read; other sheets are ignored.
                    string strExcel = "select * from [sheet1$]";
                    System.Data.OleDb.OleDbDataAdapter myCommand = new System.Data.OleDb.OleDbDataAdapter(strExcel, strConn);
                    myCommand.Fill(dataSet, tableName);
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(String.Format("读取{0}出错，{1}", fileName, e.Message));
            }
            // If loading fails, the dialog is shown and an empty table is returned, which Load
            // ignores like a short sheet.
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }
    }
}
