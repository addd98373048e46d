/*
 * Asks the user to confirm clearing device memory. Clear stays disabled until the box is ticked,
 * and its OK DialogResult is what ShowDialog returns, while closing through Cancel gives Cancel.
 * Texts come from BlueShellGlobal.Ll lookups keyed by English phrases.
 */
using System;
using System.Windows.Forms;

namespace BlueShell {

  public class FormClearDevice : Form {

    private readonly LocLanguage ll;

    private System.ComponentModel.IContainer components;
    private Button buttonOk;
    private CheckBox checkBoxClear;
    private Button buttonCancel;

    public FormClearDevice() {
      InitializeComponent();
      ll = BlueShellGlobal.Ll;
      Text = ll["Clear Device Memory"];
      buttonCancel.Text = ll["Cancel"];
      buttonOk.Text = ll["Clear"];
      checkBoxClear.Text = ll["Ok to clear all Data?"];
    }


    private void ButtonOk_Click(object sender, EventArgs e) {
      Close();
    }

    private void ButtonCancel_Click(object sender, EventArgs e) {
      Close();
    }

    private void CheckBoxClear_CheckedChanged(object sender, EventArgs e) {
      buttonOk.Enabled = checkBoxClear.Checked;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      buttonOk = new Button();
      checkBoxClear = new CheckBox();
      buttonCancel = new Button();
      SuspendLayout();
      // 
      // buttonOk
      // 
      buttonOk.DialogResult = DialogResult.OK;
      buttonOk.Enabled = false;
      buttonOk.Location = new System.Drawing.Point(12, 65);
      buttonOk.Name = "buttonOk";
      buttonOk.Size = new System.Drawing.Size(75, 23);
      buttonOk.TabIndex = 0;
      buttonOk.Text = ":Clear";
      buttonOk.UseVisualStyleBackColor = true;
      buttonOk.Click += ButtonOk_Click;
      // 
      // checkBoxClear
      // 
      checkBoxClear.AutoSize = true;
      checkBoxClear.Location = new System.Drawing.Point(12, 24);
      checkBoxClear.Name = "checkBoxClear";
      checkBoxClear.Size = new System.Drawing.Size(136, 19);
      checkBoxClear.TabIndex = 1;
      checkBoxClear.Text = ":CheckToClearDevice";
      checkBoxClear.UseVisualStyleBackColor = true;
      checkBoxClear.CheckedChanged += CheckBoxClear_CheckedChanged;
      // 
      // buttonCancel
      // 
      buttonCancel.Location = new System.Drawing.Point(107, 65);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new System.Drawing.Size(75, 23);
      buttonCancel.TabIndex = 2;
      buttonCancel.Text = ":Cancel";
      buttonCancel.UseVisualStyleBackColor = true;
      buttonCancel.Click += ButtonCancel_Click;
      // 
      // FormClearDevice
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(201, 101);
      Controls.Add(buttonCancel);
      Controls.Add(checkBoxClear);
      Controls.Add(buttonOk);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "FormClearDevice";
      StartPosition = FormStartPosition.CenterParent;
      Text = ":ClearDevice";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
