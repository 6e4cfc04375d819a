// Stand-in for the Windows-only Jet OLE DB provider that ExcelData.LoadExcel reads .xls files
// through: only the members LoadExcel calls. Compiled into ExeclExport when not building on Windows.
using System.IO;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        private OleDbConnectionStringBuilder mBuilder = new OleDbConnectionStringBuilder();

        public OleDbConnection(string connectionString)
        {
            mBuilder.ConnectionString = connectionString;
        }

        public void Open()
        {
            if (!File.Exists(mBuilder.DataSource))
            {
                throw new FileNotFoundException("找不到文件 " + mBuilder.DataSource, mBuilder.DataSource);
            }
        }

        // Open holds nothing open here, so there is nothing to release.
        public void Dispose()
        {
        }
    }
}
