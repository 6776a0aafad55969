/*
 * Moves an order into cooking in two stages: first on the order itself, and then on the
 * kitchen-screen order linked to it. In the first stage, pending items are printed, and printed
 * items that have not yet started are then put into cooking. In the second stage, unprocessed
 * kitchen items are advanced to Processing1. Between steps the order is reloaded by Id through
 * `_operationService`, so each selection sees the state left by the previous call. Any exception
 * ends the whole sequence inside `StartOrderCooking`, where it is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.App.Services
{
   public sealed class CookingService : ICookingService
   {
      private readonly ILogger _logger;
      /// <summary>
      /// Passed to the print and start-cooking calls. The kitchen-screen status change is made
      /// without it.
      /// </summary>
      private readonly ICredentials _credentials;
      private readonly IOperationService _operationService;

      public CookingService(ILogger logger, ICredentials credentials, IOperationService operationService)
      {
         _logger = logger;
         _credentials = credentials;
         _operationService = operationService;
      }

      /// <summary>
      /// Runs the order stage before the kitchen-screen stage, so items printed and started here
      /// can reach the screen afterwards. If the first stage throws, the second is skipped. Any
      /// exception, including `ArgumentNullException` for a null order, is logged through the
      /// static Serilog `Log` and not rethrown.
      /// </summary>
      public void StartOrderCooking(IOrder order, IOperationService operationService)
      {
         try
         {
            _logger.Information(order);
            DoCooking(order, operationService);
            DoKitchenScreenCooking(order, operationService);
         }
         catch (EntityAlreadyInUseException e)
         {
            // An order held elsewhere is logged at information level without the exception object.
            // All other failures are logged as errors with the exception.
            Log.Information("Заказ {OrderNum}:{OrderId} не удалось перевести в готовку: {ErrorMessage}", order.Number, order.Id, e.Message);
         }
         catch (Exception e)
         {
            Log.Error(e, "Заказ {OrderNum}:{OrderId} не удалось перевести в готовку: {ErrorMessage}", order.Number, order.Id, e.Message);
         }
      }

      /// <summary>
      /// Only `order.Id` of the argument is used; the items come from a freshly loaded copy. It
      /// returns cooking items whose status is still `Added` and that are not deleted.
      /// </summary>
      private List<IOrderCookingItem> GetUnprintedItems(IOrder order)
      {
         order = _operationService.GetOrderById(order.Id);
         return order.Items.OfType<IOrderCookingItem>()
            .Where(item => item.Status == OrderItemStatus.Added).Where(item => !item.Deleted).ToList();
      }

      private void PrintOrderItems(IOrder order, IOperationService operationService)
      {
         // With no such items nothing is printed and no log entry is written.
         var items = GetUnprintedItems(order);

         if (items.Any())
         {
            try
            {
               operationService.PrintOrderItems(_credentials, order, items);
               _logger.Information("Заказ {OrderNum}:{OrderId}. Позиции были распечатаны: {@Items}.", order.Number, order.Id, items.Select(item => new { item.Deleted, item.Status }));
            }
            catch (EntityNotFoundException)
            {
               // On `EntityNotFoundException` it reloads and re-selects once, then prints again. A
               // second failure propagates to `StartOrderCooking`.
               order = _operationService.GetOrderById(order.Id);
               items = GetUnprintedItems(order);
               operationService.PrintOrderItems(_credentials, order, items);
               _logger.Information("Заказ {OrderNum}:{OrderId}. Позиции были распечатаны: {@Items}.", order.Number, order.Id, items.Select(item => new { item.Deleted, item.Status }));
            }
         }
      }

      private void DoCooking(IOrder order, IOperationService operationService)
      {
         if (order == null)
         {
            throw new ArgumentNullException(nameof(order));
         }

         PrintOrderItems(order, operationService);
         // Reloaded after printing so the `PrintTime` values set by the print call are visible to
         // the filter below.
         order = _operationService.GetOrderById(order.Id);
         // Selects items that are printed, not yet started, not deleted, and whose status is at
         // most `PrintedNotCooking`. That status test relies on the enum's declared order.
         var items = order.Items.OfType<IOrderCookingItem>()
            .Where(item => item.PrintTime.HasValue).Where(item => !item.CookingStartTime.HasValue)
            .Where(item => item.Status <= OrderItemStatus.PrintedNotCooking).Where(item => !item.Deleted).ToList();

         if (items.Any())
         {
            order = _operationService.GetOrderById(order.Id);
            operationService.StartProductsCooking(_credentials, order, items);
            _logger.Information("Заказ {OrderNum}:{OrderId} переведен в готовку.", order.Number, order.Id);
         }
      }
      
      private void DoKitchenScreenCooking(IOrder order, IOperationService operationService)
      {
         if (order == null)
         {
            throw new ArgumentNullException(nameof(order));
         }
         
         // Takes the first kitchen order whose `BaseOrderId` equals the order's Id. If there is
         // none, this stage does nothing.
         var kitchenOrder = operationService.GetKitchenOrders().FirstOrDefault(item => item.BaseOrderId.Equals(order.Id));

         if (kitchenOrder != null)
         {
            // Product items contribute their modifiers. Compound items contribute common, primary
            // and secondary modifiers, with null lists or components treated as empty. Any other
            // item type throws `NotSupportedException`, which ends up in the general catch. Only
            // separate, undeleted modifiers below `Processing1` are kept.
            var modifiers = kitchenOrder.Items.SelectMany(item =>
                  item is IKitchenOrderProductItem productItem ? productItem.Modifiers :
                  item is IKitchenOrderCompoundItem compoundItem ?
                  (compoundItem.CommonModifiers ?? new List<IKitchenOrderModifierItem>())
                     .Concat(compoundItem.PrimaryComponent?.Modifiers ?? new List<IKitchenOrderModifierItem>())
                     .Concat(compoundItem.SecondaryComponent?.Modifiers ?? new List<IKitchenOrderModifierItem>()) :
                  throw new NotSupportedException())
               .Where(item => !item.Deleted).Where(item => item.IsSeparate).Where(item => item.ProcessingStatus < KitchenOrderItemProcessingStatus.Processing1).ToList();
            
            var cookingItems = kitchenOrder.Items
               .Where(item => !item.Deleted)
               .Where(item => item.ProcessingStatus < KitchenOrderItemProcessingStatus.Processing1).ToList();

            // The call depends only on the item list: it is made even when `modifiers` is empty,
            // and skipped when no item is below `Processing1`.
            if (cookingItems.Any())
            {
               operationService.ChangeKitchenOrderItemsProcessingStatus(
                  kitchenOrder, cookingItems, modifiers, KitchenOrderItemProcessingStatus.Processing1);
               Log.Information("Заказ {OrderNum}:{OrderId} отправлен на кухонный экран.", order.Number, order.Id);
            }
         }
      }
   }
}
