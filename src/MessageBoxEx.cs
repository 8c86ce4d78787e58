using System.Windows.Forms;

namespace LanviRa
{
    /// <summary>
    /// Message box that is always owned by the given window, so it opens over it.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption);
        }
    }
}
