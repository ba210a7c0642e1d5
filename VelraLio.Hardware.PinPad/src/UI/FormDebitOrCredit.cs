/*
 * A fixed modal dialog whose DialogResult carries the answer. Enter picks Credit (OK) and Escape
 * picks Debit (Cancel), so callers must read Cancel as Debit.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// Asks the operator for debit or credit. Credit closes with OK; Debit, like closing the
    /// window, closes with Cancel.
    /// </summary>
    internal class FormDebitOrCredit : Form
    {
        private Label label_Question;
        private Button button_Debit;
        private Button button_Credit;

        public FormDebitOrCredit()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_Question = new System.Windows.Forms.Label();
            this.button_Debit = new System.Windows.Forms.Button();
            this.button_Credit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Question
            // 
            this.label_Question.Location = new System.Drawing.Point(12, 12);
            this.label_Question.Name = "label_Question";
            this.label_Question.Size = new System.Drawing.Size(260, 30);
            this.label_Question.Text = "Debit or Credit?";
            this.label_Question.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button_Debit
            // 
            this.button_Debit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Debit.Location = new System.Drawing.Point(40, 52);
            this.button_Debit.Name = "button_Debit";
            this.button_Debit.Size = new System.Drawing.Size(90, 28);
            this.button_Debit.Text = "Debit";
            // 
            // button_Credit
            // 
            this.button_Credit.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Credit.Location = new System.Drawing.Point(154, 52);
            this.button_Credit.Name = "button_Credit";
            this.button_Credit.Size = new System.Drawing.Size(90, 28);
            this.button_Credit.Text = "Credit";
            // 
            // FormDebitOrCredit
            // 
            this.AcceptButton = this.button_Credit;
            this.CancelButton = this.button_Debit;
            this.ClientSize = new System.Drawing.Size(284, 92);
            this.Controls.Add(this.label_Question);
            this.Controls.Add(this.button_Debit);
            this.Controls.Add(this.button_Credit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDebitOrCredit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Card Type";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
