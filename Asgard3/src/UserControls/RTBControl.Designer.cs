namespace Asgard3.UserControls {
    partial class RTBControl {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.RichTextBox rtbMain;

        protected override void Dispose(bool disposing) {
            if(disposing && this.components != null) {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.rtbMain = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // rtbMain
            // 
            this.rtbMain.BackColor = System.Drawing.Color.Black;
            this.rtbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbMain.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbMain.ForeColor = System.Drawing.Color.White;
            this.rtbMain.Location = new System.Drawing.Point(0, 0);
            this.rtbMain.Name = "rtbMain";
            this.rtbMain.ReadOnly = true;
            this.rtbMain.Size = new System.Drawing.Size(420, 263);
            this.rtbMain.TabIndex = 0;
            this.rtbMain.Text = "";
            this.rtbMain.TextChanged += new System.EventHandler(this.RTBMainTextChanged);
            // 
            // RTBControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rtbMain);
            this.DoubleBuffered = true;
            this.Name = "RTBControl";
            this.Size = new System.Drawing.Size(420, 263);
            this.Load += new System.EventHandler(this.UcRichTextBoxLoad);
            this.ResumeLayout(false);
        }
    }
}
