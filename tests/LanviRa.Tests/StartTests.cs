/*
 * Checks that a newly shown window is logged out, with page buttons off, reboot hidden and the
 * progress page in front.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace LanviRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_OpensLoggedOut()
        {
            using (Ui ui = new Ui())
            {
                // The window is expected at 816 by 470 pixels.
                Assert.Equal(new Size(816, 470), ui.Form.Size);
                Assert.False(ui.Get<Button>("InformationBtn").Enabled);
                Assert.False(ui.Get<Button>("IOBtn").Enabled);
                Assert.False(ui.Get<Button>("SerialBtn").Enabled);
                Assert.False(ui.Get<Button>("WirelessBtn").Enabled);
                Assert.False(ui.Get<ToolStripMenuItem>("rebootToolStripMenuItem").Visible);
                // Child index 0 marks the panel in front.
                Assert.Equal(0, ui.Form.Controls.GetChildIndex(ui.Get<Panel>("ProgressPanel")));
            }
        }
    }
}
