/*
 * Returns true when the order's "duration" external data is absent, is not an integer or equals
 * Duration. Only a real mismatch is logged and returns false, as "30" against a Duration of 25
 * does.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Helpers
{
    public static class OrderDurationHelper
    {
        /// <summary>
        /// Проверить, что duration из externalData заказа доставки (в минутах) уже применен к заказу.
        /// </summary>
        public static bool IsActualDurationCorrect(IDeliveryOrder order, IOperationService operationService, ILogger logger)
        {
            if (!int.TryParse(operationService.GetOrderExternalData(order, "duration"), out var duration) || duration == order.Duration)
            {
                return true;
            }

            logger.Information("Заказ {OrderNum}:{OrderId}: duration из externalData {Duration} не совпадает с duration заказа {OrderDuration}",
                order.Number, order.Id, duration, order.Duration);
            return false;
        }
    }
}
