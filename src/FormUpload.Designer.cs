namespace BlueShell {
    partial class FormUpload {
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
            buttonAll = new System.Windows.Forms.Button();
            buttonIncremental = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            labelUploadLine1 = new System.Windows.Forms.Label();
            labelUploadLine2 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // buttonAll
            // 
            buttonAll.Location = new System.Drawing.Point(12, 75);
            buttonAll.Name = "buttonAll";
            buttonAll.Size = new System.Drawing.Size(75, 23);
            buttonAll.TabIndex = 0;
            buttonAll.Text = ":All Data";
            buttonAll.UseVisualStyleBackColor = true;
            buttonAll.Click += ButtonAll_Click;
            // 
            // buttonIncremental
            // 
            buttonIncremental.Enabled = false;
            buttonIncremental.Location = new System.Drawing.Point(93, 75);
            buttonIncremental.Name = "buttonIncremental";
            buttonIncremental.Size = new System.Drawing.Size(75, 23);
            buttonIncremental.TabIndex = 1;
            buttonIncremental.Text = ":Only New";
            buttonIncremental.UseVisualStyleBackColor = true;
            buttonIncremental.Click += ButtonIncremental_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.Location = new System.Drawing.Point(174, 75);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = ":Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += ButtonCancel_Click;
            // 
            // labelUploadLine1
            // 
            labelUploadLine1.AutoSize = true;
            labelUploadLine1.Location = new System.Drawing.Point(12, 18);
            labelUploadLine1.Name = "labelUploadLine1";
            labelUploadLine1.Size = new System.Drawing.Size(38, 15);
            labelUploadLine1.TabIndex = 3;
            labelUploadLine1.Text = ":Line1";
            // 
            // labelUploadLine2
            // 
            labelUploadLine2.AutoSize = true;
            labelUploadLine2.Location = new System.Drawing.Point(12, 45);
            labelUploadLine2.Name = "labelUploadLine2";
            labelUploadLine2.Size = new System.Drawing.Size(38, 15);
            labelUploadLine2.TabIndex = 4;
            labelUploadLine2.Text = ":Line2";
            // 
            // FormUpload
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(261, 109);
            Controls.Add(labelUploadLine2);
            Controls.Add(labelUploadLine1);
            Controls.Add(buttonCancel);
            Controls.Add(buttonIncremental);
            Controls.Add(buttonAll);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormUpload";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = ":Upload";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonAll;
        private System.Windows.Forms.Button buttonIncremental;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelUploadLine1;
        private System.Windows.Forms.Label labelUploadLine2;
    }
}
