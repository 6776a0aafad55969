using System.Collections.Generic;
using Plugin.App.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Управление точкой: стоп и ускорение.
    /// </summary>
    public interface IControlService
    {
        /// <summary>
        /// Получить состояние точки, оставшиеся минуты и коэффициент ускорения.
        /// </summary>
        (PointStatus status, int minutes, float ratio) GetStatus();

        /// <summary>
        /// Ускорить точку на указанное время.
        /// </summary>
        void SetBoost(int minutes, float ratio);

        /// <summary>
        /// Снять ускорение.
        /// </summary>
        void SetUnBoost();

        /// <summary>
        /// Остановить точку на указанное время.
        /// </summary>
        void SetPause(int minutes);

        /// <summary>
        /// Возобновить работу точки.
        /// </summary>
        void SetResume();
    }

    /// <summary>
    /// Both log their failures and never throw.
    /// </summary>
    public interface INomenclatureService
    {
        void TrySendCategories();
        void TrySendItems();
    }

    public interface IOrderService
    {
        /// <summary>
        /// True only for a 204 answer. Any other answer or exception gives false.
        /// </summary>
        bool TrySendOrders(List<IOrder> orders);
    }

    public interface ICookingService
    {
        /// <summary>
        /// Implementations log failures instead of throwing.
        /// </summary>
        void StartOrderCooking(IOrder order, IOperationService operationService);
    }
}
