/*
 * Tests the support library's exception singleton and the path checks of WizardControl.
 * EscapeCatchWith must throw a wrapping DolotoUnifiedException only while BypassCatchHandlers is
 * set. The handlers must get through nested wrappers and a null exception without throwing, with
 * the message box turned off. The wizard helpers either return a full path or throw a
 * DolotoGUIException whose message is checked word for word.
 */
using System;
using System.IO;
using DolotoLib;
using DolotoSupport;
using DolotoUI;
using Xunit;

namespace DolotoTests
{
    public class ExceptionHandlingTests
    {
        [Fact]
        public void EscapeCatchWithWrapsOnlyWhileBypassing()
        {
            var handling = DolotoUnifiedExceptionHandling.Singleton;
            var cause = new InvalidOperationException("cause");
            try
            {
                handling.BypassCatchHandlers = true;
                Assert.Same(cause, Assert.Throws<DolotoUnifiedException>(() => handling.EscapeCatchWith(cause)).InnerException);
                handling.BypassCatchHandlers = false;
                // With bypassing off, the call returns without throwing.
                handling.EscapeCatchWith(cause);
            }
            finally
            {
                // Leaves the singleton with bypassing set, the state the first assertion starts
                // from.
                handling.BypassCatchHandlers = true;
            }
        }

        [Fact]
        public void HandlersDrillThroughTheChainQuietlyWithoutMessageBox()
        {
            var handling = DolotoUnifiedExceptionHandling.Singleton;
            // Without the message box, the handlers do not stop the test run on a dialog.
            handling.DisplayMessageBox = false;
            try
            {
                // Two wrappers around a plain innermost exception; the test passes if no handler
                // throws.
                var chain = new DolotoUnifiedException(new DolotoUnifiedException(new Exception("innermost")));
                handling.HandleLibraryException("library", chain);
                handling.HandleTerminatingException("terminating", chain);
                // The handler must also accept a null exception.
                handling.HandleLibraryException("no exception", null);
            }
            finally
            {
                handling.DisplayMessageBox = true;
            }
        }
    }

    public class WizardControlPathTests
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so each test gets its own wizard.
        /// </summary>
        readonly WizardControl wizard = new WizardControl();

        [Fact]
        public void RootedPathsAreFullOrAGuiException()
        {
            // Relative names resolve against the current directory.
            Assert.Equal(Path.GetFullPath("step"), wizard.RootedDirectoryPathFor("step"));
            Assert.Equal(Path.GetFullPath("step/a.txt"), wizard.RootedFilePathFor("step/a.txt"));
            // A NUL character makes the name invalid as a path, which the wizard reports as a GUI
            // exception.
            Assert.Equal("a\0b is not a valid directory name.", Assert.Throws<DolotoGUIException>(() => wizard.RootedDirectoryPathFor("a\0b")).Message);
            Assert.Equal("a\0b is not a valid file name.", Assert.Throws<DolotoGUIException>(() => wizard.RootedFilePathFor("a\0b")).Message);
        }

        [Fact]
        public void CheckFileExistsRejectsDirectoriesMissingAndEmptyFiles()
        {
            string dir = Temp.Directory();
            string empty = Path.Combine(dir, "empty.txt");
            File.WriteAllText(empty, "");

            Assert.Equal(dir + " is a directory. You should provide a file name.", Assert.Throws<DolotoGUIException>(() => wizard.CheckFileExists(dir, true)).Message);
            Assert.Equal("File " + dir + "/none does not exist.", Assert.Throws<DolotoGUIException>(() => wizard.CheckFileExists(dir + "/none", true)).Message);
            Assert.Equal("File " + empty + " can not be empty.", Assert.Throws<DolotoGUIException>(() => wizard.CheckFileExists(empty, false)).Message);
            // With the second argument true, an empty file is accepted.
            wizard.CheckFileExists(empty, true);
        }

        [Fact]
        public void MakeDirectoryAcceptsAnEmptyDirectoryWithoutAsking()
        {
            string dir = Temp.Directory();
            // A freshly created empty directory is accepted without asking, and it remains in
            // place.
            wizard.MakeDirectory(dir);
            Assert.True(Directory.Exists(dir));
        }
    }
}
