using System.Reflection;
using GamingOptimizer.Forms;

namespace GamingOptimizer.Tests;

/// <summary>
/// Drives MainForm as a user would: shows it, opens a tab through its nav button, clicks, and
/// answers the message boxes the click opens.
/// </summary>
internal static class Ui
{
    public static MainForm Open(string tab)
    {
        var form = new MainForm();
        form.Show();
        Pump(() => true);
        Find<Button>(form, tab).PerformClick();
        return form;
    }

    public static T Find<T>(Control root, string text) where T : Control =>
        FindOrNull<T>(root, text) ?? throw new InvalidOperationException($"'{text}' nicht gefunden");

    private static T? FindOrNull<T>(Control root, string text) where T : Control
    {
        foreach (Control c in root.Controls)
            if ((c is T t && c.Text == text ? t : FindOrNull<T>(c, text)) is { } found) return found;
        return null;
    }

    /// <summary>Runs the message loop until done() holds; false after the timeout.</summary>
    public static bool Pump(Func<bool> done, int timeoutMs = 20000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        do
        {
            Application.DoEvents();
            if (done()) return true;
            Thread.Sleep(20);
        } while (DateTime.UtcNow < end);
        return false;
    }

    /// <summary>Clicks a button that stays disabled while its job runs, and waits for the job.</summary>
    public static void ClickAndWait(Button button, int timeoutMs = 20000)
    {
        button.PerformClick();
        Assert.True(Pump(() => button.Enabled, timeoutMs));
    }

    /// <summary>
    /// Clicks and answers every message box that opens meanwhile with the given button, waiting
    /// for at least the given number of boxes. Returns the texts of the boxes in order.
    /// </summary>
    public static List<string> Click(Button button, DialogResult answer = DialogResult.OK, int boxes = 0)
    {
        var texts = new List<string>();
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name != "MessageBoxForm" || !f.Visible) continue;
                var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                texts.Add(text?.ToString() ?? f.Text);
                f.DialogResult = answer;
            }
        };
        timer.Start();
        button.PerformClick();
        Pump(() => texts.Count >= boxes);
        timer.Stop();
        return texts;
    }
}
