namespace NORNEZA.Services.Host
{
	partial class PortConfigureForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortConfigureForm));
            this.saveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.currentPortLabel = new System.Windows.Forms.Label();
            this.currentPortTextBox = new System.Windows.Forms.TextBox();
            this.portRangeGroupBox = new System.Windows.Forms.GroupBox();
            this.toPortValueLabel = new System.Windows.Forms.Label();
            this.fromPortValueLabel = new System.Windows.Forms.Label();
            this.portRangeEndTextBox = new System.Windows.Forms.TextBox();
            this.toPortLabel = new System.Windows.Forms.Label();
            this.portRangeBeginTextBox = new System.Windows.Forms.TextBox();
            this.fromPortLabel = new System.Windows.Forms.Label();
            this.dynamicPortsCheckBox = new System.Windows.Forms.CheckBox();
            this.portRangeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(61, 176);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 0;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(146, 176);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // currentPortLabel
            // 
            this.currentPortLabel.AutoSize = true;
            this.currentPortLabel.Location = new System.Drawing.Point(12, 56);
            this.currentPortLabel.Name = "currentPortLabel";
            this.currentPortLabel.Size = new System.Drawing.Size(54, 13);
            this.currentPortLabel.TabIndex = 2;
            this.currentPortLabel.Text = "User Port:";
            // 
            // currentPortTextBox
            // 
            this.currentPortTextBox.Location = new System.Drawing.Point(12, 73);
            this.currentPortTextBox.Name = "currentPortTextBox";
            this.currentPortTextBox.Size = new System.Drawing.Size(259, 20);
            this.currentPortTextBox.TabIndex = 3;
            this.currentPortTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumbersOnly_KeyPress);
            // 
            // portRangeGroupBox
            // 
            this.portRangeGroupBox.Controls.Add(this.toPortValueLabel);
            this.portRangeGroupBox.Controls.Add(this.fromPortValueLabel);
            this.portRangeGroupBox.Controls.Add(this.portRangeEndTextBox);
            this.portRangeGroupBox.Controls.Add(this.toPortLabel);
            this.portRangeGroupBox.Controls.Add(this.portRangeBeginTextBox);
            this.portRangeGroupBox.Controls.Add(this.fromPortLabel);
            this.portRangeGroupBox.Location = new System.Drawing.Point(12, 100);
            this.portRangeGroupBox.Name = "portRangeGroupBox";
            this.portRangeGroupBox.Size = new System.Drawing.Size(259, 70);
            this.portRangeGroupBox.TabIndex = 4;
            this.portRangeGroupBox.TabStop = false;
            this.portRangeGroupBox.Text = "Allowed Port Range";
            // 
            // toPortValueLabel
            // 
            this.toPortValueLabel.AutoSize = true;
            this.toPortValueLabel.Location = new System.Drawing.Point(153, 35);
            this.toPortValueLabel.Name = "toPortValueLabel";
            this.toPortValueLabel.Size = new System.Drawing.Size(88, 13);
            this.toPortValueLabel.TabIndex = 10;
            this.toPortValueLabel.Text = "toPortValueLabel";
            // 
            // fromPortValueLabel
            // 
            this.fromPortValueLabel.AutoSize = true;
            this.fromPortValueLabel.Location = new System.Drawing.Point(7, 35);
            this.fromPortValueLabel.Name = "fromPortValueLabel";
            this.fromPortValueLabel.Size = new System.Drawing.Size(99, 13);
            this.fromPortValueLabel.TabIndex = 9;
            this.fromPortValueLabel.Text = "fromPortValueLabel";
            // 
            // portRangeEndTextBox
            // 
            this.portRangeEndTextBox.Location = new System.Drawing.Point(153, 35);
            this.portRangeEndTextBox.Name = "portRangeEndTextBox";
            this.portRangeEndTextBox.Size = new System.Drawing.Size(100, 20);
            this.portRangeEndTextBox.TabIndex = 8;
            this.portRangeEndTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumbersOnly_KeyPress);
            // 
            // toPortLabel
            // 
            this.toPortLabel.AutoSize = true;
            this.toPortLabel.Location = new System.Drawing.Point(153, 18);
            this.toPortLabel.Name = "toPortLabel";
            this.toPortLabel.Size = new System.Drawing.Size(23, 13);
            this.toPortLabel.TabIndex = 7;
            this.toPortLabel.Text = "To:";
            // 
            // portRangeBeginTextBox
            // 
            this.portRangeBeginTextBox.Location = new System.Drawing.Point(6, 35);
            this.portRangeBeginTextBox.Name = "portRangeBeginTextBox";
            this.portRangeBeginTextBox.Size = new System.Drawing.Size(100, 20);
            this.portRangeBeginTextBox.TabIndex = 6;
            this.portRangeBeginTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.NumbersOnly_KeyPress);
            // 
            // fromPortLabel
            // 
            this.fromPortLabel.AutoSize = true;
            this.fromPortLabel.Location = new System.Drawing.Point(6, 18);
            this.fromPortLabel.Name = "fromPortLabel";
            this.fromPortLabel.Size = new System.Drawing.Size(33, 13);
            this.fromPortLabel.TabIndex = 5;
            this.fromPortLabel.Text = "From:";
            // 
            // dynamicPortsCheckBox
            // 
            this.dynamicPortsCheckBox.AutoSize = true;
            this.dynamicPortsCheckBox.Location = new System.Drawing.Point(15, 26);
            this.dynamicPortsCheckBox.Name = "dynamicPortsCheckBox";
            this.dynamicPortsCheckBox.Size = new System.Drawing.Size(80, 17);
            this.dynamicPortsCheckBox.TabIndex = 5;
            this.dynamicPortsCheckBox.Text = "Dynamic Ports";
            this.dynamicPortsCheckBox.UseVisualStyleBackColor = true;
            this.dynamicPortsCheckBox.CheckedChanged += new System.EventHandler(this.dynamicPorts_CheckedChanged);
            // 
            // PortConfigureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 206);
            this.Controls.Add(this.dynamicPortsCheckBox);
            this.Controls.Add(this.portRangeGroupBox);
            this.Controls.Add(this.currentPortTextBox);
            this.Controls.Add(this.currentPortLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortConfigureForm";
            this.Text = "Port Configuration";
            this.portRangeGroupBox.ResumeLayout(false);
            this.portRangeGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label currentPortLabel;
		private System.Windows.Forms.TextBox currentPortTextBox;
		private System.Windows.Forms.GroupBox portRangeGroupBox;
		private System.Windows.Forms.TextBox portRangeEndTextBox;
		private System.Windows.Forms.Label toPortLabel;
		private System.Windows.Forms.TextBox portRangeBeginTextBox;
		private System.Windows.Forms.Label fromPortLabel;
		private System.Windows.Forms.Label toPortValueLabel;
		private System.Windows.Forms.Label fromPortValueLabel;
		private System.Windows.Forms.CheckBox dynamicPortsCheckBox;
	}
}
