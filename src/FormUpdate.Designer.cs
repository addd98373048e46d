namespace BlueShell {
    partial class FormUpdate {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdate));
            buttonClose = new System.Windows.Forms.Button();
            labelInfo = new System.Windows.Forms.Label();
            buttonVisit = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // buttonClose
            // 
            buttonClose.Location = new System.Drawing.Point(218, 86);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(186, 23);
            buttonClose.TabIndex = 0;
            buttonClose.Text = ":Close";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += ButtonClose_Click;
            // 
            // labelInfo
            // 
            labelInfo.AutoSize = true;
            labelInfo.Location = new System.Drawing.Point(12, 19);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size(56, 15);
            labelInfo.TabIndex = 1;
            labelInfo.Text = ":labelInfo";
            // 
            // buttonVisit
            // 
            buttonVisit.Location = new System.Drawing.Point(12, 86);
            buttonVisit.Name = "buttonVisit";
            buttonVisit.Size = new System.Drawing.Size(177, 23);
            buttonVisit.TabIndex = 2;
            buttonVisit.Text = ":VisitHomepage";
            buttonVisit.UseVisualStyleBackColor = true;
            buttonVisit.Click += ButtonVisit_Click;
            // 
            // FormUpdate
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(416, 121);
            Controls.Add(buttonVisit);
            Controls.Add(labelInfo);
            Controls.Add(buttonClose);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = ((System.Drawing.Icon)resources.GetObject("$this.Icon"));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormUpdate";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "FormUpdate";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.Button buttonVisit;
        private readonly LocLanguage ll = BlueShellGlobal.Ll;
    }
}
