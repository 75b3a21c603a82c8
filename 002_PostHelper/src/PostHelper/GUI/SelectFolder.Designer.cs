using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using MetroFramework.Forms;
using MetroFramework.Controls;

namespace PostHelper.GUI
{
    public class SelectFolder : MetroForm
    {
        MainFrame mainform;
        AUploadService _uploadservice;
        public AUploadService UploadServiceLocal { get { return _uploadservice; } set { _uploadservice = value; } }
        string _remotepath;
        public string RemotePath { get { return _remotepath; } set { _remotepath = value; } }

        public SelectFolder(Form callingform, ref object Service)
        {
            InitializeComponent();
            mainform = callingform as MainFrame;
            UploadServiceLocal = Service as AUploadService;
        }

        private int setWidth_comboBox(ComboBox cb)
        {
            int maxWidth = 0;
            int tmp = 0;
            foreach (string str in cb.Items)
            {
                tmp = TextRenderer.MeasureText(str, cb.Font).Width;
                if (tmp > maxWidth)
                {
                    maxWidth = tmp;
                }
            }
            return (maxWidth + SystemInformation.VerticalScrollBarWidth);
        }

        private void btnGetFoldersFromServer_Click(object sender, System.EventArgs e)
        {
            cmbFolderList.Items.Clear();
            cmbFolderList.Items.AddRange(UploadServiceLocal.getFolders(UploadServiceLocal.StartPath).ToArray());
            cmbFolderList.DropDownWidth = setWidth_comboBox(cmbFolderList);
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            RemotePath = cmbFolderList.Text;
        }

        private void btn_delete_Click(object sender, System.EventArgs e)
        {
            cmbFolderList.Items.Remove(cmbFolderList.SelectedItem);
        }

        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmbFolderList = new System.Windows.Forms.ComboBox();
            this.btnGetFoldersFromServer = new MetroFramework.Controls.MetroButton();
            this.btnOk = new MetroFramework.Controls.MetroButton();
            this.label1 = new MetroFramework.Controls.MetroLabel();
            this.btn_delete = new MetroFramework.Controls.MetroButton();
            this.SuspendLayout();
            // 
            // cmbFolderList
            // 
            this.cmbFolderList.FormattingEnabled = true;
            this.cmbFolderList.ItemHeight = 13;
            this.cmbFolderList.Location = new System.Drawing.Point(32, 65);
            this.cmbFolderList.Name = "cmbFolderList";
            this.cmbFolderList.Size = new System.Drawing.Size(245, 21);
            this.cmbFolderList.TabIndex = 0;
            // 
            // btnGetFoldersFromServer
            // 
            this.btnGetFoldersFromServer.Location = new System.Drawing.Point(290, 65);
            this.btnGetFoldersFromServer.Name = "btnGetFoldersFromServer";
            this.btnGetFoldersFromServer.Size = new System.Drawing.Size(92, 23);
            this.btnGetFoldersFromServer.TabIndex = 1;
            this.btnGetFoldersFromServer.Text = "Get from Server";
            this.btnGetFoldersFromServer.UseSelectable = true;
            this.btnGetFoldersFromServer.Click += new System.EventHandler(this.btnGetFoldersFromServer_Click);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(418, 65);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "OK";
            this.btnOk.UseSelectable = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(287, 108);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(286, 19);
            this.label1.TabIndex = 3;
            this.label1.Text = "Get folders from server can take a lot of time!!!";
            // 
            // btn_delete
            // 
            this.btn_delete.BackgroundImage = global::PostHelper.Properties.Resources.cross;
            this.btn_delete.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btn_delete.Location = new System.Drawing.Point(5, 68);
            this.btn_delete.Name = "btn_delete";
            this.btn_delete.Size = new System.Drawing.Size(24, 23);
            this.btn_delete.TabIndex = 4;
            this.btn_delete.UseSelectable = true;
            this.btn_delete.Click += new System.EventHandler(this.btn_delete_Click);
            // 
            // SelectFolder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 149);
            this.Controls.Add(this.btn_delete);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnGetFoldersFromServer);
            this.Controls.Add(this.cmbFolderList);
            this.Name = "SelectFolder";
            this.Text = "SelectFolder";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ComboBox cmbFolderList;
        private MetroButton btnGetFoldersFromServer;
        private MetroButton btnOk;
        private MetroLabel label1;
        private MetroButton btn_delete;
    }
}
