namespace BlueShell;

partial class FormWait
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
        components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWait));
        buttonWaitCancel = new Button();
        labelWaitInfo = new Label();
        progressBarWait = new ProgressBar();
        timerWait = new System.Windows.Forms.Timer(components);
        labelSpinner = new Label();
        SuspendLayout();
        // 
        // buttonWaitCancel
        // 
        buttonWaitCancel.Location = new Point(74, 77);
        buttonWaitCancel.Name = "buttonWaitCancel";
        buttonWaitCancel.Size = new Size(75, 23);
        buttonWaitCancel.TabIndex = 0;
        buttonWaitCancel.Text = ":Cancel";
        buttonWaitCancel.UseVisualStyleBackColor = true;
        buttonWaitCancel.Click += ButtonWaitCancel_Click;
        // 
        // labelWaitInfo
        // 
        labelWaitInfo.AutoSize = true;
        labelWaitInfo.Location = new Point(12, 9);
        labelWaitInfo.Name = "labelWaitInfo";
        labelWaitInfo.Size = new Size(56, 15);
        labelWaitInfo.TabIndex = 2;
        labelWaitInfo.Text = ":labelInfo";
        // 
        // progressBarWait
        // 
        progressBarWait.Location = new Point(12, 41);
        progressBarWait.Maximum = 0;
        progressBarWait.Name = "progressBarWait";
        progressBarWait.Size = new Size(207, 23);
        progressBarWait.Style = ProgressBarStyle.Continuous;
        progressBarWait.TabIndex = 3;
        progressBarWait.Visible = false;
        // 
        // timerWait
        // 
        timerWait.Tick += TimerWait_Tick;
        // 
        // labelSpinner
        // 
        labelSpinner.AutoSize = true;
        labelSpinner.Font = new Font("Segoe MDL2 Assets", 9F, FontStyle.Regular, GraphicsUnit.Point);
        labelSpinner.Location = new Point(185, 9);
        labelSpinner.Name = "labelSpinner";
        labelSpinner.Size = new Size(23, 12);
        labelSpinner.TabIndex = 4;
        labelSpinner.Text = "XXX";
        labelSpinner.TextAlign = ContentAlignment.MiddleRight;
        // 
        // FormWait
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(231, 112);
        Controls.Add(labelSpinner);
        Controls.Add(progressBarWait);
        Controls.Add(labelWaitInfo);
        Controls.Add(buttonWaitCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormWait";
        StartPosition = FormStartPosition.CenterParent;
        Text = "FormWait";
        FormClosing += FormWait_FormClosing;
        ResumeLayout(false);
        PerformLayout();
    }

    private Button buttonWaitCancel;
    private Label labelWaitInfo;
    private ProgressBar progressBarWait;
    private System.Windows.Forms.Timer timerWait;
    private Label labelSpinner;
}
