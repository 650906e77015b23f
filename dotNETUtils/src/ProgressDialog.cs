/*
 * Shows a fixed tool window with a message label, a percentage progress bar and a Cancel button
 * for reporting on a task. Each public setter wraps its control change in a delegate and passes it
 * to uiUpdater.Invoke, and the private methods ending in 0 do the actual work. Clicking Cancel
 * only sets a flag that callers read through IsCanceled; the dialog itself stops nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dotNETUtils {
    public class ProgressDialog : Form, TaskMonitor {
        /// <summary>
        /// Set only by the Cancel click and never reset, so the dialog stays canceled once clicked.
        /// </summary>
        private bool canceled;
        private UIUpdater uiUpdater;
        private System.ComponentModel.IContainer components;
        private Label lMessage;
        private ProgressBar progressBar1;
        private Button bCancel;

        public ProgressDialog() {
            InitializeComponent();
            uiUpdater = new UIUpdater(this);
        }

        public bool IsCanceled() {
            return canceled;
        }

        public void SetMessage(string value) {
            uiUpdater.Invoke(new Action(delegate { lMessage.Text = value; }));
        }

        /// <summary>
        /// Declared with new, so this replaces Form.Close only when called through a ProgressDialog
        /// reference; a call through a Form reference goes straight to the base method.
        /// </summary>
        public new void Close() {
            uiUpdater.Invoke(new Action(delegate { base.Close(); }));
        }

        public new void Hide() {
            uiUpdater.Invoke(new Action(delegate { base.Hide(); }));
        }

        private void SetMessage0(string text) {
            lMessage.Text = text;
        }

        public void UpdateProgress(long done, long total) {
            uiUpdater.Invoke(new Action(delegate { UpdateProgress0(done, total); }));
        }

        private void UpdateProgress0(long done, long total) {
            // A marquee bar does not show Value, so the first numeric update switches it to
            // continuous.
            if (progressBar1.Style == ProgressBarStyle.Marquee) {
                progressBar1.Style = ProgressBarStyle.Continuous;
            }
            // For example, done 3 of total 4 gives 75; the value is clamped to 0..100 here and two
            // lines below.
            int value = Math.Max(0, (int) (100.0*done/total));
            Console.WriteLine(value);
            progressBar1.Value = Math.Min(100,value);
        }

        private void bCancel_Click(object sender, EventArgs e) {
            bCancel.Cursor = Cursors.WaitCursor;
            canceled = true;
        }

        public void SetProgressIndetermined(bool val) {
            uiUpdater.Invoke(new Action(delegate { SetProgressIndetermined0(val); }));
        }

        private void SetProgressIndetermined0(bool val) {
            if (val) {
                progressBar1.Style = ProgressBarStyle.Marquee;
            } else {
                progressBar1.Style = ProgressBarStyle.Continuous;
            }
        }

        public void SetCancelEnabled(bool enabled) {
            uiUpdater.Invoke(new Action(delegate { SetCancelEnabled0(enabled);}));
        }

        private void SetCancelEnabled0(bool enabled) {
            bCancel.Enabled = enabled;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            lMessage = new Label();
            progressBar1 = new ProgressBar();
            bCancel = new Button();
            SuspendLayout();
            // 
            // lMessage
            // 
            lMessage.AutoSize = true;
            lMessage.Location = new Point(12, 14);
            lMessage.Name = "lMessage";
            lMessage.Size = new Size(35, 13);
            lMessage.TabIndex = 0;
            lMessage.Text = "label1";
            // 
            // progressBar1
            // 
            progressBar1.Location = new Point(12, 30);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(343, 21);
            progressBar1.TabIndex = 1;
            // 
            // bCancel
            // 
            bCancel.Location = new Point(280, 70);
            bCancel.Name = "bCancel";
            bCancel.Size = new Size(75, 23);
            bCancel.TabIndex = 2;
            bCancel.Text = "Cancel";
            bCancel.UseVisualStyleBackColor = true;
            bCancel.Click += new EventHandler(bCancel_Click);
            // 
            // ProgressDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(367, 105);
            Controls.Add(bCancel);
            Controls.Add(progressBar1);
            Controls.Add(lMessage);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "ProgressDialog";
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
