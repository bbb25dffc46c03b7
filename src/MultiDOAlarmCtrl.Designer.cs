namespace LANNOTRA
{
    partial class MultiDOAlarmCtrl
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
            this.lstAlarmMap = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lstAlarmMap
            // 
            this.lstAlarmMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAlarmMap.Name = "lstAlarmMap";
            this.lstAlarmMap.TabIndex = 0;
            // 
            // MultiDOAlarmCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lstAlarmMap);
            this.Name = "MultiDOAlarmCtrl";
            this.Size = new System.Drawing.Size(613, 100);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox lstAlarmMap;
    }
}
