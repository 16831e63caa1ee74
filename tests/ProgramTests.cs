/*
 * Runs the built program end to end under mono, one process per test, each in a new folder with
 * its own medium. RunProgram sets the working directory, the NAND image path, the DO_EXE_LOG path,
 * and a PATH with the stub folder first. It then waits for a window with the expected title,
 * presses Return with xdotool and expects the process to exit within 30 seconds. Each test then
 * checks the upload files, the logs and the reboot record the run left behind, and deletes its
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// The whole program, one process a run, as a person starts it; the dialog that ends the run
    /// is answered with xdotool.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The example script sits in example/media next to the directory TestFiles.Root points to.
        /// </summary>
        private static readonly string Example = Path.Combine(Path.GetDirectoryName(TestFiles.Root), "example", "media", "updater.xml");

        private static void RunProgram(string folder, string dialogTitle, params string[] args)
        {
            // The assembly path is quoted so a space in it stays part of one argument to mono.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.WorkingDirectory = folder;
            // CMT35_NAND_IMAGE is set to nand.img inside the run's own folder, so runs do not
            // share that file.
            start.EnvironmentVariables["CMT35_NAND_IMAGE"] = Path.Combine(folder, "nand.img");
            start.EnvironmentVariables["DO_EXE_LOG"] = Path.Combine(folder, "do.exe.log");
            // The stub folder comes first on PATH, so its commands are found before any system
            // ones with the same name.
            start.EnvironmentVariables["PATH"] = TestFiles.Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process program = Process.Start(start))
            {
                try
                {
                    // --sync makes xdotool wait until a window appears whose name matches the
                    // whole title, anchored by ^ and $. If several windows match, the first id is
                    // used.
                    string dialog = Xdotool("search --sync --name \"^" + dialogTitle + "$\"").Split('\n')[0];
                    Xdotool("key --window " + dialog + " Return");
                    // 30000 ms is the time the program has to exit after Return is pressed.
                    Assert.True(program.WaitForExit(30000), "the program did not close");
                }
                finally
                {
                    // A process still running after a failed assert or timeout is killed here, so
                    // it does not outlive the test.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                }
            }
        }

        private static string Xdotool(string arguments)
        {
            // timeout ends xdotool after 120 seconds with a nonzero exit code, so a dialog that
            // never appears fails the exit-code check below and does not hang the test.
            ProcessStartInfo start = new ProcessStartInfo("timeout", "120 xdotool " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process tool = Process.Start(start))
            {
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                Assert.Equal(0, tool.ExitCode);
                return output.Trim();
            }
        }

        [Fact]
        public void WithoutAnArgumentTheExampleOnTheSdCardRunsToTheEnd()
        {
            // As the README sets it up: the example's medium in media, its script also on the SD
            // card's mount point, which the platform's policy searches. Mono loads the script as
            // a URI, with the backslash turned into a slash, so the card answers to both names.
            string folder = TestFiles.NewFolder();
            string medium = Path.Combine(folder, "media");
            byte[] nkFlatImage = TestFiles.WriteMedium(medium, File.ReadAllText(Example));
            Directory.CreateDirectory(Path.Combine(folder, "Storage Card"));
            File.Copy(Example, Path.Combine(folder, "Storage Card", "updater.xml"));
            // The link's name begins with a literal backslash, so the mount point resolves under
            // both the slash and the backslash spelling.
            Process.Start("ln", "-s \"Storage Card\" \"" + Path.Combine(folder, @"\Storage Card") + "\"").WaitForExit();

            // No arguments are passed, so the program has to find the script on the card by
            // itself.
            RunProgram(folder, "Update Succesfully Finished");

            Assert.Equal(File.ReadAllBytes(Path.Combine(medium, "eboot.nb0")), File.ReadAllBytes(Path.Combine(medium, "eboot.nb0.upload")));
            Assert.Equal(nkFlatImage, File.ReadAllBytes(Path.Combine(medium, "nk.bin.upload")));
            Assert.Contains("Executing RESET command", File.ReadAllText(Path.Combine(medium, "updater.log")));
            Assert.Equal("reboot", File.ReadAllText(Path.Combine(folder, "do.exe.log")).Trim());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithoutLoggerInformationTheRunLogsToErrorTxt()
        {
            string folder = TestFiles.NewFolder();
            string medium = Path.Combine(folder, "media");
            string script = File.ReadAllText(Example);
            // end is the index of the closing tag plus its 21 characters. If the opening tag is at
            // 100 and the closing tag at 400, Remove(100, 321) drops the whole element.
            int start = script.IndexOf("<logger_information>");
            int end = script.IndexOf("</logger_information>") + "</logger_information>".Length;
            TestFiles.WriteMedium(medium, script.Remove(start, end - start));

            RunProgram(folder, "Update Succesfully Finished", Path.Combine(medium, "updater.xml"));

            // Without a logger section, the log goes to error.txt in the working folder rather
            // than onto the medium.
            Assert.Contains("Executing RESET command", File.ReadAllText(Path.Combine(folder, "error.txt")));
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("<action type=\"erase\">", "<action>", "Can't parse command type attribute")]
        [InlineData("\"nk.bin\"", "\"missing.bin\"", "missing.bin")]
        [InlineData("<action type=\"reset\"/>", "<action type=\"update_parameters\"/>", "UpdateParameters is not supported")]
        public void AMistakeInTheScriptEndsInTheCriticalErrorDialog(string text, string mistake, string message)
        {
            string folder = TestFiles.NewFolder();
            string medium = Path.Combine(folder, "media");
            // Each row replaces one piece of the example with a mistake, and the message column is
            // what the log must contain.
            TestFiles.WriteMedium(medium, File.ReadAllText(Example).Replace(text, mistake));

            RunProgram(folder, "Critical Error", Path.Combine(medium, "updater.xml"));

            // Before the script names its log, the program logs to error.txt.
            string log = Path.Combine(medium, "updater.log");
            // Whether the script got as far as naming its log decides which file holds the
            // message.
            Assert.Contains(message, File.ReadAllText(File.Exists(log) ? log : Path.Combine(folder, "error.txt")));
            Directory.Delete(folder, true);
        }
    }
}
