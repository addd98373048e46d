namespace BlueShell;

partial class FormZweipunkt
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
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormZweipunkt));
        buttonOK = new Button();
        pictureBox1 = new PictureBox();
        textBoxY2 = new TextBox();
        labelSollY2 = new Label();
        textBoxY1 = new TextBox();
        labelSollY1 = new Label();
        textBoxMeasureX1 = new TextBox();
        labelMeasureX1 = new Label();
        textBoxMeasureX2 = new TextBox();
        labelMeasureX2 = new Label();
        buttonMeasureX1 = new Button();
        buttonMeasureX2 = new Button();
        buttonCancel = new Button();
        textBoxOffset = new TextBox();
        textBoxMulti = new TextBox();
        labelOffset = new Label();
        labelMulti = new Label();
        buttonCalculate = new Button();
        toolTip2P = new ToolTip(components);
        ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
        SuspendLayout();
        // 
        // buttonOK
        // 
        buttonOK.DialogResult = DialogResult.OK;
        buttonOK.Enabled = false;
        buttonOK.Location = new Point(106, 226);
        buttonOK.Name = "buttonOK";
        buttonOK.Size = new Size(122, 23);
        buttonOK.TabIndex = 0;
        buttonOK.Text = ":Uebernehmen";
        buttonOK.UseVisualStyleBackColor = true;
        buttonOK.Click += ButtonOK_Click;
        // 
        // pictureBox1
        // 
        pictureBox1.Image = Properties.Resources.Zweipunkt;
        pictureBox1.Location = new Point(146, 12);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new Size(159, 108);
        pictureBox1.TabIndex = 1;
        pictureBox1.TabStop = false;
        // 
        // textBoxY2
        // 
        textBoxY2.Location = new Point(12, 29);
        textBoxY2.MaxLength = 12;
        textBoxY2.Name = "textBoxY2";
        textBoxY2.Size = new Size(118, 23);
        textBoxY2.TabIndex = 2;
        // 
        // labelSollY2
        // 
        labelSollY2.AutoSize = true;
        labelSollY2.Location = new Point(12, 8);
        labelSollY2.Name = "labelSollY2";
        labelSollY2.Size = new Size(42, 15);
        labelSollY2.TabIndex = 3;
        labelSollY2.Text = ":SollY2";
        // 
        // textBoxY1
        // 
        textBoxY1.Location = new Point(12, 79);
        textBoxY1.MaxLength = 12;
        textBoxY1.Name = "textBoxY1";
        textBoxY1.Size = new Size(118, 23);
        textBoxY1.TabIndex = 4;
        // 
        // labelSollY1
        // 
        labelSollY1.AutoSize = true;
        labelSollY1.Location = new Point(12, 58);
        labelSollY1.Name = "labelSollY1";
        labelSollY1.Size = new Size(42, 15);
        labelSollY1.TabIndex = 5;
        labelSollY1.Text = ":SollY1";
        // 
        // textBoxMeasureX1
        // 
        textBoxMeasureX1.Location = new Point(146, 152);
        textBoxMeasureX1.MaxLength = 12;
        textBoxMeasureX1.Name = "textBoxMeasureX1";
        textBoxMeasureX1.Size = new Size(118, 23);
        textBoxMeasureX1.TabIndex = 6;
        // 
        // labelMeasureX1
        // 
        labelMeasureX1.AutoSize = true;
        labelMeasureX1.Location = new Point(169, 130);
        labelMeasureX1.Name = "labelMeasureX1";
        labelMeasureX1.Size = new Size(73, 15);
        labelMeasureX1.TabIndex = 7;
        labelMeasureX1.Text = ":MesswertX1";
        // 
        // textBoxMeasureX2
        // 
        textBoxMeasureX2.Location = new Point(269, 152);
        textBoxMeasureX2.MaxLength = 12;
        textBoxMeasureX2.Name = "textBoxMeasureX2";
        textBoxMeasureX2.Size = new Size(118, 23);
        textBoxMeasureX2.TabIndex = 8;
        // 
        // labelMeasureX2
        // 
        labelMeasureX2.AutoSize = true;
        labelMeasureX2.Location = new Point(278, 130);
        labelMeasureX2.Name = "labelMeasureX2";
        labelMeasureX2.Size = new Size(73, 15);
        labelMeasureX2.TabIndex = 9;
        labelMeasureX2.Text = ":MesswertX2";
        // 
        // buttonMeasureX1
        // 
        buttonMeasureX1.Location = new Point(167, 181);
        buttonMeasureX1.Name = "buttonMeasureX1";
        buttonMeasureX1.Size = new Size(75, 23);
        buttonMeasureX1.TabIndex = 10;
        buttonMeasureX1.Text = ":Measure";
        buttonMeasureX1.UseVisualStyleBackColor = true;
        buttonMeasureX1.Click += ButtonMeasureX1_Click;
        // 
        // buttonMeasureX2
        // 
        buttonMeasureX2.Location = new Point(291, 182);
        buttonMeasureX2.Name = "buttonMeasureX2";
        buttonMeasureX2.Size = new Size(75, 23);
        buttonMeasureX2.TabIndex = 11;
        buttonMeasureX2.Text = ":Measure";
        buttonMeasureX2.UseVisualStyleBackColor = true;
        buttonMeasureX2.Click += ButtonMeasureX2_Click;
        // 
        // buttonCancel
        // 
        buttonCancel.DialogResult = DialogResult.Cancel;
        buttonCancel.Location = new Point(312, 226);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new Size(75, 23);
        buttonCancel.TabIndex = 12;
        buttonCancel.Text = ":Cancel";
        buttonCancel.UseVisualStyleBackColor = true;
        // 
        // textBoxOffset
        // 
        textBoxOffset.Enabled = false;
        textBoxOffset.Location = new Point(12, 135);
        textBoxOffset.Name = "textBoxOffset";
        textBoxOffset.Size = new Size(118, 23);
        textBoxOffset.TabIndex = 13;
        // 
        // textBoxMulti
        // 
        textBoxMulti.Enabled = false;
        textBoxMulti.Location = new Point(12, 186);
        textBoxMulti.Name = "textBoxMulti";
        textBoxMulti.Size = new Size(118, 23);
        textBoxMulti.TabIndex = 14;
        // 
        // labelOffset
        // 
        labelOffset.AutoSize = true;
        labelOffset.Location = new Point(12, 114);
        labelOffset.Name = "labelOffset";
        labelOffset.Size = new Size(42, 15);
        labelOffset.TabIndex = 15;
        labelOffset.Text = ":Offset";
        // 
        // labelMulti
        // 
        labelMulti.AutoSize = true;
        labelMulti.Location = new Point(12, 165);
        labelMulti.Name = "labelMulti";
        labelMulti.Size = new Size(38, 15);
        labelMulti.TabIndex = 16;
        labelMulti.Text = ":Multi";
        // 
        // buttonCalculate
        // 
        buttonCalculate.Location = new Point(12, 226);
        buttonCalculate.Name = "buttonCalculate";
        buttonCalculate.Size = new Size(88, 23);
        buttonCalculate.TabIndex = 17;
        buttonCalculate.Text = ":Calculate";
        buttonCalculate.UseVisualStyleBackColor = true;
        buttonCalculate.Click += ButtonCalculate_Click;
        // 
        // toolTip2P
        // 
        toolTip2P.AutomaticDelay = 250;
        toolTip2P.AutoPopDelay = 5000;
        toolTip2P.InitialDelay = 250;
        toolTip2P.ReshowDelay = 50;
        // 
        // FormZweipunkt
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(406, 261);
        Controls.Add(buttonCalculate);
        Controls.Add(labelMulti);
        Controls.Add(labelOffset);
        Controls.Add(textBoxMulti);
        Controls.Add(textBoxOffset);
        Controls.Add(buttonCancel);
        Controls.Add(buttonMeasureX2);
        Controls.Add(buttonMeasureX1);
        Controls.Add(labelMeasureX2);
        Controls.Add(textBoxMeasureX2);
        Controls.Add(labelMeasureX1);
        Controls.Add(textBoxMeasureX1);
        Controls.Add(labelSollY1);
        Controls.Add(textBoxY1);
        Controls.Add(labelSollY2);
        Controls.Add(textBoxY2);
        Controls.Add(pictureBox1);
        Controls.Add(buttonOK);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormZweipunkt";
        StartPosition = FormStartPosition.CenterParent;
        Text = ":Form2Point";
        ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    private Button buttonOK;
    private PictureBox pictureBox1;
    private TextBox textBoxY2;
    private Label labelSollY2;
    private TextBox textBoxY1;
    private Label labelSollY1;
    private TextBox textBoxMeasureX1;
    private Label labelMeasureX1;
    private TextBox textBoxMeasureX2;
    private Label labelMeasureX2;
    private Button buttonMeasureX1;
    private Button buttonMeasureX2;
    private Button buttonCancel;
    private TextBox textBoxOffset;
    private TextBox textBoxMulti;
    private Label labelOffset;
    private Label labelMulti;
    private Button buttonCalculate;
    private ToolTip toolTip2P;
}
