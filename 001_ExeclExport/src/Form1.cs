using System;
using System.Windows.Forms;

namespace ExeclExport
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// One instance is reused for every file opened through the dialog.
        /// </summary>
        private ExcelData mExcelData = new ExcelData();
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void open_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves the earlier path and loaded data in place.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                fileName.Text = openFileDialog1.FileName;

                mExcelData.Load(openFileDialog1.FileName);
            }
        }

        private void BuildXml_Click(object sender, EventArgs e)
        {
            // Both build buttons act only when the last load left data; otherwise the click does
            // nothing.
            if (!mExcelData.IsEmpty())
            {
                
                mExcelData.WriteDataXml();
            }
        }

        private void BuildCCode_Click(object sender, EventArgs e)
        {
            if (!mExcelData.IsEmpty())
            {
                
                mExcelData.BuildCode();
            }
        }
    }
}
