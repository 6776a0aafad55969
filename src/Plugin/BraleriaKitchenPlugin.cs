/*
 * Sets up the plug-in when the terminal creates it. It configures a console Serilog logger, then
 * an Autofac container holding the client, services and workers. The container is published in the
 * static PluginContext.Container for code that cannot take constructor injection. Dispose disposes
 * that container and the disposable components it created.
 */
using System.Linq;
using System.Reflection;
using Autofac;
using Clients.EvoKitchen;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App
{
    /// <summary>
    /// Плагин Braleria Kitchen; создается терминалом.
    /// </summary>
    public sealed class BraleriaKitchenPlugin : IFrontPlugin
    {
        public BraleriaKitchenPlugin(IOperationService operationService)
        {
            Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

            var assembly = typeof(BraleriaKitchenPlugin).Assembly;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Log.Logger).As<ILogger>();
            builder.RegisterInstance(operationService).As<IOperationService>();
            builder.Register(c => c.Resolve<IOperationService>().AuthenticateByPin(c.Resolve<IGeneralConstantsService>().IikoUserPin))
                .As<ICredentials>();
            builder.RegisterType<EvoKitchenClient>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterAssemblyTypes(assembly).Where(type => type.Name.EndsWith("Service")).AsImplementedInterfaces();
            // Workers are single instances under both IWorker and their own type, so resolving a
            // marked worker below creates the one instance that runs.
            builder.RegisterAssemblyTypes(assembly).AssignableTo<IWorker>().As<IWorker>().AsSelf().SingleInstance();
            PluginContext.Container = builder.Build();

            foreach (var type in assembly.GetTypes().Where(type => type.GetCustomAttribute<PrecreationAttribute>() != null))
            {
                // Resolving by the class itself finds only types registered as themselves, which
                // here means the workers.
                PluginContext.Container.Resolve(type);
            }

            Log.Information("Braleria Kitchen started");
        }

        public void Dispose()
        {
            PluginContext.Container.Dispose();
        }
    }
}
