/*
 * Shows a fixed licence text with Accept and Decline buttons. Either button reports the choice
 * through EulaAccepted and then closes the form, so listeners must subscribe before the form is
 * shown.
 */
namespace ImageClassifierFormPPE;

/// <summary>The licence agreement shown on the first run.</summary>
public class Eula : Form
{
    /// <summary>
    /// Carries true for Accept and false for Decline; closing the window from its title bar raises
    /// nothing.
    /// </summary>
    public event Action<bool>? EulaAccepted;

    public Eula()
    {
        Text = "End User Licence Agreement";
        ClientSize = new Size(560, 420);
        StartPosition = FormStartPosition.CenterScreen;

        var agreement = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Location = new Point(12, 12),
            Size = new Size(536, 350),
            Text = "This software is licensed, not sold. You may install and use it to scan images that you " +
                   "are entitled to process. You may not copy, modify, reverse engineer or redistribute it. The " +
                   "detections it reports are an aid and not a guarantee of safety; you remain responsible for " +
                   "checking the results. The software is provided as is, without warranty of any kind."
        };
        var accept = new Button { Text = "Accept", Location = new Point(372, 376), Size = new Size(84, 30) };
        var decline = new Button { Text = "Decline", Location = new Point(464, 376), Size = new Size(84, 30) };
        accept.Click += (_, _) => Answer(true);
        decline.Click += (_, _) => Answer(false);
        Controls.AddRange([agreement, accept, decline]);
    }

    /// <summary>
    /// The event fires before Close, so handlers run while the form is still open; with no
    /// subscriber the choice is dropped and the form just closes.
    /// </summary>
    private void Answer(bool accepted)
    {
        EulaAccepted?.Invoke(accepted);
        Close();
    }
}
