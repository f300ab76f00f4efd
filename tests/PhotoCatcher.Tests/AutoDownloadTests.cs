/*
 * Drives AutoDownloadForm end to end: each test opens it with a chosen last keyword, adjusts the
 * filters, clicks Start or Stop, and checks the files saved into a fresh folder and the grid's
 * progress cells. Private controls and fields are reached through Stand.Field.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PhotoCatcher.AutoDownloader;
using Xunit;

namespace PhotoCatcher.Tests
{
    public class AutoDownloadTests : IDisposable
    {
        readonly string folder = Stand.NewFolder();
        AutoDownloadForm form;

        public AutoDownloadTests()
        {
            Stand.Start();
        }

        public void Dispose()
        {
            // Closing the form clears the working flag, so a worker still running stops after its
            // current file.
            if (form != null) form.Close();
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        DataGridView Open(string lastKeyword)
        {
            // Sets Form1's static last keyword before construction, because the constructor
            // prefills the first row from it; null leaves the grid empty.
            typeof(Form1).GetField("keywordquery", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, lastKeyword);
            form = new AutoDownloadForm();
            form.Show();
            return Stand.Field<DataGridView>(form, "dataGridViewKeyword");
        }

        void Uncheck(string list, params string[] names)
        {
            CheckedListBox box = Stand.Field<CheckedListBox>(form, list);
            foreach (string name in names) box.SetItemChecked(box.Items.IndexOf(name), false);
        }

        void Start(bool stop)
        {
            Stand.AnswerSetting(folder);
            Stand.Field<Button>(form, "buttonStart").PerformClick();
            if (stop) Stand.Field<Button>(form, "buttonStop").PerformClick();
            // Waits for the worker thread, not the click, since the run is asynchronous; DoEvents
            // then lets the form handle messages still queued.
            Stand.WaitFor(() => !Stand.Field<Thread>(form, "download").IsAlive);
            Application.DoEvents();
        }

        [Fact]
        public void StartDownloadsEveryMatchingImageOfEachKeyword()
        {
            DataGridView grid = Open("flower");
            grid.Rows.Add("sky");
            // Left checked are icon and small with Jpeg, Gif, Png and Bmp; under these, flower
            // gives eight files and sky one.
            Uncheck("checkedListBoxSize", "all", "large", "xlarge", "xxlarge");
            Uncheck("checkedListBoxExtension", "Tiff");
            Start(false);

            Assert.Equal(new[] { "flower03.gif", "flower04.bmp", "flower07.png", "flower09.bmp", "flower13.gif",
                "flower16.jpg", "flower21.jpg", "flower22.png", "sky03.gif" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            // Each pair is a row index and its expected count: bar maximum, bar value and saved
            // count all equal the hits, as every download succeeds.
            foreach (int[] row in new[] { new[] { 0, 8 }, new[] { 1, 1 } })
            {
                DataGridViewRow r = grid.Rows[row[0]];
                Assert.Equal(row[1], ((DataGridViewProgressBarCell)r.Cells[1]).Maximum);
                Assert.Equal(row[1], r.Cells[1].Value);
                Assert.Equal(row[1], r.Cells[2].Value);
            }
        }

        [Fact]
        public void StopEndsTheRun()
        {
            Open("flower");
            Start(true);
            // Stop follows Start at once, so at most the file in progress is saved, and the folder
            // may not exist.
            Assert.InRange(Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0, 0, 1);
        }

        [Fact]
        public void StartWithNoKeywordOnlyShowsTheMessage()
        {
            Open(null);
            Stand.AnswerMessage();
            Stand.Field<Button>(form, "buttonStart").PerformClick();
            Assert.Equal("キーワードを入力して下さい", Stand.Message);
            Assert.Null(Stand.Field<Thread>(form, "download"));
        }

        [Fact]
        public void CellClonesItsRangeAndColumnMaximumReachesEveryRow()
        {
            DataGridViewProgressBarCell cell = new DataGridViewProgressBarCell { Maximum = 7, Mimimum = 2 };
            DataGridViewProgressBarCell copy = (DataGridViewProgressBarCell)cell.Clone();
            Assert.Equal(7, copy.Maximum);
            Assert.Equal(2, copy.Mimimum);

            DataGridViewProgressBarColumn column = new DataGridViewProgressBarColumn();
            DataGridView grid = new DataGridView();
            grid.Columns.Add(column);
            grid.Rows.Add(2);
            // Set after two rows exist and before a third is added, so the value must reach
            // existing cells and the row added later.
            column.Maximum = 50;
            grid.Rows.Add();
            Assert.All(grid.Rows.Cast<DataGridViewRow>(), r => Assert.Equal(50, ((DataGridViewProgressBarCell)r.Cells[0]).Maximum));
        }
    }
}
