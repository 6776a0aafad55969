/*
 * Splits the EvoKitchen client's routes into narrow interfaces, one per concern, so a service
 * depends only on the calls it makes. EvoKitchenClient implements all five and is registered under
 * each of them.
 */
using Clients.EvoKitchen.Models;
using Clients.EvoKitchen.Models.Params;
using RestSharp;

namespace Clients.EvoKitchen.Interfaces
{
    public interface IPingClient
    {
        RestResponse SendPing();
    }

    public interface ISettingsClient
    {
        RestResponse<Settings> GetSettings();
    }

    public interface IControlClient
    {
        RestResponse<ControlStatus> GetStatus();
        RestResponse Boost(int minutes, float ratio);
        RestResponse UnBoost();
        RestResponse Pause(int minutes);
        RestResponse Resume();
    }

    public interface INomenclatureClient
    {
        RestResponse SendCategories(CategoriesParam categories);
        RestResponse SendItems(ItemsParam items);
    }

    public interface IOrderClient
    {
        RestResponse SendOrders(OrdersParam orders);
    }
}
