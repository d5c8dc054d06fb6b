/*
 * Checks the script log of a manager: how many entries a reader sees and in what order, how a
 * reader waits for new entries and stops on close, and how the running-script count and loading
 * report while scripts run.
 */
using System.ComponentModel;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.Logging;
using Xunit;

namespace CybeLor.AppSuite.Scripting.Tests;

public class ScriptLogTests
{
    // A manager of its own, so that its log holds only what the test writes.
    static ScriptManagerImpl NewManager() => new(TestApp.App);

    /// <summary>
    /// Reads a line on a pool thread and gives up after millis, returning null. A stalled reader
    /// then fails the assertion instead of hanging the test.
    /// </summary>
    static string? ReadLineWithin(TextReader reader, int millis)
    {
        var task = Task.Run(reader.ReadLine);
        return task.Wait(millis) ? task.Result : null;
    }

    [AvaloniaFact]
    public async Task Reader_GivesEntriesOldestFirst_AtMost64()
    {
        var manager = NewManager();
        var logger = manager.CreateScriptLogger("cap");
        for (var i = 0; i < 70; ++i)
            logger.LogInformation("entry {i}", i);
        // Of 70 entries only the last 64 are kept, so the first line read is entry 6, followed by
        // entries 7 through 69.
        using var reader = await manager.OpenLogReaderAsync(CancellationToken.None);
        var first = new System.Text.StringBuilder();
        // The first line is read one character at a time up to the newline. It is then matched
        // against the time, level, logger name and message.
        for (var c = reader.Read(); c != '\n'; c = reader.Read())
            first.Append((char)c);
        Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} \[Information\] cap: entry 6$", first.ToString());
        for (var i = 7; i < 70; ++i)
            Assert.EndsWith($"cap: entry {i}", ReadLineWithin(reader, 2000));
    }

    [AvaloniaFact]
    public async Task Reader_OpenedBeforeAnyEntry_WaitsThenGetsIt_AndCloseEndsTheWait()
    {
        var manager = NewManager();
        // No entry exists yet, so the read must still be waiting after 200 ms and must finish once
        // the logger writes.
        var reader = await manager.OpenLogReaderAsync(CancellationToken.None);
        var read = Task.Run(reader.ReadLine);
        Assert.False(read.Wait(200));
        manager.CreateScriptLogger("late").LogError("arrived");
        Assert.EndsWith("[Error] late: arrived", await read.WaitAsync(TimeSpan.FromSeconds(2)));
        var waiting = Task.Run(reader.ReadLine);
        Assert.False(waiting.Wait(200));
        // Closing the reader ends the pending read with ObjectDisposedException.
        reader.Close();
        await Assert.ThrowsAsync<ObjectDisposedException>(() => waiting.WaitAsync(TimeSpan.FromSeconds(2)));
    }

    [AvaloniaFact]
    public async Task RunningState_ChangesWhileScriptsRun_AndReturnsToZero()
    {
        var manager = TestApp.Manager;
        var counts = new List<int>();
        var loadings = new List<double>();
        PropertyChangedEventHandler handler = (_, e) =>
        {
            if (e.PropertyName == nameof(IScriptManager.RunningScriptCount))
                lock (counts) counts.Add(manager.RunningScriptCount);
            else if (e.PropertyName == nameof(IScriptManager.ScriptRunningLoading))
                lock (loadings) loadings.Add(manager.ScriptRunningLoading);
        };
        manager.PropertyChanged += handler;
        try
        {
            // Four C# scripts each sleep for 1.5 s, so the running count and loading rise above
            // zero while they run.
            var runs = Enumerable.Range(0, 4).Select(_ => manager.CreateScript(ScriptLanguage.CSharp, "Thread.Sleep(1500);", default).RunAsync(new Testing.MockContext(TestApp.App), CancellationToken.None)).ToArray();
            await Task.WhenAll(runs);
            // Waits up to 40 × 100 ms for the count to reach zero. It then waits a further 1.5 s
            // with the handler still attached, so notifications raised after the runs end are
            // still recorded.
            for (var i = 0; i < 40 && manager.RunningScriptCount != 0; ++i)
                await Task.Delay(100);
            await Task.Delay(1500);
        }
        finally
        {
            manager.PropertyChanged -= handler;
        }
        Assert.Contains(counts, it => it > 0);
        Assert.Equal(0, manager.RunningScriptCount);
        Assert.Contains(loadings, it => it > 0);
    }

    [AvaloniaFact]
    public async Task IOTaskFactory_RunsAndIsWaitedFor()
    {
        var done = false;
        // The task sleeps 200 ms before setting done, so done is true only if the wait lasted
        // until the task ended.
        _ = TestApp.Manager.IOTaskFactory.StartNew(() => { Thread.Sleep(200); done = true; });
        await TestApp.Manager.WaitForIOTaskCompletion();
        Assert.True(done);
    }
}
