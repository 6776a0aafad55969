// Stand-in for the iikoFront terminal itself, which cannot be had here: it holds the menu, the orders
// and the kitchen orders in memory and does to them what the plug-in asks. The host's part fills it.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public sealed class InMemoryTerminal : IOperationService
    {
        private readonly List<IProductCategory> _categories = new List<IProductCategory>();
        private readonly List<IProduct> _products = new List<IProduct>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly List<KitchenOrder> _kitchenOrders = new List<KitchenOrder>();
        private int _revision;

        public List<string> Warnings { get; } = new List<string>();

        public IProductCategory AddCategory(string name)
        {
            var category = new ProductCategory { Id = Guid.NewGuid(), Name = name };
            _categories.Add(category);
            return category;
        }

        public IProduct AddProduct(string name, IProductCategory category)
        {
            var product = new Product { Id = Guid.NewGuid(), Number = (_products.Count + 1).ToString(), Name = name, Category = category };
            _products.Add(product);
            return product;
        }

        public IOrder CreateOrder(params IProduct[] products) => AddOrder(new Order(), products);

        public IDeliveryOrder CreateDeliveryOrder(int duration, params IProduct[] products) =>
            (IDeliveryOrder)AddOrder(new DeliveryOrder { Duration = duration, ExpectedDeliverTime = DateTime.Now.AddMinutes(duration) }, products);

        public void SetOrderExternalData(IOrder order, string key, string value)
        {
            lock (_orders)
            {
                Change(Find(order.Id)).ExternalData[key] = value;
            }
        }

        /// <summary>
        /// Adds to the order's kitchen order a compound item with a separate modifier on each half and, if asked, on the whole.
        /// </summary>
        public IKitchenOrderCompoundItem AddCompoundKitchenItem(IOrder order, bool commonModifier)
        {
            lock (_orders)
            {
                var item = new KitchenOrderCompoundItem { CommonModifiers = commonModifier ? new[] { new KitchenOrderItem() } : null };
                KitchenOrderOf(order).Items.Add(item);
                return item;
            }
        }

        /// <summary>
        /// Any pin gives credentials here, unlike the real terminal, which rejects a pin it does
        /// not know.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) => new Credentials();

        public IReadOnlyList<IProductCategory> GetProductCategories() => _categories;

        public IReadOnlyList<IProduct> GetAllProducts() => _products;

        /// <summary>
        /// Both flags are ignored and every order is returned, whereas the real terminal leaves out
        /// deleted and closed orders unless asked.
        /// </summary>
        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed)
        {
            lock (_orders)
            {
                return _orders.ToList<IOrder>();
            }
        }

        public IOrder GetOrderById(Guid orderId)
        {
            lock (_orders)
            {
                return Find(orderId);
            }
        }

        public string GetOrderExternalData(IOrder order, string key)
        {
            lock (_orders)
            {
                Find(order.Id).ExternalData.TryGetValue(key, out var value);
                return value;
            }
        }

        /// <summary>
        /// Only prints to the console and records the message, whereas the real terminal shows it
        /// on screen for the given duration, which is ignored here.
        /// </summary>
        public void AddWarningMessage(string message, string title, TimeSpan duration)
        {
            Console.WriteLine($"{title}: {message}");
            lock (Warnings)
            {
                Warnings.Add(message);
            }
        }

        /// <summary>
        /// Credentials are ignored here and in StartProductsCooking, while the real terminal checks
        /// them against the user's rights.
        /// </summary>
        public void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            lock (_orders)
            {
                Change(Find(order.Id));
                var kitchenOrder = KitchenOrderOf(order);
                foreach (OrderItem item in items)
                {
                    item.PrintTime = DateTime.Now;
                    item.Status = OrderItemStatus.PrintedNotCooking;
                    kitchenOrder.Items.Add(new KitchenOrderProductItem());
                }
            }
        }

        public void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items)
        {
            lock (_orders)
            {
                Change(Find(order.Id));
                foreach (OrderItem item in items)
                {
                    item.CookingStartTime = DateTime.Now;
                    item.Status = OrderItemStatus.CookingStarted;
                }
            }
        }

        public IReadOnlyList<IKitchenOrder> GetKitchenOrders()
        {
            lock (_orders)
            {
                return _kitchenOrders.ToList();
            }
        }

        public void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderItem> items,
            IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status)
        {
            lock (_orders)
            {
                foreach (KitchenOrderItem item in items.Concat<object>(modifiers))
                {
                    item.ProcessingStatus = status;
                }
            }
        }

        private Order AddOrder(Order order, IProduct[] products)
        {
            lock (_orders)
            {
                order.Id = Guid.NewGuid();
                order.Number = _orders.Count + 1;
                order.Items = products.Select(product => new OrderItem { Product = product, Amount = 1 }).ToList();
                _orders.Add(Change(order));
                return order;
            }
        }

        private KitchenOrder KitchenOrderOf(IOrder order)
        {
            var kitchenOrder = _kitchenOrders.FirstOrDefault(k => k.BaseOrderId == order.Id);
            if (kitchenOrder == null)
            {
                _kitchenOrders.Add(kitchenOrder = new KitchenOrder { BaseOrderId = order.Id });
            }

            return kitchenOrder;
        }

        private Order Find(Guid orderId) =>
            _orders.FirstOrDefault(order => order.Id == orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found");

        private Order Change(Order order)
        {
            order.Revision = ++_revision;
            return order;
        }

        private sealed class Credentials : ICredentials
        {
        }

        private sealed class ProductCategory : IProductCategory
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
        }

        private sealed class Product : IProduct
        {
            public Guid Id { get; set; }
            public string Number { get; set; }
            public string Name { get; set; }
            public IProductCategory Category { get; set; }
        }

        private sealed class OrderItem : IOrderCookingItem
        {
            public OrderItemStatus Status { get; set; }
            public bool Deleted { get; }
            public IProduct Product { get; set; }
            public decimal Amount { get; set; }
            public DateTime? PrintTime { get; set; }
            public DateTime? CookingStartTime { get; set; }
        }

        private class Order : IOrder
        {
            public Guid Id { get; set; }
            public int Number { get; set; }
            public int Revision { get; set; }
            public IReadOnlyList<IOrderItem> Items { get; set; }
            public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();
        }

        private sealed class DeliveryOrder : Order, IDeliveryOrder
        {
            public string OriginName { get; } = "InMemoryTerminal";
            public int Duration { get; set; }
            public DateTime? ActualDeliverTime { get; }
            public DateTime? BillTime { get; }
            public DateTime? CancelTime { get; }
            public DateTime? CloseTime { get; }
            public DateTime? ConfirmTime { get; }
            public DateTime? CookingFinishTime { get; }
            public DateTime CreateTime { get; } = DateTime.Now;
            public DateTime? DeliveryCloseTime { get; }
            public DateTime ExpectedDeliverTime { get; set; }
            public DateTime? OpenTime { get; }
            public DateTime? PredictedCookingCompleteTime { get; }
            public DateTime? PredictedDeliveryTime { get; }
            public DateTime? PricingTime { get; }
            public DateTime? PrintTime { get; }
            public DateTime? SendTime { get; }
        }

        // An item on the kitchen screen, or a separate modifier of one.
        private class KitchenOrderItem : IKitchenOrderItem, IKitchenOrderModifierItem
        {
            public bool Deleted { get; }
            public bool IsSeparate { get; } = true;
            public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
        }

        private sealed class KitchenOrderProductItem : KitchenOrderItem, IKitchenOrderProductItem
        {
            public IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; } = new IKitchenOrderModifierItem[0];
        }

        private sealed class KitchenOrderCompoundItemComponent : IKitchenOrderCompoundItemComponent
        {
            public IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; } = new[] { new KitchenOrderItem() };
        }

        private sealed class KitchenOrderCompoundItem : KitchenOrderItem, IKitchenOrderCompoundItem
        {
            public IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; set; }
            public IKitchenOrderCompoundItemComponent PrimaryComponent { get; } = new KitchenOrderCompoundItemComponent();
            public IKitchenOrderCompoundItemComponent SecondaryComponent { get; } = new KitchenOrderCompoundItemComponent();
        }

        private sealed class KitchenOrder : IKitchenOrder
        {
            public Guid BaseOrderId { get; set; }
            public List<KitchenOrderItem> Items { get; } = new List<KitchenOrderItem>();
            IReadOnlyList<IKitchenOrderItem> IKitchenOrder.Items => Items;
        }
    }
}
