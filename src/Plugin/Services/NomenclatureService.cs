/*
 * Exports the product catalog and categories read from the front API to a nomenclature client.
 * Products are mapped to `Item` and split into batches of at most `MaxItemsPerRequest`, each with
 * its own request Guid. Categories go in one request. The send methods turn a zero status code
 * into `TimeoutException` and rethrow it so the Polly policy retries. Other failures are logged
 * inside the send methods and not retried. Anything that escapes the retries is logged by the
 * `Try` methods, which never rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Clients.EvoKitchen.Models.Params;
using Plugin.App.Interfaces;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using RestSharp;
using Serilog;

namespace Plugin.App.Services
{
	public sealed class NomenclatureService : INomenclatureService
   {
      /// <summary>
      /// Batch size for products. For example, 25,000 products become three requests of 10,000,
      /// 10,000 and 5,000.
      /// </summary>
      private const int MaxItemsPerRequest = 10_000;
      
      private readonly IOperationService _operationService;
      private readonly INomenclatureClient _nomenclatureClient;
      private readonly ILogger _logger;

      public NomenclatureService(IOperationService operationService, INomenclatureClient nomenclatureClient, ILogger logger)
      {
         _operationService = operationService;
         _nomenclatureClient = nomenclatureClient;
         _logger = logger;
      }

      /// <summary>
      /// Only 204 No Content counts as success. Any other nonzero status is logged with the
      /// response's error message and treated as finished, with no retry.
      /// </summary>
      private void SendItems(ItemsParam items)
      {
         try
         {
            var response = _nomenclatureClient.SendItems(items);

            if (response.StatusCode == HttpStatusCode.NoContent)
            {
               _logger.Information("Attempt to send {Count} products was successful", items.Items.Count());
            }
            else if ((int)response.StatusCode == 0)
            {
               // A zero status code means no HTTP response arrived. Raising `TimeoutException` is
               // what makes the retry policy try again.
               throw new TimeoutException("Не удалось установить соединение с сервером");
            }
            else
            {
               _logger.Error("Attempt to send products has an unsuccessful response: {ErrorMessage}", response.ErrorMessage);
            }
         }
         catch (TimeoutException)
         {
            // Rethrown so the general catch below does not swallow it; otherwise the policy would
            // never see the failure.
            throw;
         }
         catch (Exception e)
         {
            _logger.Error(e, "Error when trying to send products: {ErrorMessage}", e.Message);
         }
      }

      public void TrySendItems()
      {
         var items = GetItems();
         var itemsParams = new List<ItemsParam>();

         // Cuts batches from the front of the list until at most 10,000 remain.
         while (items.Count > MaxItemsPerRequest)
         {
            itemsParams.Add(new ItemsParam(items.GetRange(0, MaxItemsPerRequest), Guid.NewGuid()));
            items.RemoveRange(0, MaxItemsPerRequest);
         }

         // The remainder forms the last batch. With no products at all, no request is sent.
         if (items.Count > 0)
         {
            itemsParams.Add(new ItemsParam(items.GetRange(0, items.Count), Guid.NewGuid()));
         }

         // Allows up to 75 retries with a fixed 25-second wait, so up to 76 attempts and about 31
         // minutes of waiting per batch before the exception escapes.
         var retryPolicy = Policy.Handle<TimeoutException>()
            .WaitAndRetry(75, retryAttempt => TimeSpan.FromSeconds(25), (ex, timeSpan, retryNumber, context) =>
            {
               _logger.Information("Order sending failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}.", ex.GetType(), ex.Message, timeSpan, retryNumber);
            });  
         
         try
         {
            // Batches are sent one after another. If one batch exhausts its retries, the catch
            // below also abandons all later batches.
            foreach (var itemsParam in itemsParams)
            {
               retryPolicy.Execute(() => {
                  SendItems(itemsParam);
               });
            }
         }
         catch (Exception e)
         {
            Log.Error(e, "Items sending failed.: {ErrorMessage}", e.Message);
         }
      }

      /// <summary>
      /// Same outcome rules as `SendItems`: 204 succeeds, a zero status becomes a retryable
      /// `TimeoutException`, and other statuses or exceptions are only logged.
      /// </summary>
      private void SendCategories(CategoriesParam categories)
      {
         try
         {
            var response = _nomenclatureClient.SendCategories(categories);

            if (response.StatusCode == HttpStatusCode.NoContent)
            {
               _logger.Information("Attempt to send {Count} categories was successful", categories.Categories.Count());
            }
            else if ((int)response.StatusCode == 0)
            {
               throw new TimeoutException("Не удалось установить соединение с сервером");
            }
            else
            {
               _logger.Error("Attempt to send categories has an unsuccessful response: {ErrorMessage}", response.ErrorMessage);
            }
         }
         catch (TimeoutException)
         {
            throw;
         }
         catch (Exception e)
         {
            _logger.Error(e, "Error when trying to send categories: {ErrorMessage}", e.Message);
         }
      }

      /// <summary>
      /// All categories are sent in one request under a single Guid, with the same 75 retries at
      /// 25-second intervals used for products.
      /// </summary>
      public void TrySendCategories()
      {
         var categories = GetCategories();
         var requestId = Guid.NewGuid();
         var categoriesParam = new CategoriesParam(categories, requestId);
         var retryPolicy = Policy
            .Handle<TimeoutException>()
            .Or<WebSocketException>()
            .WaitAndRetry(75, retryAttempt => TimeSpan.FromSeconds(25),
               (ex, timeSpan, retryNumber, context) =>
               {
                  _logger.Information("Order sending failed. ErrorType={ErrorType}. ErrorMessage={ErrorMessage}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}."
                     , ex.GetType(), ex.Message, timeSpan, retryNumber);
               });

         try
         {
            retryPolicy.Execute(() => {
               SendCategories(categoriesParam);
            });
         }
         catch (Exception e)
         {
            Log.Error(e, "Categories sending failed.: {ErrorMessage}", e.Message);
         }
      }

      private List<Category> GetCategories()
      {
         // Only Id and Name are carried over from each product category.
         var categories = _operationService.GetProductCategories().Select(productCategory => new Category
         {
            Id = productCategory.Id,
            Name = productCategory.Name
         }).ToList();

         _logger.Information("Got a list of {Count} categories", categories.Count);

         return categories;
      }

      private List<Item> GetItems()
      {
         // `CategoryId` is null for products without a category.
         var items = _operationService.GetAllProducts().Select(product => new Item
         {
            Id = product.Id,
            Number = product.Number,
            Name = product.Name,
            CategoryId = product.Category?.Id
         }).ToList();

         _logger.Information("Got a list of {Count} products", items.Count);

         return items;
      }
   }
}
