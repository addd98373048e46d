/*
 * A modal prompt that asks for one line of text, up to 60 characters. The constructor sets the
 * title, the question, a preset answer and localized button captions. OK, or Enter in the box,
 * copies the text to userInput and closes with OK. Cancel closes with userInput left as "".
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BlueShell;

public class FormInput : Form
{
	private readonly LocLanguage ll;

	public string? userInput;

	private IContainer? components;

	private Button? buttonOk;

	private Button? buttonCancel;

	private Label? labelQuestion;

	private TextBox? textBoxInput;

	public FormInput(string header, string question, string preset = "")
	{
		InitializeComponent();
		ll = BlueShellGlobal.Ll;
		Text = header;
		labelQuestion.Text = question;
		textBoxInput.Text = preset;
		userInput = "";
		buttonCancel.Text = ll["Cancel"];
		buttonOk.Text = ll["OK"];
	}

	private void ButtonOk_Click(object? sender, EventArgs e)
	{
		userInput = textBoxInput.Text;
		DialogResult = DialogResult.OK;
		Close();
	}

	private void ButtonCancel_Click(object? sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void TextBoxInput_KeyPress(object? sender, KeyPressEventArgs e)
	{
		// Enter is handled here and marked handled, so it does not reach the text box.
		if (e.KeyChar == '\n' || e.KeyChar == '\r')
		{
			ButtonOk_Click(null, null);
			e.Handled = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInput));
		buttonOk = new System.Windows.Forms.Button();
		buttonCancel = new System.Windows.Forms.Button();
		labelQuestion = new System.Windows.Forms.Label();
		textBoxInput = new System.Windows.Forms.TextBox();
		SuspendLayout();
		buttonOk.Location = new System.Drawing.Point(12, 107);
		buttonOk.Name = "buttonOk";
		buttonOk.Size = new System.Drawing.Size(75, 23);
		buttonOk.TabIndex = 0;
		buttonOk.Text = ":OK";
		buttonOk.UseVisualStyleBackColor = true;
		buttonOk.Click += ButtonOk_Click;
		buttonCancel.Location = new System.Drawing.Point(204, 107);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new System.Drawing.Size(75, 23);
		buttonCancel.TabIndex = 1;
		buttonCancel.Text = ":Cancel";
		buttonCancel.UseVisualStyleBackColor = true;
		buttonCancel.Click += ButtonCancel_Click;
		labelQuestion.AutoSize = true;
		labelQuestion.Location = new System.Drawing.Point(12, 9);
		labelQuestion.Name = "labelQuestion";
		labelQuestion.Size = new System.Drawing.Size(58, 15);
		labelQuestion.TabIndex = 2;
		labelQuestion.Text = ":Question";
		textBoxInput.Location = new System.Drawing.Point(12, 67);
		textBoxInput.MaxLength = 60;
		textBoxInput.Name = "textBoxInput";
		textBoxInput.Size = new System.Drawing.Size(267, 23);
		textBoxInput.TabIndex = 3;
		textBoxInput.KeyPress += TextBoxInput_KeyPress;
		AutoScaleDimensions = new System.Drawing.SizeF(7f, 15f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		ClientSize = new System.Drawing.Size(301, 142);
		Controls.Add(textBoxInput);
		Controls.Add(labelQuestion);
		Controls.Add(buttonCancel);
		Controls.Add(buttonOk);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormPinInput";
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = ":FormInput";
		ResumeLayout(false);
		PerformLayout();
	}
}
