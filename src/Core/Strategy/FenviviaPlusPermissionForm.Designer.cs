namespace Core.Strategy
{
    partial class FenviviaPlusPermissionForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.Login_button = new System.Windows.Forms.Button();
            this.Buy_button = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label1.Location = new System.Drawing.Point(137, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "取得權限";
            // 
            // Login_button
            // 
            this.Login_button.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.Login_button.Location = new System.Drawing.Point(14, 92);
            this.Login_button.Name = "Login_button";
            this.Login_button.Size = new System.Drawing.Size(148, 40);
            this.Login_button.TabIndex = 1;
            this.Login_button.Text = "登入";
            this.Login_button.UseVisualStyleBackColor = true;
            // 
            // Buy_button
            // 
            this.Buy_button.DialogResult = System.Windows.Forms.DialogResult.No;
            this.Buy_button.Location = new System.Drawing.Point(186, 92);
            this.Buy_button.Name = "Buy_button";
            this.Buy_button.Size = new System.Drawing.Size(148, 40);
            this.Buy_button.TabIndex = 2;
            this.Buy_button.Text = "訂閱";
            this.Buy_button.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(62, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(219, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "若您已取得策略管理功能，請點選\"登入\"";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(57, 61);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(231, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "若您尚未取得策略管理功能，請點選\"訂閱\"";
            // 
            // FenviviaPlusPermissionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 142);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Buy_button);
            this.Controls.Add(this.Login_button);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FenviviaPlusPermissionForm";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Login_button;
        private System.Windows.Forms.Button Buy_button;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
