using Autofac;
using Awesome.Worker.Base;
using DynamicData;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Plugin.App.Workers
{
    /// <summary>
    /// Отправка данных для отображения на KitchenPerformanceTable.
    /// </summary>
    [Precreation]
    public class OrderSendWorker : BaseWorker, IWorker
    {
        private readonly IOperationService _operationService;
        private readonly List<IOrder> _stackedOrders;
        private int _revision;
    
        public OrderSendWorker(
            ILogger logger,
            IOperationService operationService) 
            : base(nameof(OrderSendWorker), TimeSpan.FromMinutes(1), false, logger)
        {
            _operationService = operationService;
            _stackedOrders = new List<IOrder>();
            _revision = -1;
            // The timer starts here, so the first tick can run before any other setup the caller
            // does after construction.
            Start();
        }
        
        /// <inheritdoc />
        public override void Elapsed()
        {
            // Чтобы при запуске приложения не отправлялись старые заказы,
            // то нужно актуализировать ревизию (в случае если нет заказов для отправки).             
            if (_revision == -1)
            {
                // The first tick only records the revision and sends nothing, so orders that exist
                // at startup go out only after they change. If the lookup fails, the revision
                // becomes 0 and the next tick sends every order with a revision above 0.
                _revision = GetLatestRevision();
                return;
            }

            var orders = GetLatestOrders();
            // The held-back list is emptied during the merge and must be refilled below, or those
            // orders are lost.
            AddStackedOrders(ref orders);

            if (orders.Any() == false)
            {
                return;
            }

            // Если заказ доставки обновился, но он не обработал дополнительные данные
            // (в данном случае - временных промежуток доставки), то необходимо сохранить этот
            // заказ для последующей отправки и убрать из исходного списка заказов для отправки.
            foreach (var order in orders)
            {
                // Delivery orders whose duration is not yet correct are held back and retried on
                // the next tick.
                if (order is IDeliveryOrder deliveryOrder && 
                    OrderDurationHelper.IsActualDurationCorrect(deliveryOrder, _operationService, Logger) == false)
                {
                    _stackedOrders.Add(deliveryOrder);
                }
            }

            // При наличии сохраненных заказов (из-за некорректных данных externalData), то
            // нужно убрать сохраненные дубликаты из исходного списка заказов для отправки.
            if (_stackedOrders.Any())
            {
                Logger.Information("[{WorkerName}] Заказы {Orders} не были отправлены, т.к. для них еще не было установлено корректное duration из externalData заказа.",
                    nameof(OrderSendWorker), _stackedOrders.Select(x => $"{x.Number}:{x.Id}"));

                // This removes the held-back instances from this tick's list, so only the valid
                // orders are sent.
                orders.RemoveMany(_stackedOrders);
                if (orders.Any() == false)
                {
                    return;
                }
            }

            if (PluginContext.Container.Resolve<IOrderService>().TrySendOrders(orders))
            {
                // Если есть заказы на отправку, но нет сохраненных, то обновление
                // значением ревизии произойдет обычным способом.
                _revision = GetLatestRevision(orders);
                Logger.Information("[{WorkerName}] Last revision updated to: {Revision}", nameof(OrderSendWorker), _revision);
                return;
            }
            
            // Отправить уведомление о том, что post-запрос не выполнился.
            _operationService.AddWarningMessage(
                "Не удалось отправить данные на Kitchen Performance Table, проверьте подключение к интернету.",
                    "Braleria Kitchen",
                    TimeSpan.FromSeconds(5));
            
            // Сохранить заказы для повторной отправки, т.к. сохраненные ранее заказы уже убраны из очереди.
            _stackedOrders.AddRange(orders);
            Logger.Information("[{WorkerName}] Unable to send orders. Last revision is: {Revision}",
                nameof(OrderSendWorker), _revision);
        }

        /// <summary>
        /// Получить последние актуальные заказы.
        /// </summary>
        /// <remarks>В случае, если при попытке получить
        /// список заказов выбросилось исключение, то будет возвращен пустой список.</remarks>
        /// <returns>Список актуальных заказов.</returns>
        private List<IOrder> GetLatestOrders()
        {
            try
            {
                // Only orders newer than the last sent revision are selected, so an unchanged
                // order is never sent twice.
                var list = _operationService.GetOrders(
                    false, false).Where(x => x.Revision > _revision).ToList();
                    
                if (list.Count < 1)
                {
                    Logger.Information("[{WorkerName}] Orders with a revision higher than {Revision} were not found",
                        nameof(OrderSendWorker), _revision);
                    return new List<IOrder>();
                }
    
                Logger.Information("[{WorkerName}] Get list to send {Count} orders. Order numbers: {OrderNumbers}",
                    nameof(OrderSendWorker), list.Count, list.Select(o => o.Number).ToList());
                return list;
            }
            catch (ArgumentNullException)
            {
                Logger.Information("[{WorkerName}]The list of orders was not updated with new orders",
                    nameof(OrderSendWorker));
                return new List<IOrder>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[{WorkerName}] An unexpected error occurred while looking up orders: {ExMessage}",
                    nameof(OrderSendWorker), ex.Message);
                return new List<IOrder>();
            }
        }

        /// <summary>
        /// Добавить сохраненные ранее заказы в общую очередь заказов.
        /// </summary>
        private void AddStackedOrders(ref List<IOrder> orders)
        {
            if (_stackedOrders.Any())
            {
                foreach (var order in orders)
                {
                    if (_stackedOrders.Any(x => x.Id == order.Id))
                    {
                        // A freshly fetched order replaces its held copy with the same Id, so the
                        // newer state is the one sent.
                        _stackedOrders.Remove(_stackedOrders.FirstOrDefault(x => x.Id == order.Id));
                    }
                }

                if (_stackedOrders.Any())
                {
                    orders.AddRange(_stackedOrders);
                    _stackedOrders.Clear();
                }
            }
        }
        
        /// <summary>
        /// Получить номер последней (максимальной) ревизии из списка заказа.
        /// </summary>
        private int GetLatestRevision(List<IOrder> orders = null)
        {
            if (orders != null)
            {
                // The caller only passes a non-empty list here, because Max throws on an empty
                // sequence.
                return orders.Max(x => x.Revision);
            }

            var result = 0;
            try
            {
                // Max throws InvalidOperationException when there are no orders, which is caught
                // below.
                result = _operationService.GetOrders(false, false).Max(x => x.Revision);
                Logger.Information("[{WorkerName}] Last revision is {revision}",
                    nameof(OrderSendWorker), result);

                return result;
            }
            catch (InvalidOperationException)
            {
                Logger.Information("[{WorkerName}] Failed to get the latest revision because the list of orders is unavailable.",
                    nameof(OrderSendWorker));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[{WorkerName}] While getting the latest revision, an unexpected error occurred.: {ErrorMessage}",
                    nameof(OrderSendWorker), ex.Message);
            }

            // Returns 0 when the revision cannot be read.
            return result;
        }
    }
}
