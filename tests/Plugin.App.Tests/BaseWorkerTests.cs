/*
 * Tests a BaseWorker subclass whose first Elapsed call throws. Log lines are captured in an
 * in-memory Serilog sink, and Wait.Until polls until the expected tick counts appear. Test
 * parallelization is off for the whole assembly, which matters because the plug-in tests replace
 * Console output and set a process-wide environment variable.
 */
using Awesome.Worker.Base;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.App.Tests;

public sealed class LogSink : ILogEventSink
{
    public List<string> Messages { get; } = new();

    public void Emit(LogEvent logEvent)
    {
        // Workers log from their own threads, so two Emit calls can overlap.
        lock (Messages)
        {
            Messages.Add(logEvent.RenderMessage());
        }
    }

    public ILogger Logger() => new LoggerConfiguration().WriteTo.Sink(this).CreateLogger();
}

public static class Wait
{
    public static void Until(Func<bool> condition)
    {
        // Polls at most 100 times with 100 ms sleeps, about ten seconds. It then checks once more,
        // so a timeout fails through Assert.
        for (var i = 0; i < 100 && !condition(); i++)
        {
            Thread.Sleep(100);
        }

        Assert.True(condition());
    }
}

public class BaseWorkerTests
{
    private sealed class Worker(TimeSpan interval, ILogger logger) : BaseWorker("TestWorker", interval, false, logger)
    {
        public int Ticks;

        public override void Elapsed()
        {
            // Only the first increment returns 1, so just the first tick throws.
            if (Interlocked.Increment(ref Ticks) == 1)
            {
                throw new InvalidOperationException("first tick fails");
            }
        }
    }

    [Fact]
    public void FirstTickComesAtOnceAndAThrowingTickIsLoggedWithoutStoppingTheNext()
    {
        var sink = new LogSink();
        using var hourly = new Worker(TimeSpan.FromHours(1), sink.Logger());
        using var often = new Worker(TimeSpan.FromMilliseconds(50), sink.Logger());
        hourly.Start();
        often.Start();

        // An hourly worker can only reach one tick inside the ten-second wait if its first tick
        // does not wait out the interval. More than two fast ticks show that ticking goes on after
        // the throw.
        Wait.Until(() => hourly.Ticks == 1 && often.Ticks > 2);
        Assert.Contains(sink.Messages, message => message.Contains("TestWorker") && message.Contains("first tick fails"));
    }

    [Fact]
    public void DisposeStopsTheTicks()
    {
        var worker = new Worker(TimeSpan.FromMilliseconds(20), new LogSink().Logger());
        worker.Start();
        Wait.Until(() => worker.Ticks > 1);
        worker.Dispose();
        // The first sleep lets any tick already running finish. The count must then stay fixed for
        // 200 ms.
        Thread.Sleep(100);
        var ticks = worker.Ticks;
        Thread.Sleep(200);
        Assert.Equal(ticks, worker.Ticks);
    }
}
