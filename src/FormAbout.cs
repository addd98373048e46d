/*
 * Shows a fixed-size dialog whose label text and captions are built at construction from localised
 * strings and global constants. Both link buttons pass their address to OpenUrl, which asks the
 * shell to open it and turns any failure into a sound and a message box rather than an exception.
 */
using System.Diagnostics;

namespace BlueShell;

/// <summary>
/// Info dialog: version, copyright, help text, the homepage and support links, and where the program
/// runs from.
/// </summary>
public class FormAbout : Form
{
    private readonly LocLanguage ll = BlueShellGlobal.Ll;

    private Label labelAbout;
    private Button buttonHomepage;
    private Button buttonHelp;
    /// <summary>
    /// Closes the dialog through its DialogResult, so it needs no click handler.
    /// </summary>
    private Button buttonOk;

    public FormAbout()
    {
        InitializeComponent();
        Text = ll["Info"];
        labelAbout.Text = "BlueShell " + ll["Version"] + " " + BlueShellGlobal.VERSION + "\r\n" + BlueShellGlobal.COPYRIGHT + "\r\n\r\n"
            + BlueShellGlobal.HELP + "\r\n\r\n"
            + ll["Homepage"] + ": " + BlueShellGlobal.HOMEPAGE + "\r\n"
            + ll["Help and Support"] + ": " + BlueShellGlobal.HELPANDSUPPORT + "\r\n\r\n"
            + ll["APP Location"] + ": " + Application.ExecutablePath;
        buttonHomepage.Text = ll["Connect Homepage"];
        buttonHelp.Text = ll["Help and Support"];
        buttonOk.Text = ll["OK"];
    }

    private void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute lets the shell open the address with its registered handler instead
            // of starting it as a program file.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception e)
        {
            NormeVik.PlayExclamation();
            MessageBox.Show(ll["Problem with URL"] + ": '" + url + "'\r\n" + e.Message, "BlueShell - Error");
        }
    }

    private void ButtonHomepage_Click(object? sender, EventArgs e) => OpenUrl(BlueShellGlobal.HOMEPAGE);

    private void ButtonHelp_Click(object? sender, EventArgs e) => OpenUrl(BlueShellGlobal.HELPANDSUPPORT);

    private void InitializeComponent()
    {
        labelAbout = new Label();
        buttonHomepage = new Button();
        buttonHelp = new Button();
        buttonOk = new Button();
        SuspendLayout();
        // 
        // labelAbout
        // 
        labelAbout.Location = new Point(12, 12);
        labelAbout.Name = "labelAbout";
        labelAbout.Size = new Size(476, 170);
        labelAbout.Text = ":About";
        // 
        // buttonHomepage
        // 
        buttonHomepage.Location = new Point(12, 190);
        buttonHomepage.Name = "buttonHomepage";
        buttonHomepage.Size = new Size(150, 23);
        buttonHomepage.TabIndex = 1;
        buttonHomepage.Text = ":Homepage";
        buttonHomepage.UseVisualStyleBackColor = true;
        buttonHomepage.Click += ButtonHomepage_Click;
        // 
        // buttonHelp
        // 
        buttonHelp.Location = new Point(170, 190);
        buttonHelp.Name = "buttonHelp";
        buttonHelp.Size = new Size(150, 23);
        buttonHelp.TabIndex = 2;
        buttonHelp.Text = ":Help";
        buttonHelp.UseVisualStyleBackColor = true;
        buttonHelp.Click += ButtonHelp_Click;
        // 
        // buttonOk
        // 
        buttonOk.DialogResult = DialogResult.OK;
        buttonOk.Location = new Point(413, 190);
        buttonOk.Name = "buttonOk";
        buttonOk.Size = new Size(75, 23);
        buttonOk.TabIndex = 0;
        buttonOk.Text = ":OK";
        buttonOk.UseVisualStyleBackColor = true;
        // 
        // FormAbout
        // 
        AcceptButton = buttonOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(500, 225);
        Controls.Add(buttonOk);
        Controls.Add(buttonHelp);
        Controls.Add(buttonHomepage);
        Controls.Add(labelAbout);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "FormAbout";
        StartPosition = FormStartPosition.CenterParent;
        Text = ":About";
        ResumeLayout(false);
    }
}
