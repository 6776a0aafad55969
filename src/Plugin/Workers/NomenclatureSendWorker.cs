/*
 * Every twelve hours the worker reads settings from the container and, unless they are missing or
 * menu updates are off, has the nomenclature service send categories, then items.
 */
using Autofac;
using Awesome.Worker.Base;
using Clients.EvoKitchen.Interfaces;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Serilog;
using System;

namespace Plugin.App.Workers
{
    /// <summary>
    /// Отправка номенклатуры (категорий и блюд).
    /// </summary>
    [Precreation]
    public class NomenclatureSendWorker : BaseWorker, IWorker
    {
        private readonly INomenclatureService _nomenclatureService;

        public NomenclatureSendWorker(
            INomenclatureService nomenclatureService,
            ILogger logger)
            : base(nameof(NomenclatureSendWorker), TimeSpan.FromHours(12), false, logger)
        {
            _nomenclatureService = nomenclatureService;
            // Start comes after the field assignment so that no tick can reach Elapsed with the
            // service unset.
            Start();
        }

        /// <inheritdoc />
        public override void Elapsed()
        {
            // Settings are read again on every tick, so turning menu updates on or off takes
            // effect at the next run.
            var settings = PluginContext.Container.Resolve<ISettingsClient>().GetSettings().Data;
            if (settings == null)
            {
                return;
            }

            if (settings.UpdateMenuEnabled == false)
            {
                return;
            }

            _nomenclatureService.TrySendCategories();
            _nomenclatureService.TrySendItems();
        }
    }
}
