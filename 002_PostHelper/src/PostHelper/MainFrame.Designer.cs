namespace PostHelper
{
  partial class MainFrame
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainFrame));
      this.Btn_DoIt = new MetroFramework.Controls.MetroButton();
      this.UploadWorker = new System.ComponentModel.BackgroundWorker();
      this.GrpBoxLog = new System.Windows.Forms.GroupBox();
      this.listBoxRunLog = new System.Windows.Forms.ListBox();
      this.checkBox1 = new System.Windows.Forms.CheckBox();
      this.btnDonate = new System.Windows.Forms.Button();
      this.metroButton1 = new MetroFramework.Controls.MetroButton();
      this.GrpBoxLog.SuspendLayout();
      this.SuspendLayout();
      // 
      // Btn_DoIt
      // 
      resources.ApplyResources(this.Btn_DoIt, "Btn_DoIt");
      this.Btn_DoIt.Name = "Btn_DoIt";
      this.Btn_DoIt.UseSelectable = true;
      this.Btn_DoIt.Click += new System.EventHandler(this.Btn_DoIt_Click);
      // 
      // UploadWorker
      // 
      this.UploadWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.UploadWorker_DoWork);
      this.UploadWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.UploadWorker_RunWorkerCompleted);
      // 
      // GrpBoxLog
      // 
      this.GrpBoxLog.Controls.Add(this.listBoxRunLog);
      resources.ApplyResources(this.GrpBoxLog, "GrpBoxLog");
      this.GrpBoxLog.Name = "GrpBoxLog";
      this.GrpBoxLog.TabStop = false;
      // 
      // listBoxRunLog
      // 
      resources.ApplyResources(this.listBoxRunLog, "listBoxRunLog");
      this.listBoxRunLog.FormattingEnabled = true;
      this.listBoxRunLog.Name = "listBoxRunLog";
      // 
      // checkBox1
      // 
      resources.ApplyResources(this.checkBox1, "checkBox1");
      this.checkBox1.Name = "checkBox1";
      this.checkBox1.UseVisualStyleBackColor = true;
      // 
      // btnDonate
      // 
      this.btnDonate.Image = global::PostHelper.Properties.Resources.fetch_1_;
      resources.ApplyResources(this.btnDonate, "btnDonate");
      this.btnDonate.Name = "btnDonate";
      this.btnDonate.UseVisualStyleBackColor = true;
      this.btnDonate.Click += new System.EventHandler(this.btnDonate_Click);
      // 
      // metroButton1
      // 
      resources.ApplyResources(this.metroButton1, "metroButton1");
      this.metroButton1.Name = "metroButton1";
      this.metroButton1.UseSelectable = true;
      this.metroButton1.Click += new System.EventHandler(this.metroButton1_Click);
      // 
      // MainFrame
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.metroButton1);
      this.Controls.Add(this.btnDonate);
      this.Controls.Add(this.checkBox1);
      this.Controls.Add(this.Btn_DoIt);
      this.Controls.Add(this.GrpBoxLog);
      this.Name = "MainFrame";
      this.GrpBoxLog.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.ComponentModel.BackgroundWorker UploadWorker;
    private System.Windows.Forms.GroupBox GrpBoxLog;
    private System.Windows.Forms.ListBox listBoxRunLog;
    private MetroFramework.Controls.MetroButton Btn_DoIt;
    private System.Windows.Forms.CheckBox checkBox1;
    private System.Windows.Forms.Button btnDonate;
    private MetroFramework.Controls.MetroButton metroButton1;
  }
}
