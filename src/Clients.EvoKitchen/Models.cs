/*
 * Holds the JSON shapes exchanged with the EvoKitchen server. Settings and ControlStatus are
 * filled from GET answers. Categories, items and orders are sent as lists wrapped with a
 * RequestId, which OrderService sets to a new Guid on each call, so a resent batch carries a
 * different id.
 */
using System;
using System.Collections.Generic;

namespace Clients.EvoKitchen.Models
{
    public sealed class Settings
    {
        public bool UpdateMenuEnabled { get; set; }
    }

    public sealed class ControlStatus
    {
        public int PausedFor { get; set; }
        public int BoostedFor { get; set; }
        public float BoostRatio { get; set; }
    }

    public sealed class Category
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public sealed class Item
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public Guid? CategoryId { get; set; }
    }

    public sealed class Order
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// The terminal order's revision, copied as is.
        /// </summary>
        public int Revision { get; set; }
        /// <summary>
        /// Null for orders that are not deliveries, because OrderService copies
        /// IDeliveryOrder.Duration only.
        /// </summary>
        public int? Duration { get; set; }
        public List<OrderItem> Items { get; set; }
    }

    public sealed class OrderItem
    {
        public Guid ProductId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// The terminal's OrderItemStatus as its name, for example "CookingStarted".
        /// </summary>
        public string Status { get; set; }
    }
}

namespace Clients.EvoKitchen.Models.Params
{
    public sealed class CategoriesParam
    {
        /// <summary>
        /// The list is kept as given, not copied, so changing it before sending changes the
        /// request.
        /// </summary>
        public CategoriesParam(List<Category> categories, Guid requestId)
        {
            Categories = categories;
            RequestId = requestId;
        }

        public List<Category> Categories { get; }
        public Guid RequestId { get; }
    }

    public sealed class ItemsParam
    {
        public ItemsParam(List<Item> items, Guid requestId)
        {
            Items = items;
            RequestId = requestId;
        }

        public List<Item> Items { get; }
        public Guid RequestId { get; }
    }

    public sealed class OrdersParam
    {
        public OrdersParam(List<Order> orders, Guid requestId)
        {
            Orders = orders;
            RequestId = requestId;
        }

        public List<Order> Orders { get; }
        public Guid RequestId { get; }
    }
}
