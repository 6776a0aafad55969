/*
 * Serilog extension methods that log an order in one of two forms. A delivery order gets a
 * multi-line entry with its origin, duration and each of its time stamps. Any other order is
 * logged with only its number and id.
 */
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services
{
   public static class LoggerExtensions
   {
      /// <summary>
      /// Callers holding an `IOrder` reach this overload even for delivery orders. The runtime type
      /// check therefore sends those orders to the detailed overload, and the `return` keeps the
      /// short entry from also being written.
      /// </summary>
      public static void Information(this ILogger logger, IOrder order)
      {
         if (order is IDeliveryOrder deliveryOrder)
         {
            logger.Information(deliveryOrder);
            return;
         }

         logger.Information("Заказ {OrderNum}:{OrderId}", order.Number, order.Id);
      }

      /// <summary>
      /// Each placeholder is filled by position from the argument list. Adding a field therefore
      /// needs a placeholder and an argument at the same position, or later values shift into the
      /// wrong names.
      /// </summary>
      public static void Information(this ILogger logger, IDeliveryOrder deliveryOrder)
      {
         logger.Information("Заказ {OrderNum}:{OrderId} \n" +
                            "  OriginName:{OriginName} \n" +
                            "  Duration:{Duration} \n" +
                            "  ActualDeliverTime:{ActualDeliverTime} \n" +
                            "  BillTime:{BillTime} \n" +
                            "  CancelTime:{CancelTime} \n" +
                            "  CloseTime:{CloseTime} \n" +
                            "  ConfirmTime:{ConfirmTime} \n" +
                            "  CookingFinishTime:{CookingFinishTime} \n" +
                            "  CreateTime:{CreateTime} \n" +
                            "  DeliveryCloseTime:{DeliveryCloseTime} \n" +
                            "  ExpectedDeliverTime:{ExpectedDeliverTime} \n" +
                            "  OpenTime:{OpenTime} \n" +
                            "  PredictedCookingCompleteTime:{PredictedCookingCompleteTime} \n" +
                            "  PredictedDeliveryTime:{PredictedDeliveryTime} \n" +
                            "  PricingTime:{PricingTime} \n" +
                            "  PrintTime:{PrintTime} \n" +
                            "  SendTime:{SendTime} \n  ",
            deliveryOrder.Number, deliveryOrder.Id, deliveryOrder.OriginName, deliveryOrder.Duration, deliveryOrder.ActualDeliverTime,
            deliveryOrder.BillTime, deliveryOrder.CancelTime, deliveryOrder.CloseTime, deliveryOrder.ConfirmTime,
            deliveryOrder.CookingFinishTime, deliveryOrder.CreateTime, deliveryOrder.DeliveryCloseTime,
            deliveryOrder.ExpectedDeliverTime, deliveryOrder.OpenTime, deliveryOrder.PredictedCookingCompleteTime,
            deliveryOrder.PredictedDeliveryTime, deliveryOrder.PricingTime, deliveryOrder.PrintTime, deliveryOrder.SendTime);
      }
   }
}
