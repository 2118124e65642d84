/*
 * Shows a modal error dialog for an exception. A static Show call builds the form, writes the
 * whole exception chain into a read-only text box, starts an optional countdown and blocks in
 * ShowDialog. The countdown closes the dialog unless the user double-clicks its label or types in
 * an input box. Generate report gathers the error text and the optional site, e-mail, steps and
 * zipped data directory into a mail message, renders it as text onto the clipboard, and closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace DolotoSupport
{
    public class DolotoUnifiedExceptionMessageBox : Form
    {
        /// <summary>
        /// Seconds left before auto-close, set by SetTimeout and decremented once per timer tick,
        /// which fires every 1000 ms.
        /// </summary>
        private int timeout;

        private DolotoUnifiedExceptionMessageBox() {
            InitializeComponent();
        }

        /// <summary>
        /// Appends the message, target site and stack trace of e below any existing lines, each
        /// split on CR/LF with blank entries dropped, then recurses into InnerException so the
        /// chain is listed outermost first.
        /// </summary>
        private void AddException(Exception e, int level)
        {
            string [] lines = e.Message.Split(new char[]{'\n','\r'}, StringSplitOptions.RemoveEmptyEntries);
            // StackTrace is null for an exception that was never thrown, so the empty-string
            // fallback simply contributes no lines.
            string [] stacktrace = (e.StackTrace ?? "").Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            string[] tsite = (e.TargetSite != null ? e.TargetSite.ToString() : "").Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> elines = new List<string>();
            // Assigning Lines replaces the whole text, so the earlier lines are read back first to
            // keep outer exceptions already written.
            if (rtbErrorMessage.Lines != null)
                elines.AddRange(rtbErrorMessage.Lines);
            elines.AddRange(lines);
            elines.Add("");
            elines.AddRange(tsite);
            elines.Add("");
            elines.AddRange(stacktrace);
            // Three blank lines separate one exception's block from the next one in the chain.
            elines.Add("");
            elines.Add("");
            elines.Add("");
            rtbErrorMessage.Lines = elines.ToArray();
            if (e.InnerException != null)
                AddException(e.InnerException, level + 1);
        }

        /// <summary>
        /// Uses a 30-second countdown.
        /// </summary>
        public static void ShowLibraryException(string m, Exception e)
        {
            ShowLibraryException(m, e, 30);
        }


        /// <summary>
        /// Blocks until the dialog closes. The text is filled before SetTimeout starts the timer,
        /// and the timer only ticks inside the modal loop that ShowDialog runs.
        /// </summary>
        public static void ShowLibraryException(string m, Exception e, int timeout)
        {
            DolotoUnifiedExceptionMessageBox emb = new DolotoUnifiedExceptionMessageBox();
            emb.lblDescriptiveMessage.Text = "Doloto has detected a severe error.\n\n" +
                "You can report this error to help Doloto developers learn what happened.\n\n" +
                "To report this error:\n" +
                "1. Click in the Describe the Steps text-box and tell us what you were\n" +
                "doing when the error occurred.\n" +
                "2. Optionally, enter a Web site URL you were instrumenting, and the\n" +
                "directory where the profile data was being saved.\n" +
                "3. Optionally, include your email address if you want to allow Doloto\n" +
                "developers to contact you about this error.\n" +
                "4. Click the Generate Report button.\n" +
                "This will copy the error report below onto your clipboard.\n"+ 
                "5. Another message will appear with instructions about how to send the\n" +
                "error report to Example Labs.\n\n" +
                "Example Labs will only use this data to improve Doloto.";
            emb.AddException(e, 0);            
            emb.SetTimeout(timeout);
            emb.ShowDialog();
        }
        public static void ShowTerminatingException(string m, Exception e)
        {
            ShowTerminatingException(m, e, 30);
        }


       
        /// <summary>
        /// Same flow as ShowLibraryException; only the label text differs, stating the program must
        /// close, and the method itself still just returns after the dialog closes.
        /// </summary>
        public static void ShowTerminatingException(string m, Exception e, int timeout)
        {
            DolotoUnifiedExceptionMessageBox emb = new DolotoUnifiedExceptionMessageBox();
            emb.lblDescriptiveMessage.Text = "Doloto has detected a severe error and needs to be closed.\n\n" +
                "You can report this error to help Doloto developers learn what happened.\n\n" +
                "To report this error:\n" +
                "1. Click in the Describe the Steps text-box and tell us what you were\n" +
                "doing when the error occurred.\n" +
                "2. Optionally, enter a Web site URL you were instrumenting, and the\n" +
                "directory where the profile data was being saved.\n" +
                "3. Optionally, include your email address if you want to allow Doloto\n" +
                "developers to contact you about this error.\n" +
                "4. Click the Generate Report button.\n" +
                "This will copy the error report below onto your clipboard.\n"+
                "5. Another message will appear with instructions about how to send the\n" +
                "error report to Example Labs.\n\n" +
                "Example Labs will only use this data to improve Doloto.";
            emb.AddException(e, 0);
            emb.SetTimeout(timeout);
            emb.ShowDialog();
        }

        /// <summary>
        /// A zero or negative timeout leaves the timer off and the label hidden, so the dialog
        /// stays open until closed by hand. The label's Tag holds the format string with {0} for
        /// seconds, which lets Text be rebuilt on every tick.
        /// </summary>
        private void SetTimeout(int timeout)
        {
            this.timeout = timeout;
            if (timeout <= 0)
                return;
            tmrTimeout.Enabled = true;
            lblRemainingTime.Visible = true;
            lblRemainingTime.Text = String.Format(lblRemainingTime.Tag.ToString(), timeout);
        }

        private void tmrTimeout_Tick(object sender, EventArgs e)
        {
            // Decrement, then test: with timeout 3, the ticks give 2, 1 and 0, and the third tick
            // closes the form. The label is still updated afterwards, showing 0.
            if ((timeout = timeout - 1) == 0)
            {
                tmrTimeout.Enabled = false;
                Close();
            }
            lblRemainingTime.Text = String.Format(lblRemainingTime.Tag.ToString(), timeout);
        }

        /// <summary>
        /// Double-clicking the countdown cancels auto-close; the form then stays until Close or
        /// Generate report.
        /// </summary>
        private void lblRemainingTime_DoubleClick(object sender, EventArgs e)
        {
            tmrTimeout.Enabled = false;
            lblRemainingTime.Visible = false;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnDataDir_Click(object sender, EventArgs e)
        {
            // Browsing starts at the user's profile directory; cancelling keeps whatever text was
            // there.
            fbdDataDirectory.SelectedPath = Environment.GetEnvironmentVariable("USERPROFILE");
            if (fbdDataDirectory.ShowDialog(this) == DialogResult.OK)
            {
                txtDataDirectory.Text = fbdDataDirectory.SelectedPath;
            }
        }

        private System.Net.Mail.MailMessage CreateExceptionReport()
        {

            // Default sender used when the typed e-mail does not parse; MailAddress throws on
            // empty or malformed input, and the empty catch keeps this default.
            System.Net.Mail.MailAddress mma = new System.Net.Mail.MailAddress("Doloto User <user@doloto>");
            try
            {
                mma = new System.Net.Mail.MailAddress(txtEMail.Text);
            }
            catch { };
            System.Net.Mail.MailMessage mm = new System.Net.Mail.MailMessage(mma.Address, "reports@support.example");
            mm.Subject = "[Exception Report]";
            
            StringBuilder message = new StringBuilder();
            message.AppendLine(String.Format("website: {0}", txtWebSite.Text));
            message.AppendLine();
            message.AppendLine("stack trace:");
            message.AppendLine(String.Join("\r\n", rtbErrorMessage.Lines));
            message.AppendLine();
            message.AppendLine("details:");
            message.AppendLine(String.Join("\n", rtbDetails.Lines));
            mm.Body = message.ToString();
            // The attachment is added only when a directory is given. Any exception from
            // compressing it or attaching it is swallowed, so the report is still produced without
            // the zip.
            if (txtDataDirectory.Text != "")
            {
                try
                {
                    DolotoDataCodec ddc = new DolotoDataCodec(txtDataDirectory.Text);
                    System.IO.MemoryStream ms = ddc.CompressFiles();
                    mm.Attachments.Add(new System.Net.Mail.Attachment(ms, "doloto.data.zip"));
                }
                catch
                {
                }

            }
            return mm;
            
        }

        /// <summary>
        /// Renders the mail as plain text for the clipboard, since it is never sent. Each
        /// attachment is read in 78-byte chunks and each chunk is Base64-encoded on its own line;
        /// 78 bytes is 26 three-byte groups, which gives 104 characters.
        /// </summary>
        private static string Message2String(System.Net.Mail.MailMessage mm)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(String.Format("From..........: {0}", mm.From));
            // The constructor above set exactly one recipient, so index 0 exists.
            sb.AppendLine(String.Format("To............: {0}", mm.To[0]));
            sb.AppendLine(String.Format("Subject.......: {0}", mm.Subject));
            sb.AppendLine("Body..........:");
            sb.AppendLine(mm.Body);
            sb.AppendLine("Attachments...:");
            foreach (System.Net.Mail.Attachment a in mm.Attachments)
            {
                sb.AppendLine(String.Format("File {0}", a.Name));
                System.IO.Stream s = a.ContentStream;
                byte[] bytes = new byte[78];
                int count;
                do
                {
                    count = s.Read(bytes, 0, bytes.Length);
                    sb.AppendLine(Convert.ToBase64String(bytes, 0, count, Base64FormattingOptions.None));
                } while (count >= bytes.Length);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // The countdown is stopped first so the form cannot auto-close while the report is
            // built or while the message box below is open.
            tmrTimeout.Enabled = false;

            System.Net.Mail.MailMessage mm = CreateExceptionReport(); 
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.StringFormat, Message2String(mm));
            MessageBox.Show("A log message has been assembled and is available on your clipboard. Please paste it on an e-mail message and send it to \"reports@support.example\" (this e-mail is also available on the assembled message).", "Thank You", MessageBoxButtons.OK);
            Close();
        }

        /// <summary>
        /// Shared KeyPress handler for the web site, data directory, e-mail and details boxes: any
        /// typing cancels the countdown, so typed text is not lost to auto-close.
        /// </summary>
        private void InputTextBoxes_KeyPress(object sender, KeyPressEventArgs e)
        {
            tmrTimeout.Enabled = false;
            lblRemainingTime.Visible = false;
        }

        private void lblDescriptiveMessage_Layout(object sender, LayoutEventArgs e)
        {
            // The error box goes below the AutoSize descriptive label, with the same gap as
            // between the steps label and the details box: 140 - (121 + 15) = 4. Its height leaves
            // the bottom margin rtbDetails has in its group: 379 - 140 - 233 = 6.
            rtbErrorMessage.Top = lblDescriptiveMessage.Top + lblDescriptiveMessage.Size.Height + (rtbDetails.Top-(lblStepsToReproduce.Top + lblStepsToReproduce.Height));
            rtbErrorMessage.Height = grpExceptionInfo.Height - rtbErrorMessage.Top - (grpDetailed.Height - rtbDetails.Top - rtbDetails.Height);
        }

        #region PseudoInternals

        /// <summary>
        /// Owns the timer, so Dispose releases the timer through this container.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Button btnSend;
        private Button btnClose;
        private Label lblRemainingTime;
        private Timer tmrTimeout;
        private FolderBrowserDialog fbdDataDirectory;
        private Label lblDescriptiveMessage;
        private RichTextBox rtbErrorMessage;
        private GroupBox grpExceptionInfo;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label lblStepsToReproduce;
        private Label label8;
        private TextBox txtWebSite;
        private TextBox txtDataDirectory;
        private TextBox txtEMail;
        private RichTextBox rtbDetails;
        private Button btnDataDir;
        private GroupBox grpDetailed;



        #endregion PseudoInternals


        /// <summary>
        /// Only the container is disposed here; child controls are disposed by the base
        /// Form.Dispose.
        /// </summary>
        protected override void Dispose( bool disposing)
        {
            if ( disposing && ( components!=null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed-size dialog. The left group holds the descriptive label and the
        /// read-only error box, the right group holds the optional inputs, and the countdown
        /// label's Tag carries the format string that SetTimeout and the tick handler fill in.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblRemainingTime = new System.Windows.Forms.Label();
            this.tmrTimeout = new System.Windows.Forms.Timer(this.components);
            this.fbdDataDirectory = new System.Windows.Forms.FolderBrowserDialog();
            this.lblDescriptiveMessage = new System.Windows.Forms.Label();
            this.rtbErrorMessage = new System.Windows.Forms.RichTextBox();
            this.grpExceptionInfo = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblStepsToReproduce = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.txtWebSite = new System.Windows.Forms.TextBox();
            this.txtDataDirectory = new System.Windows.Forms.TextBox();
            this.txtEMail = new System.Windows.Forms.TextBox();
            this.rtbDetails = new System.Windows.Forms.RichTextBox();
            this.btnDataDir = new System.Windows.Forms.Button();
            this.grpDetailed = new System.Windows.Forms.GroupBox();
            this.grpExceptionInfo.SuspendLayout();
            this.grpDetailed.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSend
            // 
            this.btnSend.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSend.Location = new System.Drawing.Point(437, 391);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(229, 27);
            this.btnSend.TabIndex = 15;
            this.btnSend.Text = "Generate report...";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(673, 391);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(87, 27);
            this.btnClose.TabIndex = 16;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblRemainingTime
            // 
            this.lblRemainingTime.AutoSize = true;
            this.lblRemainingTime.Location = new System.Drawing.Point(16, 403);
            this.lblRemainingTime.Name = "lblRemainingTime";
            this.lblRemainingTime.Size = new System.Drawing.Size(352, 15);
            this.lblRemainingTime.TabIndex = 17;
            this.lblRemainingTime.Tag = "Closing window in {0} seconds (the report will not be generated).";
            this.lblRemainingTime.Text = "Closing window in 0 seconds (the report will not be generated).";
            this.lblRemainingTime.Visible = false;
            this.lblRemainingTime.DoubleClick += new System.EventHandler(this.lblRemainingTime_DoubleClick);
            // 
            // tmrTimeout
            // 
            this.tmrTimeout.Interval = 1000;
            this.tmrTimeout.Tick += new System.EventHandler(this.tmrTimeout_Tick);
            // 
            // lblDescriptiveMessage
            // 
            this.lblDescriptiveMessage.AutoSize = true;
            this.lblDescriptiveMessage.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.lblDescriptiveMessage.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDescriptiveMessage.Location = new System.Drawing.Point(6, 19);
            this.lblDescriptiveMessage.Name = "lblDescriptiveMessage";
            this.lblDescriptiveMessage.Size = new System.Drawing.Size(49, 15);
            this.lblDescriptiveMessage.TabIndex = 19;
            this.lblDescriptiveMessage.Text = "label14";
            this.lblDescriptiveMessage.Layout += new System.Windows.Forms.LayoutEventHandler(this.lblDescriptiveMessage_Layout);
            // 
            // rtbErrorMessage
            // 
            this.rtbErrorMessage.BackColor = System.Drawing.SystemColors.Window;
            this.rtbErrorMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtbErrorMessage.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbErrorMessage.Location = new System.Drawing.Point(9, 53);
            this.rtbErrorMessage.Name = "rtbErrorMessage";
            this.rtbErrorMessage.ReadOnly = true;
            this.rtbErrorMessage.Size = new System.Drawing.Size(406, 159);
            this.rtbErrorMessage.TabIndex = 20;
            this.rtbErrorMessage.Text = "";
            this.rtbErrorMessage.WordWrap = false;
            // 
            // grpExceptionInfo
            // 
            this.grpExceptionInfo.Controls.Add(this.rtbErrorMessage);
            this.grpExceptionInfo.Controls.Add(this.lblDescriptiveMessage);
            this.grpExceptionInfo.Location = new System.Drawing.Point(10, 6);
            this.grpExceptionInfo.Name = "grpExceptionInfo";
            this.grpExceptionInfo.Size = new System.Drawing.Size(421, 379);
            this.grpExceptionInfo.TabIndex = 20;
            this.grpExceptionInfo.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(6, 30);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(58, 15);
            this.label4.TabIndex = 6;
            this.label4.Text = "Web site:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 60);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(0, 15);
            this.label5.TabIndex = 0;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(7, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(89, 15);
            this.label6.TabIndex = 8;
            this.label6.Text = "Data directory:";
            // 
            // lblStepsToReproduce
            // 
            this.lblStepsToReproduce.AutoSize = true;
            this.lblStepsToReproduce.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStepsToReproduce.Location = new System.Drawing.Point(7, 121);
            this.lblStepsToReproduce.Name = "lblStepsToReproduce";
            this.lblStepsToReproduce.Size = new System.Drawing.Size(221, 15);
            this.lblStepsToReproduce.TabIndex = 13;
            this.lblStepsToReproduce.Text = "Describe the Steps that led to this error";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(7, 92);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(72, 15);
            this.label8.TabIndex = 11;
            this.label8.Text = "Your e-mail:";
            // 
            // txtWebSite
            // 
            this.txtWebSite.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtWebSite.Location = new System.Drawing.Point(101, 27);
            this.txtWebSite.Name = "txtWebSite";
            this.txtWebSite.Size = new System.Drawing.Size(214, 23);
            this.txtWebSite.TabIndex = 7;
            this.txtWebSite.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputTextBoxes_KeyPress);
            // 
            // txtDataDirectory
            // 
            this.txtDataDirectory.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDataDirectory.Location = new System.Drawing.Point(101, 57);
            this.txtDataDirectory.Name = "txtDataDirectory";
            this.txtDataDirectory.Size = new System.Drawing.Size(179, 23);
            this.txtDataDirectory.TabIndex = 9;
            this.txtDataDirectory.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputTextBoxes_KeyPress);
            // 
            // txtEMail
            // 
            this.txtEMail.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtEMail.Location = new System.Drawing.Point(101, 84);
            this.txtEMail.Name = "txtEMail";
            this.txtEMail.Size = new System.Drawing.Size(214, 23);
            this.txtEMail.TabIndex = 12;
            this.txtEMail.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputTextBoxes_KeyPress);
            // 
            // rtbDetails
            // 
            this.rtbDetails.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbDetails.Location = new System.Drawing.Point(10, 140);
            this.rtbDetails.Name = "rtbDetails";
            this.rtbDetails.Size = new System.Drawing.Size(305, 233);
            this.rtbDetails.TabIndex = 14;
            this.rtbDetails.Text = "";
            this.rtbDetails.WordWrap = false;
            this.rtbDetails.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputTextBoxes_KeyPress);
            // 
            // btnDataDir
            // 
            this.btnDataDir.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDataDir.Location = new System.Drawing.Point(288, 53);
            this.btnDataDir.Name = "btnDataDir";
            this.btnDataDir.Size = new System.Drawing.Size(28, 27);
            this.btnDataDir.TabIndex = 10;
            this.btnDataDir.Text = "...";
            this.btnDataDir.UseVisualStyleBackColor = true;
            this.btnDataDir.Click += new System.EventHandler(this.btnDataDir_Click);
            // 
            // grpDetailed
            // 
            this.grpDetailed.Controls.Add(this.btnDataDir);
            this.grpDetailed.Controls.Add(this.rtbDetails);
            this.grpDetailed.Controls.Add(this.txtEMail);
            this.grpDetailed.Controls.Add(this.txtDataDirectory);
            this.grpDetailed.Controls.Add(this.txtWebSite);
            this.grpDetailed.Controls.Add(this.label8);
            this.grpDetailed.Controls.Add(this.lblStepsToReproduce);
            this.grpDetailed.Controls.Add(this.label6);
            this.grpDetailed.Controls.Add(this.label5);
            this.grpDetailed.Controls.Add(this.label4);
            this.grpDetailed.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpDetailed.Location = new System.Drawing.Point(437, 6);
            this.grpDetailed.Name = "grpDetailed";
            this.grpDetailed.Size = new System.Drawing.Size(323, 379);
            this.grpDetailed.TabIndex = 5;
            this.grpDetailed.TabStop = false;
            this.grpDetailed.Text = "Detailed Information (All Fields Are Optional)";
            // 
            // DolotoUnifiedExceptionMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(769, 425);
            this.Controls.Add(this.lblRemainingTime);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.grpDetailed);
            this.Controls.Add(this.grpExceptionInfo);
            this.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DolotoUnifiedExceptionMessageBox";
            this.ShowInTaskbar = false;
            this.Text = "Doloto has detected an error";
            this.grpExceptionInfo.ResumeLayout(false);
            this.grpExceptionInfo.PerformLayout();
            this.grpDetailed.ResumeLayout(false);
            this.grpDetailed.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

}
