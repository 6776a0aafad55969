/*
 * Every five minutes, starting from construction, the worker sends a ping through a client
 * resolved from the plugin container.
 */
using Autofac;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Plugin.App.Workers
{
    /// <summary>
    /// Отправка пингов.
    /// </summary>
    [Precreation]
    public class PingWorker : BaseWorker, IWorker
    {
        public PingWorker(ILogger logger)
            : base(nameof(PingWorker), TimeSpan.FromMinutes(5), false, logger)
        {
            Start();
        }

        /// <inheritdoc />
        public override void Elapsed()
        {
            // The ping runs on the thread pool without being awaited, so Elapsed returns at once.
            Task.Run(() => { PluginContext.Container.Resolve<IPingClient>().SendPing(); });
        }
    }
}
