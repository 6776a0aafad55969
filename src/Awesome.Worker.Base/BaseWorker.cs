/*
 * Runs Elapsed on a thread-pool timer, first at once and then every interval, until Dispose stops
 * the timer. Each tick tries the shared lock without waiting, so a tick that arrives while the
 * previous Elapsed is still running is dropped, not queued. Exceptions from Elapsed are logged
 * with the worker's name and swallowed, so one failed run does not stop later ones.
 */
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    /// <summary>
    /// Фоновый обработчик: первый запуск сразу, затем раз в интервал, запуски не пересекаются.
    /// </summary>
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly object _sync = new object();
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, bool autoStart, ILogger logger)
        {
            _name = name;
            _interval = interval;
            Logger = logger;
            if (autoStart)
            {
                Start();
            }
        }

        protected ILogger Logger { get; }

        public void Start()
        {
            _timer = new Timer(Tick, null, TimeSpan.Zero, _interval);
        }

        /// <summary>
        /// Called only under the lock, so an implementation never runs concurrently with itself.
        /// </summary>
        public abstract void Elapsed();

        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void Tick(object state)
        {
            if (!Monitor.TryEnter(_sync))
            {
                return;
            }

            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "[{WorkerName}] Unexpected error: {ErrorMessage}", _name, e.Message);
            }
            finally
            {
                Monitor.Exit(_sync);
            }
        }
    }
}
