using System.Drawing;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Compact_Suite.Tests
{
    public class SplitterTests
    {
        [Fact]
        public void StartShowsTheWindowWithItsTitleAndIcon()
        {
            using (Splitter form = new Splitter())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
                Assert.Equal("Tiff Splitter", form.Text);
                Assert.Equal(new Size(32, 32), form.Icon.Size);
            }
        }
    }
}
