// Stand-in for the Windows-only Jet OLE DB provider that ExcelData.LoadExcel reads .xls files
// through: only the members LoadExcel calls. Compiled into ExeclExport when not building on Windows.
using System.Data.Common;

namespace System.Data.OleDb
{
    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider
        {
            get { return (string)this["Provider"]; }
            set { this["Provider"] = value; }
        }

        public string DataSource
        {
            get { return (string)this["Data Source"]; }
            set { this["Data Source"] = value; }
        }
    }
}
