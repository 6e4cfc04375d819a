// Stand-in for the Windows-only Jet OLE DB provider that ExcelData.LoadExcel reads .xls files
// through: only the members LoadExcel calls, handing the reading to ExcelDataReader. As the
// connection's "HDR=NO;IMEX=1" asks, header rows stay rows, every cell is text and an empty cell
// is DBNull. Compiled into ExeclExport when not building on Windows.
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        private string mSelectCommand;
        private OleDbConnectionStringBuilder mBuilder = new OleDbConnectionStringBuilder();

        public OleDbDataAdapter(string selectCommand, string connectionString)
        {
            mSelectCommand = selectCommand;
            mBuilder.ConnectionString = connectionString;
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            // "select * from [sheet1$]" names the sheet; Excel ignores its case.
            string sheetName = Regex.Match(mSelectCommand, @"\[(.+)\$\]").Groups[1].Value;
            using (FileStream stream = File.Open(mBuilder.DataSource, FileMode.Open, FileAccess.Read))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    if (!string.Equals(reader.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    DataTable table = dataSet.Tables.Add(srcTable);
                    for (int col = 0; col < reader.FieldCount; ++col)
                    {
                        table.Columns.Add("F" + (col + 1));
                    }
                    while (reader.Read())
                    {
                        DataRow row = table.NewRow();
                        for (int col = 0; col < reader.FieldCount; ++col)
                        {
                            object value = reader.GetValue(col);
                            row[col] = value == null ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.InvariantCulture);
                        }
                        table.Rows.Add(row);
                    }
                    return table.Rows.Count;
                } while (reader.NextResult());
            }
            throw new ArgumentException("找不到工作表 " + sheetName);
        }
    }
}
