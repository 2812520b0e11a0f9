// Stand-in for the ReaLTaiizor control library (not served by the registry): each control is a thin
// subclass of the Windows Forms control it plays, with only the members the program calls.
namespace ReaLTaiizor.Forms
{
    public class LostForm : System.Windows.Forms.Form
    {
    }
}

namespace ReaLTaiizor.Controls
{
    public class LostPanel : System.Windows.Forms.Panel
    {
    }

    public class LostBorderPanel : System.Windows.Forms.Panel
    {
    }

    public class Panel : System.Windows.Forms.Panel
    {
    }

    public class LabelEdit : System.Windows.Forms.Label
    {
    }

    public class HopeSwitch : System.Windows.Forms.CheckBox
    {
    }

    public class HopePictureBox : System.Windows.Forms.PictureBox
    {
    }

    public class CyberButton : System.Windows.Forms.Button
    {
    }

    public class CyberCheckBox : System.Windows.Forms.CheckBox
    {
    }

    public class ComboBox : System.Windows.Forms.ComboBox
    {
    }
}
