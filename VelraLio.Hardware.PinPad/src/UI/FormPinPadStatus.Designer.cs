namespace VelraLio.Hardware.PinPad.UI {
    partial class FormPinPadStatus {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.panel_Status     = new System.Windows.Forms.Panel();
            this.label_Status     = new System.Windows.Forms.Label();
            this.button_Cancel    = new System.Windows.Forms.Button();
            this.button_No        = new System.Windows.Forms.Button();
            this.button_Yes       = new System.Windows.Forms.Button();
            this.button_Decline   = new System.Windows.Forms.Button();
            this.button_Retry     = new System.Windows.Forms.Button();
            this.button_Ok        = new System.Windows.Forms.Button();
            this.button_Debit     = new System.Windows.Forms.Button();
            this.button_Credit    = new System.Windows.Forms.Button();
            this.panel_Image      = new System.Windows.Forms.Panel();
            this.pictureBox_Image = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.richTextBox_Debug = new System.Windows.Forms.RichTextBox();
            this.textBox_Memo        = new System.Windows.Forms.TextBox();
            this.panel_Cancel        = new System.Windows.Forms.Panel();
            this.panel_CreditDebit   = new System.Windows.Forms.Panel();
            this.panel_OkRetryDecline = new System.Windows.Forms.Panel();
            this.panel_YesNo         = new System.Windows.Forms.Panel();
            this.panel_Status.SuspendLayout();
            this.panel_Image.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Image)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel_Cancel.SuspendLayout();
            this.panel_CreditDebit.SuspendLayout();
            this.panel_OkRetryDecline.SuspendLayout();
            this.panel_YesNo.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_Status
            // 
            this.panel_Status.BackColor = System.Drawing.SystemColors.Window;
            this.panel_Status.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel_Status.Controls.Add(this.label_Status);
            this.panel_Status.Location = new System.Drawing.Point(3, 105);
            this.panel_Status.Name = "panel_Status";
            this.panel_Status.Size = new System.Drawing.Size(370, 37);
            this.panel_Status.TabIndex = 0;
            // 
            // label_Status
            // 
            this.label_Status.AutoSize = true;
            this.label_Status.BackColor = System.Drawing.SystemColors.Window;
            this.label_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_Status.Location = new System.Drawing.Point(161, 8);
            this.label_Status.Name = "label_Status";
            this.label_Status.Size = new System.Drawing.Size(45, 16);
            this.label_Status.TabIndex = 2;
            this.label_Status.Text = "label1";
            // 
            // button_Cancel
            // 
            this.button_Cancel.Enabled = false;
            this.button_Cancel.Location = new System.Drawing.Point(148, 3);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 0;
            this.button_Cancel.Text = "&Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // button_No
            // 
            this.button_No.Location = new System.Drawing.Point(188, 3);
            this.button_No.Name = "button_No";
            this.button_No.Size = new System.Drawing.Size(75, 23);
            this.button_No.TabIndex = 2;
            this.button_No.Text = "&No";
            this.button_No.UseVisualStyleBackColor = true;
            this.button_No.Click += new System.EventHandler(this.button_No_Click);
            // 
            // button_Yes
            // 
            this.button_Yes.Location = new System.Drawing.Point(107, 3);
            this.button_Yes.Name = "button_Yes";
            this.button_Yes.Size = new System.Drawing.Size(75, 23);
            this.button_Yes.TabIndex = 3;
            this.button_Yes.Text = "&Yes";
            this.button_Yes.UseVisualStyleBackColor = true;
            this.button_Yes.Click += new System.EventHandler(this.button_Yes_Click);
            // 
            // button_Decline
            // 
            this.button_Decline.Location = new System.Drawing.Point(229, 3);
            this.button_Decline.Name = "button_Decline";
            this.button_Decline.Size = new System.Drawing.Size(75, 23);
            this.button_Decline.TabIndex = 5;
            this.button_Decline.Text = "&Decline";
            this.button_Decline.UseVisualStyleBackColor = true;
            this.button_Decline.Click += new System.EventHandler(this.button_Decline_Click);
            // 
            // button_Retry
            // 
            this.button_Retry.Location = new System.Drawing.Point(148, 3);
            this.button_Retry.Name = "button_Retry";
            this.button_Retry.Size = new System.Drawing.Size(75, 23);
            this.button_Retry.TabIndex = 4;
            this.button_Retry.Text = "&Retry";
            this.button_Retry.UseVisualStyleBackColor = true;
            this.button_Retry.Click += new System.EventHandler(this.button_Retry_Click);
            // 
            // button_Ok
            // 
            this.button_Ok.Location = new System.Drawing.Point(67, 3);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(75, 23);
            this.button_Ok.TabIndex = 3;
            this.button_Ok.Text = "&Ok";
            this.button_Ok.UseVisualStyleBackColor = true;
            this.button_Ok.Click += new System.EventHandler(this.button_Ok_Click);
            // 
            // button_Debit
            // 
            this.button_Debit.Location = new System.Drawing.Point(188, 3);
            this.button_Debit.Name = "button_Debit";
            this.button_Debit.Size = new System.Drawing.Size(75, 23);
            this.button_Debit.TabIndex = 2;
            this.button_Debit.Text = "Debit";
            this.button_Debit.UseVisualStyleBackColor = true;
            this.button_Debit.Click += new System.EventHandler(this.button_Debit_Click);
            // 
            // button_Credit
            // 
            this.button_Credit.Location = new System.Drawing.Point(107, 3);
            this.button_Credit.Name = "button_Credit";
            this.button_Credit.Size = new System.Drawing.Size(75, 23);
            this.button_Credit.TabIndex = 1;
            this.button_Credit.Text = "&Credit";
            this.button_Credit.UseVisualStyleBackColor = true;
            this.button_Credit.Click += new System.EventHandler(this.button_Credit_Click);
            // 
            // panel_Image
            // 
            this.panel_Image.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel_Image.Controls.Add(this.pictureBox_Image);
            this.panel_Image.Location = new System.Drawing.Point(3, 148);
            this.panel_Image.Name = "panel_Image";
            this.panel_Image.Size = new System.Drawing.Size(370, 174);
            this.panel_Image.TabIndex = 9;
            this.panel_Image.Visible = false;
            // 
            // pictureBox_Image
            // 
            this.pictureBox_Image.Location = new System.Drawing.Point(9, 8);
            this.pictureBox_Image.Name = "pictureBox_Image";
            this.pictureBox_Image.Size = new System.Drawing.Size(353, 158);
            this.pictureBox_Image.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox_Image.TabIndex = 0;
            this.pictureBox_Image.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.richTextBox_Debug);
            this.flowLayoutPanel1.Controls.Add(this.panel_Status);
            this.flowLayoutPanel1.Controls.Add(this.panel_Image);
            this.flowLayoutPanel1.Controls.Add(this.textBox_Memo);
            this.flowLayoutPanel1.Controls.Add(this.panel_Cancel);
            this.flowLayoutPanel1.Controls.Add(this.panel_CreditDebit);
            this.flowLayoutPanel1.Controls.Add(this.panel_OkRetryDecline);
            this.flowLayoutPanel1.Controls.Add(this.panel_YesNo);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(8, 10);
            this.flowLayoutPanel1.MaximumSize = new System.Drawing.Size(376, 567);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(376, 567);
            this.flowLayoutPanel1.TabIndex = 10;
            // 
            // richTextBox_Debug
            // 
            this.richTextBox_Debug.Location = new System.Drawing.Point(3, 3);
            this.richTextBox_Debug.Name = "richTextBox_Debug";
            this.richTextBox_Debug.Size = new System.Drawing.Size(369, 96);
            this.richTextBox_Debug.TabIndex = 12;
            this.richTextBox_Debug.Text = "";
            // 
            // textBox_Memo
            // 
            this.textBox_Memo.Location = new System.Drawing.Point(3, 328);
            this.textBox_Memo.Multiline = true;
            this.textBox_Memo.Name = "textBox_Memo";
            this.textBox_Memo.Size = new System.Drawing.Size(370, 131);
            this.textBox_Memo.TabIndex = 11;
            // 
            // panel_Cancel
            // 
            this.panel_Cancel.Controls.Add(this.button_Cancel);
            this.panel_Cancel.Location = new System.Drawing.Point(3, 465);
            this.panel_Cancel.Name = "panel_Cancel";
            this.panel_Cancel.Size = new System.Drawing.Size(370, 29);
            this.panel_Cancel.TabIndex = 0;
            // 
            // panel_CreditDebit
            // 
            this.panel_CreditDebit.Controls.Add(this.button_Credit);
            this.panel_CreditDebit.Controls.Add(this.button_Debit);
            this.panel_CreditDebit.Location = new System.Drawing.Point(3, 500);
            this.panel_CreditDebit.Name = "panel_CreditDebit";
            this.panel_CreditDebit.Size = new System.Drawing.Size(370, 29);
            this.panel_CreditDebit.TabIndex = 0;
            // 
            // panel_OkRetryDecline
            // 
            this.panel_OkRetryDecline.Controls.Add(this.button_Ok);
            this.panel_OkRetryDecline.Controls.Add(this.button_Retry);
            this.panel_OkRetryDecline.Controls.Add(this.button_Decline);
            this.panel_OkRetryDecline.Location = new System.Drawing.Point(3, 535);
            this.panel_OkRetryDecline.Name = "panel_OkRetryDecline";
            this.panel_OkRetryDecline.Size = new System.Drawing.Size(370, 29);
            this.panel_OkRetryDecline.TabIndex = 0;
            // 
            // panel_YesNo
            // 
            this.panel_YesNo.Controls.Add(this.button_Yes);
            this.panel_YesNo.Controls.Add(this.button_No);
            this.panel_YesNo.Location = new System.Drawing.Point(3, 570);
            this.panel_YesNo.Name = "panel_YesNo";
            this.panel_YesNo.Size = new System.Drawing.Size(370, 29);
            this.panel_YesNo.TabIndex = 0;
            // 
            // FormPinPadStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 590);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormPinPadStatus";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PINPad Status";
            this.TopMost = true;
            this.Deactivate += new System.EventHandler(this.FormPinPadStatus_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_PinPadStatus_FormClosing);
            this.Load += new System.EventHandler(this.Form_PinPadStatus_Load);
            this.Shown += new System.EventHandler(this.Form_PinPadStatus_Shown);
            this.Leave += new System.EventHandler(this.FormPinPadStatus_Leave);
            this.panel_Status.ResumeLayout(false);
            this.panel_Status.PerformLayout();
            this.panel_Image.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Image)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel_Cancel.ResumeLayout(false);
            this.panel_CreditDebit.ResumeLayout(false);
            this.panel_OkRetryDecline.ResumeLayout(false);
            this.panel_YesNo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Panel panel_Status;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Label label_Status;
        private System.Windows.Forms.Button button_No;
        private System.Windows.Forms.Button button_Yes;
        private System.Windows.Forms.Button button_Decline;
        private System.Windows.Forms.Button button_Retry;
        private System.Windows.Forms.Button button_Ok;
        private System.Windows.Forms.Button button_Debit;
        private System.Windows.Forms.Button button_Credit;
        private System.Windows.Forms.Panel panel_Image;
        private System.Windows.Forms.PictureBox pictureBox_Image;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.TextBox textBox_Memo;
        private System.Windows.Forms.Panel panel_Cancel;
        private System.Windows.Forms.Panel panel_CreditDebit;
        private System.Windows.Forms.Panel panel_OkRetryDecline;
        private System.Windows.Forms.Panel panel_YesNo;
        private System.Windows.Forms.RichTextBox richTextBox_Debug;
    }
}
