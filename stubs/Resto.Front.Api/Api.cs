// Stand-in for the API of the iikoFront terminal (Resto.Front.Api), which cannot be had here:
// only the types and members that the plug-in calls. InMemoryTerminal implements it.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<IProductCategory> GetProductCategories();
        IReadOnlyList<IProduct> GetAllProducts();
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted, bool includeClosed);
        IOrder GetOrderById(Guid orderId);
        string GetOrderExternalData(IOrder order, string key);
        void AddWarningMessage(string message, string title, TimeSpan duration);
        void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        void StartProductsCooking(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        IReadOnlyList<IKitchenOrder> GetKitchenOrders();
        void ChangeKitchenOrderItemsProcessingStatus(IKitchenOrder kitchenOrder, IEnumerable<IKitchenOrderItem> items,
            IEnumerable<IKitchenOrderModifierItem> modifiers, KitchenOrderItemProcessingStatus status);
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Number { get; }
        string Name { get; }
        IProductCategory Category { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// This stub lists three states only, while the real Resto.Front.Api OrderItemStatus also has
    /// later ones such as CookingCompleted and Served.
    /// </summary>
    public enum OrderItemStatus
    {
        Added,
        PrintedNotCooking,
        CookingStarted
    }

    public interface IOrderItem
    {
        OrderItemStatus Status { get; }
        bool Deleted { get; }
    }

    public interface IOrderCookingItem : IOrderItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        DateTime? PrintTime { get; }
        DateTime? CookingStartTime { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        int Revision { get; }
        IReadOnlyList<IOrderItem> Items { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        string OriginName { get; }
        int Duration { get; }
        DateTime? ActualDeliverTime { get; }
        DateTime? BillTime { get; }
        DateTime? CancelTime { get; }
        DateTime? CloseTime { get; }
        DateTime? ConfirmTime { get; }
        DateTime? CookingFinishTime { get; }
        DateTime CreateTime { get; }
        DateTime? DeliveryCloseTime { get; }
        DateTime ExpectedDeliverTime { get; }
        DateTime? OpenTime { get; }
        DateTime? PredictedCookingCompleteTime { get; }
        DateTime? PredictedDeliveryTime { get; }
        DateTime? PricingTime { get; }
        DateTime? PrintTime { get; }
        DateTime? SendTime { get; }
    }
}

namespace Resto.Front.Api.Data.Kitchen
{
    /// <summary>
    /// The real enum also has Processing2 to Processing4, ProcessingComplete and Served, but this
    /// stub stops at Processing1.
    /// </summary>
    public enum KitchenOrderItemProcessingStatus
    {
        Idle,
        Processing1
    }

    public interface IKitchenOrderModifierItem
    {
        bool Deleted { get; }
        bool IsSeparate { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrderItem
    {
        bool Deleted { get; }
        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrderProductItem : IKitchenOrderItem
    {
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItemComponent
    {
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
    }

    public interface IKitchenOrderCompoundItem : IKitchenOrderItem
    {
        IReadOnlyList<IKitchenOrderModifierItem> CommonModifiers { get; }
        IKitchenOrderCompoundItemComponent PrimaryComponent { get; }
        IKitchenOrderCompoundItemComponent SecondaryComponent { get; }
    }

    public interface IKitchenOrder
    {
        Guid BaseOrderId { get; }
        IReadOnlyList<IKitchenOrderItem> Items { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
    }
}
