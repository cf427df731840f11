using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FTR.Tests
{
    // Runs FTR.exe with mono, the stand-in playing uTorrent or BitTorrent.
    public class FTRTests
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory + "/";
        const string SettingsXml = "<s><utorrent><username>u</username><password>p</password><address>http://127.0.0.1:18080/gui/</address></utorrent>"
            + "<bittorrent><username>b</username><password>q</password><address>http://127.0.0.1:18081/gui/</address></bittorrent></s>";

        static Process Start(string file, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Closing input at once means a child that reads stdin gets end of stream rather than
            // waiting.
            process.StandardInput.Close();
            return process;
        }

        static string RunFTR(string settings)
        {
            if (settings != null)
            {
                File.WriteAllText(Folder + "Settings.xml", settings);
            }
            // ReadToEnd returns only once FTR closes its output; null settings keeps whatever
            // Settings.xml is already there.
            return Start("mono", "FTR.exe").StandardOutput.ReadToEnd();
        }

        // Returns what FTR printed and the names that the client removed.
        static (string, string) RunWithClient(string client, string rows, string settings)
        {
            File.WriteAllText(Folder + "torrents.json", "[" + rows.Replace('\'', '"') + "]");
            var stand = Start(Folder + "../../../../stubs/uTorrent/bin/Debug/net10.0/" + client, (client == "uTorrent" ? "18080 u p" : "18081 b q") + " torrents.json");
            stand.StandardOutput.ReadLine();
            string output = RunFTR(settings);
            stand.Kill();
            return (output, stand.StandardOutput.ReadToEnd());
        }

        [Fact]
        public void UTorrentRemovesCompleteTorrentsWithSettingsSavedFromTheForm()
        {
            // In the test process, Save writes Settings.xml to the test's base directory, which is
            // Folder, so RunWithClient gets null settings and FTR reads that file.
            var form = new Settings.SettingsForm();
            form.Show();
            var boxes = form.Controls.OfType<TextBox>().ToArray();
            // Boxes 0 to 2 are uTorrent's username, password and address; BitTorrent's boxes stay
            // empty.
            boxes[0].Text = "u";
            boxes[1].Text = "p";
            boxes[2].Text = "http://127.0.0.1:18080/gui/";
            form.Controls.OfType<Button>().Single().PerformClick();
            // All three rows are Started (bit 1), but only 'Done', with 1000 per mille and 9 of 9
            // bytes, is expected to be removed.
            var (output, removed) = RunWithClient("uTorrent", "['A', 1, 'Done', 9, 1000, 9], ['B', 1, 'Half', 9, 500, 4], ['C', 1, 'Empty', 0, 0, 0]", null);
            Assert.Contains("uTorrent was detected\n\nDone\nStarted\nHalf\nStarted\nEmpty\nStarted\n", output);
            Assert.Equal("Done\n", removed);
        }

        [Fact]
        public void BitTorrentRemovesFinishedOrStoppedTorrents()
        {
            // In the stub client, 128 matches none of the bits 16, 2, 32, 1, 64 and becomes
            // FinishedorStopped, while 32 is index 2, Paused; only the former is expected to be
            // removed.
            var (output, removed) = RunWithClient("BitTorrent", "['D', 128, 'Stopped', 9, 500, 4], ['E', 32, 'Paused', 9, 500, 4]", SettingsXml);
            Assert.Contains("Bittorrent was detected\n\nStoppedPaused", output);
            Assert.Equal("Stopped\n", removed);
        }

        [Fact]
        public void IncompleteSettingsOrNoClientRemoveNothing()
        {
            // The replacement renames both the opening and closing uTorrent tags to x, so the
            // settings have no utorrent element; "bittorrent>" does not contain "utorrent>" and
            // stays intact.
            var (output, removed) = RunWithClient("uTorrent", "['A', 1, 'Done', 9, 1000, 9]", SettingsXml.Replace("utorrent>", "x>"));
            Assert.Contains("problem with your uTorrent settings", output);
            Assert.Equal("", removed);
            Assert.Contains("problem with your settings", RunWithClient("BitTorrent", "", SettingsXml.Replace("bittorrent>", "x>")).Item1);
            Assert.Equal("Did not detect uTorrent.\nDid not detect Bittorrent.\n", RunFTR(SettingsXml));
        }

        [Fact]
        public void WithoutSettingsXmlFTRStartsSettings()
        {
            File.Delete(Folder + "Settings.xml");
            // Running from / gives FTR a working directory other than its own folder after
            // Settings.xml has been deleted.
            var ftr = Start("sh", $"-c 'cd / && mono {Folder}FTR.exe'");
            ftr.WaitForExit();
            // Exit code 0 means pkill matched a running process whose command line contains
            // Settings.exe, which shows that FTR started it; [.] matches a literal dot.
            var pkill = Process.Start("pkill", "-f Settings[.]exe");
            pkill.WaitForExit();
            Assert.Equal(0, pkill.ExitCode);
            Assert.StartsWith("Settings file not found", ftr.StandardOutput.ReadToEnd());
        }
    }
}
