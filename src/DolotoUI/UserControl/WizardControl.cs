using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows.Forms;
using DolotoLib;
using DolotoSupport;

namespace DolotoUI
{
    /// <summary>
    /// A wizard step: the title sits on the group box, the instructions sit in a read-only text
    /// box, and the Skip, Back and Next clicks are passed on as events. On Layout the step
    /// stretches down to the next control and moves its buttons above the parent's status strip, if
    /// there is one. The path helpers prompt the user and report problems as DolotoGUIException.
    /// </summary>
    public class WizardControl  : UserControl
    {
        // Marks a line break in the label text
        private const string SEPARATOR = "|";

        public delegate void ButtonOnClickHandler();
        public delegate void ValidToProceedHandler();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox;
        public System.Windows.Forms.Button nextButton;
        public System.Windows.Forms.Button backButton;
        private System.Windows.Forms.RichTextBox richTextBox;
        public System.Windows.Forms.Button skipButton;


        /// <summary>
        /// Release the resources ocuppied by this instance
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Visually design the control in one place using the GUI
        /// This has been automatically generated 
        /// </summary>
        private void InitializeComponent()
        {
            backButton = new System.Windows.Forms.Button();
            nextButton = new System.Windows.Forms.Button();
            groupBox = new System.Windows.Forms.GroupBox();
            richTextBox = new System.Windows.Forms.RichTextBox();
            skipButton = new System.Windows.Forms.Button();
            groupBox.SuspendLayout();
            SuspendLayout();
            // 
            // backButton
            // 
            backButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            backButton.Location = new System.Drawing.Point(436, 272);
            backButton.Name = "backButton";
            backButton.Size = new System.Drawing.Size(75, 23);
            backButton.TabIndex = 1;
            backButton.Text = "<< &Back";
            backButton.UseVisualStyleBackColor = true;
            backButton.Click += new System.EventHandler(backButton_Click);
            // 
            // nextButton
            // 
            nextButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            nextButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            nextButton.Location = new System.Drawing.Point(517, 272);
            nextButton.Name = "nextButton";
            nextButton.Size = new System.Drawing.Size(75, 23);
            nextButton.TabIndex = 2;
            nextButton.Text = "&Next >>";
            nextButton.UseVisualStyleBackColor = true;
            nextButton.Click += new System.EventHandler(nextButton_Click);
            // 
            // groupBox
            // 
            groupBox.Controls.Add(richTextBox);
            groupBox.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            groupBox.Location = new System.Drawing.Point(14, 26);
            groupBox.Name = "groupBox";
            groupBox.Size = new System.Drawing.Size(578, 300);
            groupBox.TabIndex = 3;
            groupBox.TabStop = false;
            groupBox.Text = "Instructions";
            // 
            // richTextBox
            // 
            richTextBox.BackColor = System.Drawing.SystemColors.Window;
            richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            richTextBox.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            richTextBox.Location = new System.Drawing.Point(6, 19);
            richTextBox.Name = "richTextBox";
            richTextBox.ReadOnly = true;
            richTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            richTextBox.Size = new System.Drawing.Size(566, 297);
            richTextBox.TabIndex = 1;
            richTextBox.TabStop = false;
            richTextBox.Text = "";
            // 
            // skipButton
            // 
            skipButton.Enabled = false;
            skipButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            skipButton.Location = new System.Drawing.Point(355, 272);
            skipButton.Name = "skipButton";
            skipButton.Size = new System.Drawing.Size(75, 23);
            skipButton.TabIndex = 0;
            skipButton.Text = "&Skip";
            skipButton.UseVisualStyleBackColor = true;
            skipButton.Click += new System.EventHandler(skipButton_Click);
            // 
            // WizardControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.ControlLightLight;
            Controls.Add(backButton);
            Controls.Add(nextButton);
            Controls.Add(skipButton);
            Controls.Add(groupBox);
            Name = "WizardControl";
            Size = new System.Drawing.Size(609, 298);
            Layout += new System.Windows.Forms.LayoutEventHandler(WizardControl_Layout);
            groupBox.ResumeLayout(false);
            ResumeLayout(false);

        }

