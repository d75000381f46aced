namespace Core.Setting
{
    partial class WashStateForm
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.WashState_ListView = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // WashState_ListView
            // 
            this.WashState_ListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WashState_ListView.Location = new System.Drawing.Point(12, 12);
            this.WashState_ListView.Name = "WashState_ListView";
            this.WashState_ListView.Size = new System.Drawing.Size(760, 387);
            this.WashState_ListView.TabIndex = 0;
            this.WashState_ListView.UseCompatibleStateImageBehavior = false;
            this.WashState_ListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.WashListView_ColumnClick);
            this.WashState_ListView.Resize += new System.EventHandler(this.WashStateForm_Resize);
            // 
            // WashStateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 411);
            this.Controls.Add(this.WashState_ListView);
            this.MinimumSize = new System.Drawing.Size(800, 450);
            this.Name = "WashStateForm";
            this.Text = "洗價狀態視窗";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WashStateForm_FormClosing);
            this.Load += new System.EventHandler(this.WashStateForm_Load);
            this.Resize += new System.EventHandler(this.WashStateForm_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView WashState_ListView;
    }
}
