namespace VelraLio.Hardware.PinPad.UI
{
    partial class FormSlideShowSetup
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
            this.checkBox_SlideShowEnabled = new System.Windows.Forms.CheckBox();
            this.numericUpDown_SlideShowStart = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown_SlideShowPause = new System.Windows.Forms.NumericUpDown();
            this.listBox_ImageList = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.button_Display = new System.Windows.Forms.Button();
            this.button_Delete = new System.Windows.Forms.Button();
            this.button_Add = new System.Windows.Forms.Button();
            this.button_Ok = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.button_Test = new System.Windows.Forms.Button();

            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_SlideShowStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_SlideShowPause)).BeginInit();
            this.SuspendLayout();
            // 
            // checkBox_SlideShowEnabled
            // 
            this.checkBox_SlideShowEnabled.AutoSize = true;
            this.checkBox_SlideShowEnabled.Location = new System.Drawing.Point(35, 12);
            this.checkBox_SlideShowEnabled.Name = "checkBox_SlideShowEnabled";
            this.checkBox_SlideShowEnabled.Size = new System.Drawing.Size(115, 17);
            this.checkBox_SlideShowEnabled.TabIndex = 0;
            this.checkBox_SlideShowEnabled.Text = "Enable Slide Show";
            this.checkBox_SlideShowEnabled.UseVisualStyleBackColor = true;
            this.checkBox_SlideShowEnabled.CheckedChanged += new System.EventHandler(this.checkBox_SlideShowEnabled_CheckedChanged);
            // 
            // numericUpDown_SlideShowStart
            // 
            this.numericUpDown_SlideShowStart.Location = new System.Drawing.Point(73, 37);
            this.numericUpDown_SlideShowStart.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.numericUpDown_SlideShowStart.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_SlideShowStart.Name = "numericUpDown_SlideShowStart";
            this.numericUpDown_SlideShowStart.Size = new System.Drawing.Size(55, 20);
            this.numericUpDown_SlideShowStart.TabIndex = 1;
            this.numericUpDown_SlideShowStart.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_SlideShowStart.ValueChanged += new System.EventHandler(this.numericUpDown_SlideShowStart_ValueChanged);
            // 
            // numericUpDown_SlideShowPause
            // 
            this.numericUpDown_SlideShowPause.Location = new System.Drawing.Point(73, 61);
            this.numericUpDown_SlideShowPause.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.numericUpDown_SlideShowPause.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_SlideShowPause.Name = "numericUpDown_SlideShowPause";
            this.numericUpDown_SlideShowPause.Size = new System.Drawing.Size(55, 20);
            this.numericUpDown_SlideShowPause.TabIndex = 2;
            this.numericUpDown_SlideShowPause.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDown_SlideShowPause.ValueChanged += new System.EventHandler(this.numericUpDown_SlideShowPause_ValueChanged);
            // 
            // listBox_ImageList
            // 
            this.listBox_ImageList.FormattingEnabled = true;
            this.listBox_ImageList.Location = new System.Drawing.Point(35, 128);
            this.listBox_ImageList.Name = "listBox_ImageList";
            this.listBox_ImageList.Size = new System.Drawing.Size(264, 186);
            this.listBox_ImageList.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(32, 39);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Wait";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(32, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Pause";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(32, 102);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(159, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Images - Available Memory: N/A";
            // 
            // button_Display
            // 
            this.button_Display.Location = new System.Drawing.Point(210, 334);
            this.button_Display.Name = "button_Display";
            this.button_Display.Size = new System.Drawing.Size(75, 23);
            this.button_Display.TabIndex = 7;
            this.button_Display.Text = "Display";
            this.button_Display.UseVisualStyleBackColor = true;
            // 
            // button_Delete
            // 
            this.button_Delete.Location = new System.Drawing.Point(129, 334);
            this.button_Delete.Name = "button_Delete";
            this.button_Delete.Size = new System.Drawing.Size(75, 23);
            this.button_Delete.TabIndex = 8;
            this.button_Delete.Text = "Delete";
            this.button_Delete.UseVisualStyleBackColor = true;
            this.button_Delete.Click += new System.EventHandler(this.button_Delete_Click);
            // 
            // button_Add
            // 
            this.button_Add.Location = new System.Drawing.Point(48, 334);
            this.button_Add.Name = "button_Add";
            this.button_Add.Size = new System.Drawing.Size(75, 23);
            this.button_Add.TabIndex = 9;
            this.button_Add.Text = "Add";
            this.button_Add.UseVisualStyleBackColor = true;
            this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
            // 
            // button_Ok
            // 
            this.button_Ok.Location = new System.Drawing.Point(236, 422);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(75, 23);
            this.button_Ok.TabIndex = 10;
            this.button_Ok.Text = "Ok";
            this.button_Ok.UseVisualStyleBackColor = true;
            this.button_Ok.Click += new System.EventHandler(this.button_Ok_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(134, 39);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(142, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "(Seconds) to start slide show";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(134, 63);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(191, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "(Seconds) before displaying next image";
            // 
            // button_Test
            // 
            this.button_Test.Location = new System.Drawing.Point(119, 363);
            this.button_Test.Name = "button_Test";
            this.button_Test.Size = new System.Drawing.Size(104, 23);
            this.button_Test.TabIndex = 13;
            this.button_Test.Text = "Test Slide Show";
            this.button_Test.UseVisualStyleBackColor = true;
            this.button_Test.Click += new System.EventHandler(this.button_Test_Click);
            // 
            // FormSlideShowSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(346, 460);
            this.Controls.Add(this.button_Test);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button_Ok);
            this.Controls.Add(this.button_Add);
            this.Controls.Add(this.button_Delete);
            this.Controls.Add(this.button_Display);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox_ImageList);
            this.Controls.Add(this.numericUpDown_SlideShowPause);
            this.Controls.Add(this.numericUpDown_SlideShowStart);
            this.Controls.Add(this.checkBox_SlideShowEnabled);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormSlideShowSetup";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Image Slide Show";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSlideShowSetup_FormClosed);
            this.Load += new System.EventHandler(this.FormSlideShowSetup_Load);
            this.Shown += new System.EventHandler(this.FormSlideShowSetup_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_SlideShowStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_SlideShowPause)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox checkBox_SlideShowEnabled;
        private System.Windows.Forms.NumericUpDown numericUpDown_SlideShowStart;
        private System.Windows.Forms.NumericUpDown numericUpDown_SlideShowPause;
        private System.Windows.Forms.ListBox listBox_ImageList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button button_Display;
        private System.Windows.Forms.Button button_Delete;
        private System.Windows.Forms.Button button_Add;
        private System.Windows.Forms.Button button_Ok;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button button_Test;
    }
}
