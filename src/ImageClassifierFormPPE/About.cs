/*
 * Builds a fixed-size dialog centred on its owner that shows the product name and a short
 * description. Close is also the accept button, so pressing Enter closes the dialog too.
 */
namespace ImageClassifierFormPPE;

public class About : Form
{
    public About()
    {
        Text = "About";
        ClientSize = new Size(380, 170);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        var name = new Label { Text = "Velretec SiteSafe v1.2", Font = new Font(Font.FontFamily, 14, FontStyle.Bold), Location = new Point(16, 16), AutoSize = true };
        var description = new Label { Text = "AI-Powered Content Scanner\nby Velretec", Location = new Point(18, 56), AutoSize = true };
        // Setting DialogResult makes the click close a modal dialog and return OK without any
        // click handler.
        var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(284, 124), Size = new Size(80, 30) };
        Controls.AddRange([name, description, close]);
        AcceptButton = close;
    }
}
