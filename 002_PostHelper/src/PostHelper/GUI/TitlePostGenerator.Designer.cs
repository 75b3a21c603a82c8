using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace PostHelper.GUI
{
    public class TitlePostGenerator : Form
    {
        public string HTML { get; set; }
        public string Title { get; set; }
        public string Tags { get; set; }
        public string URL { get; set; }
        public TitlePostGenerator()
        {
            InitializeComponent();
        }

        private void btnGetIt_Click(object sender, EventArgs e)
        {
            Uri myURI;
            string myURLstr = txtUrl.Text;
            if (myURLstr.Length > 3 && !myURLstr.Substring(0, 4).Contains("http")) myURLstr = "http://" + myURLstr;
            if (!Uri.TryCreate(myURLstr, UriKind.Absolute, out myURI))
            {
                MessageBox.Show("URL is not valid");
                return;
            }
            URL = myURI.ToString();
            GetHtmlfromLInk(URL);
            if (!String.IsNullOrEmpty(HTML))
            {
                Title = FindTitle();
                Tags = FindTags();
                GeneratePost();
            }
        }

        private void GetHtmlfromLInk(string link)
        {
            System.Net.WebClient myWebClient = new System.Net.WebClient();
            myWebClient.Encoding = System.Text.Encoding.GetEncoding("UTF-8");
            try
            {
                HTML = myWebClient.DownloadString(link);
            }
            catch
            {
                // A failed download leaves no page, so the last one is not parsed for this link.
                HTML = null;
            }
            finally
            {
                myWebClient.Dispose();
                myWebClient = null;
            }
        }
        private string FindTitle()
        {
            string retString = "";

            try
            {
                retString = Regex.Match(HTML, "<meta property=\"og:title\" content=\"(?<title>[\\d\\w\\s./(/),-–;:?!\\s]*)\"[\\s]?/>", RegexOptions.IgnoreCase).Groups["title"].Value;
            }
            catch (ArgumentException)
            {
                // Syntax error in the regular expression
            }
            return retString;
        }

        private string FindTags()
        {
            string retString = "";
            string fs = null;
            try
            {
                fs = Regex.Match(HTML, "<strong class=\"b-singlepost-tags-head\"> Tags: </strong>(?<tags>[\\w\\s<>=\"-´]*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups["tags"].Value;
            }
            catch (ArgumentException)
            {
            }

            try
            {
                Regex r2 = new Regex(">(?<tags>[\\w\\s]*)</a>");
                foreach (Match m in r2.Matches(fs))
                {
                    retString += m.Groups["tags"].Value + ",";
                }
                retString = retString.Substring(0, retString.Length - 1);
            }
            catch (ArgumentException)
            {
                // Syntax error in the regular expression
            }

            return retString;
        }


        private void GeneratePost()
        {
            txtTags.Text = Tags;
            txtTitle.Text = Title;
            string fs = null;
            try
            {
                fs = Regex.Match(HTML, "<article class=\"\\s?b-singlepost-body.*\"(\\s?(lj-discovery-tags)\\s?)>\\s{0,2}(<p>)?\\s?(?<introtext>.*)<a name=\"cutid1\">", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups["introtext"].Value;
            }
            catch (ArgumentException)
            {
            }

            try
            {
                Regex r3 = new Regex("(?<imgs><img.+?src=[\\\"'](.+?)[\\\"'].*?>)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                string sTransformed = fs;
                foreach (Match m in r3.Matches(fs))
                {

                    if (!m.Groups["imgs"].Value.Contains("class=\""))
                    {
                        sTransformed = sTransformed.Replace(m.Groups["imgs"].Value, "<a href=" + URL + ">" + m.Groups["imgs"].Value + "</a>");
                    }
                }
                fs = sTransformed;
            }
            catch (ArgumentException)
            {
                // Syntax error in the regular expression
            }
            fs = fs + "<br /><br /><a href=" + URL + ">Читать дальше...</a>";
            txtSummary.Text = fs;

        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.txtTags = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnGetIt = new System.Windows.Forms.Button();
            this.txtSummary = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "URL:";
            // 
            // txtUrl
            // 
            this.txtUrl.Location = new System.Drawing.Point(73, 10);
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.Size = new System.Drawing.Size(426, 20);
            this.txtUrl.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Title:";
            // 
            // txtTitle
            // 
            this.txtTitle.Location = new System.Drawing.Point(73, 37);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(426, 20);
            this.txtTitle.TabIndex = 3;
            // 
            // txtTags
            // 
            this.txtTags.Location = new System.Drawing.Point(73, 61);
            this.txtTags.Name = "txtTags";
            this.txtTags.Size = new System.Drawing.Size(426, 20);
            this.txtTags.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 65);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Tags:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 100);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Summary:";
            // 
            // btnGetIt
            // 
            this.btnGetIt.Location = new System.Drawing.Point(528, 22);
            this.btnGetIt.Name = "btnGetIt";
            this.btnGetIt.Size = new System.Drawing.Size(153, 48);
            this.btnGetIt.TabIndex = 8;
            this.btnGetIt.Text = "GetIt";
            this.btnGetIt.UseVisualStyleBackColor = true;
            this.btnGetIt.Click += new System.EventHandler(this.btnGetIt_Click);
            // 
            // txtSummary
            // 
            this.txtSummary.HideSelection = false;
            this.txtSummary.Location = new System.Drawing.Point(73, 87);
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(426, 278);
            this.txtSummary.TabIndex = 9;
            this.txtSummary.Text = "";
            // 
            // TitlePostGenerator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(711, 377);
            this.Controls.Add(this.txtSummary);
            this.Controls.Add(this.btnGetIt);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtTags);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtTitle);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtUrl);
            this.Controls.Add(this.label1);
            this.Name = "TitlePostGenerator";
            this.Text = "Title Post Generator";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.TextBox txtTags;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnGetIt;
        private System.Windows.Forms.RichTextBox txtSummary;
    }
}
