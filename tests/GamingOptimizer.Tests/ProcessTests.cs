/*
 * Tests the process tab and ProcessManager with processes started through Stubs.StartNamed. It
 * covers listing and classifying them, killing one, the gaming cleanup, and the refusal to kill a
 * system process. Row finds a grid row by the ProcessInfo stored in its Tag.
 */
using GamingOptimizer.Core;

namespace GamingOptimizer.Tests;

[Collection("Desktop")]
public class ProcessTests
{
    private static DataGridViewRow? Row(Forms.MainForm form, int pid) =>
        form.dgvProcesses.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => ((ProcessInfo)r.Tag).Pid == pid);

    [Fact]
    public void Processes_ListKillAndGamingCleanup()
    {
        using var vlc = Stubs.StartNamed("vlc");
        using var form = Ui.Open("Prozesse");
        Ui.ClickAndWait(form.btnScanProc);
        var row = Row(form, vlc.Id)!;
        Assert.Equal("Gaming-Cleanup", row.Cells["procStatus"].Value);

        form.dgvProcesses.ClearSelection();
        row.Selected = true;
        Assert.Contains("beendet", Ui.Click(form.btnKillProc, DialogResult.Yes).Last());
        Assert.True(vlc.WaitForExit(5000));

        using var second = Stubs.StartNamed("vlc");
        // The second message box lists the processes that the cleanup ended.
        Assert.Contains("• vlc", Ui.Click(form.btnGamingClean, DialogResult.Yes)[1]);
        Assert.True(second.WaitForExit(5000));
        Assert.True(Ui.Pump(() => form.btnScanProc.Enabled && Row(form, second.Id) == null));
    }

    [Fact]
    public void KillProcess_RefusesSystemProcesses()
    {
        using var explorer = Stubs.StartNamed("explorer");
        // explorer is killed in finally, so it ends even when an assert fails, because KillProcess
        // is expected to leave it running.
        try
        {
            var info = ProcessManager.GetProcessesAsync().Result.Single(p => p.Pid == explorer.Id);
            Assert.True(info.IsSystem);
            Assert.False(info.IsGamingKillable);

            var (ok, msg) = ProcessManager.KillProcess(explorer.Id);
            Assert.False(ok);
            Assert.Contains("Systemprozess", msg);
            Assert.False(explorer.HasExited);
        }
        finally { explorer.Kill(); }
    }
}