        #region Attributes
        // Event handlers
        private ButtonOnClickHandler on_next;
        private ButtonOnClickHandler on_back;
        private ButtonOnClickHandler on_skip;
        private ValidToProceedHandler on_next_valid;
        #endregion Attributes

        #region Constructors
        public WizardControl()
        {
            // After InitializeComponent, Skip starts disabled while Back and Next start enabled.
            // Callers turn Skip on through SkipButtonEnabled.
            InitializeComponent();                  
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Title of this step, shown on the group box that holds the instructions
        /// </summary>
        [Category("Appearance"), Description("Gets or sets the title of this step")]
        public string Title
        {
            get
            {
                return groupBox.Text;
            }

            set
            {
                groupBox.Text = value;
            }
        }


        /// <summary>
        /// Label the wizard 
        /// </summary>
        [Category("Appearance"), Description("Gets or sets the label on top of the wizard")]
        public string Label
        {
            get
            {
                // Lines include the blank lines the setter inserts, so reading back after setting
                // "a|b" gives empty segments between the entries rather than the original string.
                return String.Join(SEPARATOR, richTextBox.Lines);
            }

            set
            {
                richTextBox.Clear();
                // Empty segments are dropped, so "a||b" shows the same as "a|b", and a leading or
                // trailing "|" adds nothing. A null value throws here, after the box has already
                // been cleared.
                foreach (
                    String line in
                        value.Split(
                            SEPARATOR.ToCharArray(),
                            StringSplitOptions.RemoveEmptyEntries))
                {
                    richTextBox.AppendText(line);
                    // The two newlines leave a blank line between entries.
                    richTextBox.AppendText(Environment.NewLine);
                    richTextBox.AppendText(Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Checks if the back button shall be enabled
        /// </summary>
        [Category("Appearance"), Description("Back button active")]
        public bool BackButtonEnabled
        {
            get
            {
                return backButton.Enabled;
            }

            set
            {
                backButton.Enabled = value;
            }
        }


        /// <summary>
        /// Checks if the next button shall be enabled
        /// </summary>
        [Category("Appearance"), Description("Next button active")]
        public bool NextButtonEnabled
        {
            get
            {
                return nextButton.Enabled;
            }

            set
            {
                nextButton.Enabled = value;
            }
        }


        /// <summary>
        /// Checks if the skip button shall be enabled
        /// </summary>
        [Category("Appearance"), Description("Skip button active")]
        public bool SkipButtonEnabled
        {
            get
            {
                return skipButton.Enabled;
            }

            set
            {
                skipButton.Enabled = value;
            }
        }


        /// <summary>
        /// Gets or sets the value of next button caption
        /// </summary>
        [Category("Appearance"), Description("Indicates whether this is the last step.")]
        public string NextButtonCaption
        {
            get
            {
                return nextButton.Text;
            }

            set
            {
                nextButton.Text = value;
            }
        }

#endregion Properties

        #region Events

        /// <summary>
        /// Fires when the next button is clicked
        /// </summary>
        [Category("Action")]
        [Description("Fires when the next button is clicked.")]
        public event ButtonOnClickHandler NextClicked
        {
            // Synchronized locks on this instance, so concurrent add and remove calls on the same
            // control are serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                on_next += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                on_next -= value;
            }
        }

        /// <summary>
        /// Fires when the back button is clicked
        /// </summary>
        [Category("Action")]
        [Description("Fires when the back button is clicked.")]
        public event ButtonOnClickHandler BackClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                on_back += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                on_back -= value;
            }
        }

        /// <summary>
        /// Fires when the skip button is clicked
        /// </summary>
        [Category("Action")]
        [Description("Fires when the skip button is clicked.")]
        public event ButtonOnClickHandler SkipClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                on_skip += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                on_skip -= value;
            }
        }

        /// <summary>
        /// Fires when it is valid to proceed to the next step. It allows testing the
        /// validity of the input provided.
        /// </summary>
        [Category("Action")]
        [Description("When it's valid to proceed the back button is clicked.")]
        public event ValidToProceedHandler NextValid
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                on_next_valid += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                on_next_valid -= value;
            }
        }

