/*
 * Maps terminal orders to the EvoKitchen model and posts them all in one request with a new
 * request id. Success means exactly 204 No Content. Any other answer, or an exception while
 * mapping or sending, is logged and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Clients.EvoKitchen.Models.Params;
using Plugin.App.Interfaces;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Services
{
    public sealed class OrderService : IOrderService
    {
        private readonly IOrderClient _orderClient;
        private readonly ILogger _logger;

        public OrderService(IOrderClient orderClient, ILogger logger)
        {
            _orderClient = orderClient;
            _logger = logger;
        }

        public bool TrySendOrders(List<IOrder> orders)
        {
            try
            {
                // Only items that are IOrderCookingItem are sent, others are dropped, and deleted
                // items are not filtered out. Duration is set for delivery orders only.
                var response = _orderClient.SendOrders(new OrdersParam(orders.Select(order => new Order
                {
                    Id = order.Id,
                    Number = order.Number,
                    Revision = order.Revision,
                    Duration = (order as IDeliveryOrder)?.Duration,
                    Items = order.Items.OfType<IOrderCookingItem>().Select(item => new OrderItem
                    {
                        ProductId = item.Product.Id,
                        Amount = item.Amount,
                        Status = item.Status.ToString()
                    }).ToList()
                }).ToList(), Guid.NewGuid()));

                // Even a 200 OK counts as a failure here.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    _logger.Information("Attempt to send {Count} orders was successful", orders.Count);
                    return true;
                }

                _logger.Error("Attempt to send orders has an unsuccessful response: {ErrorMessage}", response.ErrorMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error when trying to send orders: {ErrorMessage}", e.Message);
            }

            return false;
        }
    }
}
