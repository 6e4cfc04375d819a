namespace ExeclExport
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.fileName = new System.Windows.Forms.TextBox();
            this.open = new System.Windows.Forms.Button();
            this.BuildXml = new System.Windows.Forms.Button();
            this.BuildCCode = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // fileName
            // 
            this.fileName.Location = new System.Drawing.Point(12, 12);
            this.fileName.Name = "fileName";
            this.fileName.Size = new System.Drawing.Size(195, 21);
            this.fileName.TabIndex = 0;
            // 
            // open
            // 
            this.open.Location = new System.Drawing.Point(213, 12);
            this.open.Name = "open";
            this.open.Size = new System.Drawing.Size(59, 23);
            this.open.TabIndex = 1;
            this.open.Text = "浏览";
            this.open.UseVisualStyleBackColor = true;
            this.open.Click += new System.EventHandler(this.open_Click);
            // 
            // BuildXml
            // 
            this.BuildXml.Location = new System.Drawing.Point(13, 40);
            this.BuildXml.Name = "BuildXml";
            this.BuildXml.Size = new System.Drawing.Size(118, 23);
            this.BuildXml.TabIndex = 2;
            this.BuildXml.Text = "生成资源文件";
            this.BuildXml.UseVisualStyleBackColor = true;
            this.BuildXml.Click += new System.EventHandler(this.BuildXml_Click);
            // 
            // BuildCCode
            // 
            this.BuildCCode.Location = new System.Drawing.Point(152, 41);
            this.BuildCCode.Name = "BuildCCode";
            this.BuildCCode.Size = new System.Drawing.Size(120, 23);
            this.BuildCCode.TabIndex = 3;
            this.BuildCCode.Text = "生成C++代码文件";
            this.BuildCCode.UseVisualStyleBackColor = true;
            this.BuildCCode.Click += new System.EventHandler(this.BuildCCode_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.BuildCCode);
            this.Controls.Add(this.BuildXml);
            this.Controls.Add(this.open);
            this.Controls.Add(this.fileName);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.TextBox fileName;
        private System.Windows.Forms.Button open;
        private System.Windows.Forms.Button BuildXml;
        private System.Windows.Forms.Button BuildCCode;
    }
}
