// Stand-in for the outside IPAddressControlLib library, which no package registry here serves.
// LanviRa only uses Text, Enabled and layout, so a TextBox that holds the dotted address is enough.
namespace IPAddressControlLib
{
    public class IPAddressControl : System.Windows.Forms.TextBox
    {
    }
}
