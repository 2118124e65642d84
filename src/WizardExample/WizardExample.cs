/*
 * A Windows Forms example that steps a WizardControl through unpacking a Doloto archive. The step
 * field records whether the shared text box holds the output directory or the archive path. The
 * wizard's events are routed to handlers that check the typed path, advance or unpack, go back to
 * step 1, or take the current directory. The directory and archive fields keep the checked paths,
 * so going back refills the box, and the final unpack uses the stored values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DolotoSupport;
using DolotoUI;

namespace WizardExample
{
    /// <summary>
    /// Unpacks a Doloto data archive in two wizard steps: the output directory, then the archive.
    /// </summary>
    class UnpackForm : Form
    {
        private WizardControl wizard = new WizardControl();
        private TextBox pathTextBox = new TextBox();
        private StatusStrip statusStrip = new StatusStrip();
        private ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        /// <summary>
        /// 1 while asking for the directory and 2 while asking for the archive; CheckPath and
        /// NextStep branch on it.
        /// </summary>
        private int step;
        private string directory;
        private string archive;

        UnpackForm()
        {
            Text = "Unpack Doloto data";
            ClientSize = new Size(720, 400);
            wizard.TabIndex = 0;
            wizard.Dock = DockStyle.Fill;
            pathTextBox.TabIndex = 1;
            pathTextBox.SetBounds(16, 300, 674, 23);
            statusLabel.Text = "Ready";
            statusStrip.Items.Add(statusLabel);
            // Added first, the text box sits in front of the wizard, which fills the form behind
            // it.
            Controls.Add(pathTextBox);
            Controls.Add(wizard);
            Controls.Add(statusStrip);

            // CheckPath reports a bad path by letting the DolotoGUIException thrown by the
            // wizard's helpers pass up.
            wizard.NextValid += new WizardControl.ValidToProceedHandler(CheckPath);
            wizard.NextClicked += new WizardControl.ButtonOnClickHandler(NextStep);
            wizard.BackClicked += new WizardControl.ButtonOnClickHandler(DirectoryStep);
            wizard.SkipClicked += new WizardControl.ButtonOnClickHandler(KeepCurrentDirectory);
            DirectoryStep();
        }

        private void DirectoryStep()
        {
            step = 1;
            wizard.Title = "Step 1 of 2: output directory";
            wizard.Label = "Type the directory to unpack the Doloto data into.|A new directory is created; Doloto asks before it empties one that has files.|Skip keeps the current directory.";
            wizard.BackButtonEnabled = false;
            wizard.SkipButtonEnabled = true;
            wizard.NextButtonCaption = "&Next >>";
            // Shows the directory chosen before, when the user comes back with Back.
            pathTextBox.Text = directory ?? "";
        }

        private void ArchiveStep()
        {
            step = 2;
            wizard.Title = "Step 2 of 2: archive";
            wizard.Label = "Type the path of the archive (doloto.files.zip) to unpack into|" + directory;
            wizard.BackButtonEnabled = true;
            wizard.SkipButtonEnabled = false;
            wizard.NextButtonCaption = "&Unpack";
            pathTextBox.Text = archive ?? "";
        }

        private void KeepCurrentDirectory()
        {
            // Skip takes the current directory as it is, without the checks CheckPath makes.
            directory = Environment.CurrentDirectory;
            ArchiveStep();
        }

        private void CheckPath()
        {
            if (step == 1)
            {
                directory = wizard.RootedDirectoryPathFor(pathTextBox.Text);
                // Makes sure the directory exists before step 2 is offered.
                wizard.MakeDirectory(directory);
            }
            else
            {
                archive = wizard.RootedFilePathFor(pathTextBox.Text);
                // false rejects an empty archive file.
                wizard.CheckFileExists(archive, false);
            }
        }

        private void NextStep()
        {
            if (step == 1)
            {
                ArchiveStep();
                return;
            }
            // Runs only in step 2, unpacking with the paths stored by CheckPath.
            DolotoDataCodec.DecompressFiles(archive, directory);
            statusLabel.Text = String.Format("Unpacked {0} into {1}", archive, directory);
        }

        [STAThread]
        static void Main()
        {
            try
            {
                // With ThrowException, an exception from an event handler leaves Application.Run
                // and reaches the catch below, instead of being reported in a dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
                Application.Run(new UnpackForm());
            }
            catch (Exception e)
            {
                DolotoUnifiedExceptionHandling.Singleton.HandleTerminatingException("The example has ended", e);
            }
        }
    }
}