#endregion Events

        #region Behaviour

        protected void nextButton_Click(object sender, EventArgs e)
        {
            try
            {
                // NextValid handlers run only when NextClicked has a listener, and they always run
                // before it. A handler rejects the step by throwing, and then NextClicked does not
                // run.
                if (on_next != null)
                {
                    if (on_next_valid != null)
                    {
                        on_next_valid();
                    }
                    on_next();
                }
            }
            catch (DolotoGUIException ue)
            {
                // DolotoGUIException carries a message meant for the user, so it is shown as a
                // warning and the wizard stays on this step.
                MessageBox.Show(ue.Message, "Doloto exception", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                // Any other exception goes to the shared library handler instead of the warning
                // box. This includes the plain Exception thrown at the end of MakeDirectory.
                DolotoUnifiedExceptionHandling.Singleton.HandleLibraryException("Error while running Doloto", exc);
            }
        }
                 

        protected void backButton_Click(object sender, EventArgs e)
        {
            if (on_back != null)
            {
                on_back();
            }
        }

        /// <summary>
        /// Skip and Back only pass the click on. Unlike Next, exceptions from their handlers are
        /// not caught here.
        /// </summary>
        private void skipButton_Click(object sender, EventArgs e)
        {
            if (on_skip != null)
            {
                on_skip();
            }
        }

        /// <summary>
        /// Find the status bar in the parent container and return a reference to it. Iterate
        /// over all the controls in the parent for the purpose.
        /// </summary>
        /// <returns></returns>
        private StatusStrip FindStatusStrip()
        {
            // Parent.Controls is read without a null check, because the only caller runs after
            // confirming Parent is set. The first StatusStrip in collection order wins.
            foreach (Control ctrl in this.Parent.Controls)
            {
                if (ctrl is StatusStrip)
                {
                    return (StatusStrip)ctrl;
                }
            }
            return null;
        }

        /// <summary>
        /// Redefine the layout so that it will scale with changes in the parent container
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WizardControl_Layout(object sender, LayoutEventArgs e)
        {
            if (Parent != null)
            {
                // Get the control that follows this control in the parent
                var ctrlUnder = Parent.GetNextControl(this, true);
                int textBoundary = 0;

                
                // The next control is taken in tab order, children included. When there is none,
                // the group box and text box keep their heights.
                if (ctrlUnder != null)
                {
                    // Set the location so that it fits in between the groupBox and the 
                    // control on which it sits
                    var location = ctrlUnder.Location;
                    // The group box ends 10 pixels above that control, and the text box is 30
                    // pixels shorter than the group box. With the control at Y 300 and the group
                    // box at Y 26, the group box becomes 264 high and the text box 234.
                    textBoundary = location.Y - groupBox.Location.Y - 10;
                    groupBox.Height = textBoundary;
                    
                    // Set the aggregate height of the rich text box so that it fits
                    // within the set parameters
                    richTextBox.Height = textBoundary - 30;
                }

                // Set the buttons under the rich text box
                var statusBar = FindStatusStrip();
                if (statusBar != null)
                {
                    // Place buttons above the status bar
                    var buttonHeight = nextButton.Height;
                    // StatusStrip.Top is in the parent's coordinates, and subtracting this.Top
                    // converts it into this control's. With the strip at 500, buttons 23 high and
                    // this control at Top 40, the buttons land at 435, 2 pixels above the strip.
                    nextButton.Top = statusBar.Top - buttonHeight - 2 - this.Top;
                    skipButton.Top = statusBar.Top - buttonHeight - 2 - this.Top;
                    backButton.Top = statusBar.Top - buttonHeight - 2 - this.Top;
                }
                else
                {
                    // Place buttons at the bottom
                    int border = nextButton.Height - 1;
                    // border is one less than the button height, so 23-pixel buttons are placed 45
                    // pixels above the parent's height. A parent 400 high puts them at Y 355. X,
                    // width and height are kept.
                    nextButton.SetBounds(nextButton.Location.X, Parent.Size.Height - nextButton.Height - border,
                        nextButton.Width, nextButton.Height);
                    backButton.SetBounds(backButton.Location.X, Parent.Size.Height - backButton.Height - border,
                        backButton.Width, backButton.Height);
                    skipButton.SetBounds(skipButton.Location.X, Parent.Size.Height - skipButton.Height - border,
                        skipButton.Width, skipButton.Height);
                }
            }
        }
        #endregion Behaviour

        #region Auxiliar methods

        /// <summary>
        /// Create the directory if it does not exist. We need to make a number of comprehensive checks for
        /// this, considering all possible scenarios.
        /// </summary>
        /// <param name="rootedDirectoryPath"></param>
        public void MakeDirectory(string rootedDirectoryPath)
        {
            // Destination file exists. Must be removed first.
            if (File.Exists(rootedDirectoryPath))
            {
                // Answering No throws DolotoGUIException, so the file is left untouched and the
                // caller's step stops.
                if (MessageBox.Show(String.Format("\"{0}\" already exists as a file. Remove it?", rootedDirectoryPath),
                "Confirm", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    throw new DolotoGUIException("Path \"{0}\" already exists as a file. It should be removed before continuing program execution.",
                        rootedDirectoryPath);
                }
                // The file needs to be erased if the operation is confirmed
                try
                {
                    // The file must be gone before a directory of the same name can be created.
                    File.Delete(rootedDirectoryPath);
                }
                catch
                {
                    throw new DolotoGUIException("File \"{0}\" could not be deleted. Manually remove it or choose a different location.",
                        rootedDirectoryPath);
                }
                // Lastly, create the directory
                try
                {
                    Directory.CreateDirectory(rootedDirectoryPath);
                }
                catch
                {
                    throw new DolotoGUIException("Directory \"{0}\" could not be created.", rootedDirectoryPath);
                }
            }
            else
            {
                // Destination directory exist as a directory. It's most likely empty but
                // confirmation is needed: otherwise the whole contents of the directory 
                // are deleted
                if (Directory.Exists(rootedDirectoryPath))
                {
                    String[] subDirs = Directory.GetDirectories(rootedDirectoryPath);
                    String[] directoryFiles = Directory.GetFiles(rootedDirectoryPath);
                    // An existing empty directory is accepted with no prompt. Only a non-empty one
                    // asks before its contents are deleted.
                    if ((subDirs.Length != 0) || (directoryFiles.Length != 0))
                    {
                        if (MessageBox.Show(
                            String.Format("Directory {0} already exists. Delete its contents?", rootedDirectoryPath),
                            "Confirm", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            throw new DolotoGUIException("Directory {0} should be empty before continuing program execution.",
                                rootedDirectoryPath);
                        }
                        try
                        {                            
                            // Files are deleted before subdirectories, and each subdirectory is
                            // removed recursively. A failure part way leaves the earlier deletions
                            // done, and the caller gets one DolotoGUIException for the whole
                            // directory.
                            foreach (string file in directoryFiles)
                            {
                                File.Delete(file);
                            }
                            foreach (string subdir in subDirs)
                            {
                                Directory.Delete(subdir, true);
                            }
                        }
                        catch
                        {
                            throw new DolotoGUIException(
                                "Doloto could not remove all the elements of directory {0}. Manually clean it or choose another location.",
                                rootedDirectoryPath);
                        }
                    }
                }
                // The destination directory does not exist. Intended to create it from scratch.
                else if (!Directory.Exists(rootedDirectoryPath))
                {
                    // Creating a missing directory also needs the user's consent, and answering No
                    // throws.
                    if (MessageBox.Show(String.Format("Directory {0} does not exist. Create it?", rootedDirectoryPath),
                        "Confirm", MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        throw new DolotoGUIException("Directory {0} must exist.", rootedDirectoryPath);
                    }
                    try
                    {
                        Directory.CreateDirectory(rootedDirectoryPath);
                    }
                    catch
                    {
                        throw new DolotoGUIException("Directory {0} could not be created.", rootedDirectoryPath);
                    }
                }
            }

            // This is the final guard on every branch: the method returns only if the path is now
            // a directory. It throws a plain Exception, not DolotoGUIException, so
            // nextButton_Click sends it to the library handler.
            if (!Directory.Exists(rootedDirectoryPath))
            {
                throw new Exception(String.Format("Directory {0} does not exist.", rootedDirectoryPath));
            }
        }

        /// <summary>
        /// Check whether the file exists
        /// </summary>
        /// <param name="rootedFilePath"></param>
        /// <param name="emptyOk"></param>
        public void CheckFileExists(string rootedFilePath, bool emptyOk)
        {
            // A directory at this path is reported as a directory before the existence check.
            // Otherwise the user would only be told that the file does not exist.
            if (Directory.Exists(rootedFilePath))
            {
                throw new DolotoGUIException("{0} is a directory. You should provide a file name.",
                    rootedFilePath);
            }

            // Checks whether the file exists. If it does and it must not be empty, it will
            // check out its contents
            if (!File.Exists(rootedFilePath))
            {
                throw new DolotoGUIException("File {0} does not exist.", rootedFilePath);
            }
            else
            {
                Boolean isEmpty = false;

                try
                {
                    if (!emptyOk)
                    {
                        // The file is opened only when an empty file must be rejected. With
                        // emptyOk true nothing is opened and only existence is checked.
                        using (FileStream file_stream = new FileStream(rootedFilePath, FileMode.Open))
                        {
                            isEmpty = (file_stream.Length <= 0);
                        }
                    }
                }
                catch
                {
                    // A file that cannot be opened counts as non-empty, so the call then passes on
                    // existence alone.
                    isEmpty = false;
                }

                if (!emptyOk && isEmpty)
                {
                    throw new DolotoGUIException("File {0} can not be empty.", rootedFilePath);
                }
            }
        }

        /// <summary>
        /// Deal with all exceptions from the DirectoryInfo class by throwing a DolotoGUIException exception
        /// containing a suitable error message
        /// </summary>
        public string RootedDirectoryPathFor(string directory) 
        {
            try                                            
            {
                // This only resolves the full path. The directory is neither required to exist nor
                // created.
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                return directoryInfo.FullName;
            } 
            catch(SecurityException)
            {
                throw new DolotoGUIException(
                    "You do not have access to directory {0}.", directory);
            }
            catch(ArgumentException) 
            {
                // ArgumentNullException derives from ArgumentException, so a null directory is
                // reported as an invalid name. Exception types not listed here propagate
                // unchanged.
                throw new DolotoGUIException(
                    "{0} is not a valid directory name.", directory);
            }
            catch(UnauthorizedAccessException)
            {
                throw new DolotoGUIException(
                     "You do not have access to directory {0}.", directory);
            }
            catch(PathTooLongException) 
            {
                throw new DolotoGUIException(
                     "The path {0} is too long.", directory);
            }
            catch(NotSupportedException) 
            {
                throw new DolotoGUIException(
                     "Directory name {0} is not a valid.", directory);
            }
        }

        /// <summary>
        /// Obtain the absolute path (full) to the file represented by its parameter. A number
        /// of checks will be made in addition to what the standard lib function already does:
        /// a generic "file corrupt" error message will hardly help the user to solve the problem
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string RootedFilePathFor(string filename) 
        {
            try                                            
            {
                // The rules match RootedDirectoryPathFor: the path is resolved but not checked for
                // existence, and a null name lands in the ArgumentException branch.
                FileInfo fileInfo = new FileInfo(filename);
                return fileInfo.FullName;
            } 
            catch(SecurityException) 
            {
                throw new DolotoGUIException(                    
                    "You do not have access to file {0}.", filename);
            }
            catch(ArgumentException) 
            {
                throw new DolotoGUIException(
                    "{0} is not a valid file name.", filename);
            }
            catch(UnauthorizedAccessException) 
            {
                throw new DolotoGUIException(
                     "You do not have access to file {0}.", filename);
            }
            catch(PathTooLongException) 
            {
                throw new DolotoGUIException(
                     "File name {0} is too long.", filename);
            }
            catch(NotSupportedException) 
            {
                throw new DolotoGUIException(
                     "File name {0} is not valid.", filename);
            }
        }
        #endregion Auxiliar methods
    }
}
