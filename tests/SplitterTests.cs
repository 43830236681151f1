/*
 * Tests that drive the Splitter form through its own controls. Each test makes fresh folders under
 * a unique temp root, picks them through the form's folder dialog, presses buttons, and checks the
 * labels, the list view, the status bar and the files written. A timer answers every modal window
 * a button opens and collects message box texts, so a test can expect no error or a specific one.
 * Parallel runs are switched off, since each timer scans all open forms and could answer another
 * test's window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Compact_Suite.Tests
{
    public class SplitterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named root;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "splitter-" + Guid.NewGuid().ToString("N"));
        private readonly Splitter form = new Splitter();

        public SplitterTests()
        {
            Directory.CreateDirectory(this.root);
            // Showing the form creates its controls and makes Visible true, which the first test
            // checks.
            this.form.Show();
        }

        public void Dispose()
        {
            this.form.Dispose();
            Directory.Delete(this.root, true);
        }

        private T Control<T>(string name) where T : Control
        {
            // Only the form's top-level controls are searched by name; a missing name yields null,
            // and the cast passes null through, so the failure comes at the first member access.
            return (T)this.form.Controls[name];
        }

        private string Folder(string name, params string[] files)
        {
            string dir = Path.Combine(this.root, name);
            Directory.CreateDirectory(dir);
            // Files are created empty, because the listing only looks at names and extensions.
            foreach (string file in files)
                File.WriteAllText(Path.Combine(dir, file), "");
            return dir;
        }

        // Presses a button while a timer answers each modal window it opens (a dialog or a
        // message box) with its accept button; returns the message boxes' texts.
        private string Press(string button)
        {
            string text = "";
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // At most one modal window is answered per tick, so a window opened by another
                // window is closed on a later tick, 200 ms on.
                foreach (Form open in Application.OpenForms)
                {
                    if (!open.Modal || open.AcceptButton == null)
                        continue;
                    // A modal form with a non-public instance field msgbox_text is treated as a
                    // message box and its text is collected; other dialogs, such as the folder
                    // browser, are only accepted.
                    FieldInfo message = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (message != null)
                        text += message.GetValue(open);
                    open.AcceptButton.PerformClick();
                    return;
                }
            };
            timer.Start();
            // PerformClick blocks while the modal window runs its loop, and the timer still ticks
            // inside that loop, which is what closes the window.
            this.Control<Button>(button).PerformClick();
            // The timer is disposed once the click returns, so it cannot tick during a later step.
            timer.Dispose();
            return text;
        }

        private void Choose(string button, string folder)
        {
            // Presetting the private dialog's SelectedPath makes accepting it report that folder.
            // Choosing a folder must raise no message box.
            FolderBrowserDialog fbd = (FolderBrowserDialog)typeof(Splitter).GetField("fbd1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
            fbd.SelectedPath = folder;
            Assert.Equal("", this.Press(button));
        }

        private void ChooseFolders(string input, string output)
        {
            this.Choose("btnInput", input);
            this.Choose("btnOutput", output);
        }

        private string Data(string file)
        {
            // Fixture images are read from a data folder beside the test assembly.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file);
        }

        private static void AssertSamePixels(Bitmap expected, Bitmap actual)
        {
            Assert.Equal(expected.Size, actual.Size);
            // For a multi-page bitmap only the active frame takes part in the comparison.
            for (int x = 0; x < expected.Width; x++)
                for (int y = 0; y < expected.Height; y++)
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), actual.GetPixel(x, y).ToArgb());
        }

        private string[] Listed()
        {
            ListView list = this.Control<ListView>("lvw1");
            string[] names = new string[list.Items.Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = list.Items[i].Text;
            // Names are sorted so the assertions do not depend on list order.
            Array.Sort(names);
            return names;
        }

        [Fact]
        public void StartShowsTheWindowWithItsTitleAndIcon()
        {
            Assert.True(this.form.Visible);
            Assert.Equal("Tiff Splitter", this.form.Text);
            Assert.Equal(new Size(32, 32), this.form.Icon.Size);
        }

        [Fact]
        public void InputFolderListsTiffsAndCountsThemAgainForEachFolder()
        {
            string tiffs = this.Folder("tiffs", "a.tif", "b.tiff", "c.txt");
            this.Choose("btnInput", tiffs);
            Assert.Equal(tiffs + Path.DirectorySeparatorChar, this.Control<Label>("lblInput").Text);
            // Both .tif and .tiff count, and c.txt is left out.
            Assert.Equal(new[] { "a.tif", "b.tiff" }, this.Listed());
            Assert.Equal("2 files", this.Control<Label>("lblDocs").Text);
            Assert.True(this.Control<Button>("btnOutput").Enabled);

            // A second folder must replace the list and the count rather than add to them.
            this.Choose("btnInput", this.Folder("none", "c.txt"));
            Assert.Empty(this.Listed());
            Assert.Equal("0 files", this.Control<Label>("lblDocs").Text);
        }

        [Fact]
        public void OutputFolderShowsItAndEnablesSplit()
        {
            string output = this.Folder("out");
            this.ChooseFolders(this.Folder("in"), output);
            Assert.Equal(output + Path.DirectorySeparatorChar, this.Control<Label>("lblOutput").Text);
            Assert.True(this.Control<Button>("btnSplit").Enabled);
        }

        [Fact]
        public void SplitWritesOnePageAFileAndCopiesSinglePages()
        {
            string input = this.Folder("in"), output = this.Folder("out");
            File.Copy(this.Data("scan.tif"), Path.Combine(input, "scan.tif"));
            File.Copy(this.Data("one.tif"), Path.Combine(input, "one.tif"));
            this.ChooseFolders(input, output);
            // Split only handles selected files; the next test shows the error when none are
            // selected.
            this.Press("btnSelectAll");
            Assert.Equal("", this.Press("btnSplit"));

            Assert.Equal("2 Files Split.", this.Control<StatusBar>("stb1").Text);
            // A single-page file is copied byte for byte under its own name.
            Assert.Equal(File.ReadAllBytes(this.Data("one.tif")), File.ReadAllBytes(Path.Combine(output, "one.tif")));
            using (Bitmap scan = new Bitmap(this.Data("scan.tif")))
            {
                for (int page = 1; page <= 3; page++)
                {
                    // Each page of a multi-page file becomes name-page.tif, with pages counted
                    // from 1.
                    using (Bitmap split = new Bitmap(Path.Combine(output, "scan-" + page + ".tif")))
                    {
                        Assert.Equal(1, split.GetFrameCount(FrameDimension.Page));
                        scan.SelectActiveFrame(FrameDimension.Page, page - 1);
                        AssertSamePixels(scan, split);
                    }
                }
            }
            // 3 pages plus 1 copy gives 4, so scan.tif itself must not be copied.
            Assert.Equal(4, Directory.GetFiles(output).Length);
        }

        [Fact]
        public void SplitWithNothingSelectedShowsTheErrorAndWritesNothing()
        {
            string input = this.Folder("in"), output = this.Folder("out");
            File.Copy(this.Data("scan.tif"), Path.Combine(input, "scan.tif"));
            this.ChooseFolders(input, output);
            Assert.StartsWith("Error in saving:", this.Press("btnSplit"));
            Assert.Empty(Directory.GetFiles(output));
        }

        [Fact]
        public void FitStringKeepsShortTextsAndTheEndOfLongOnes()
        {
            Compact.CompactLibrary library = new Compact.CompactLibrary();
            Assert.Equal("scan-1.tif", library.fncFitString("scan-1.tif", 10));
            // 19 characters exceed 14, so the last 14 - 3 = 11 characters, "/scan-1.tif", follow
            // "..."; at exactly 10 the text above stays unchanged.
            Assert.Equal(".../scan-1.tif", library.fncFitString("/tmp/out/scan-1.tif", 14));
        }
    }
}
