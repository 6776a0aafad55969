/*
 * Wraps one RestSharp client for the EvoKitchen server, with one method per route under the base
 * URL. The GET methods deserialize the JSON answer into the model types. Every POST goes through
 * Post, which attaches a JSON body only when one is given. Responses are returned unchecked, so
 * each caller judges the status code itself, as OrderService does by expecting 204.
 */
using System;
using Clients.EvoKitchen.Interfaces;
using Clients.EvoKitchen.Models;
using Clients.EvoKitchen.Models.Params;
using RestSharp;

namespace Clients.EvoKitchen
{
    /// <summary>
    /// Клиент сервера EvoKitchen; адрес берется из настройки EVOKITCHEN_URL.
    /// </summary>
    public sealed class EvoKitchenClient : IPingClient, ISettingsClient, IControlClient, INomenclatureClient, IOrderClient, IDisposable
    {
        /// <summary>
        /// The URL is read once, when the instance is made. The plug-in registers this class as a
        /// single instance, so that container never sees later changes to the variable.
        /// </summary>
        private readonly RestClient _client =
            new RestClient(Environment.GetEnvironmentVariable("EVOKITCHEN_URL") ?? "http://localhost:5080/");

        public RestResponse SendPing() => Post("ping", null);

        public RestResponse<Settings> GetSettings() => _client.Execute<Settings>(new RestRequest("settings"));

        public RestResponse<ControlStatus> GetStatus() => _client.Execute<ControlStatus>(new RestRequest("control/status"));

        public RestResponse Boost(int minutes, float ratio) => Post("control/boost", new { minutes, ratio });

        public RestResponse UnBoost() => Post("control/unboost", null);

        public RestResponse Pause(int minutes) => Post("control/pause", new { minutes });

        public RestResponse Resume() => Post("control/resume", null);

        public RestResponse SendCategories(CategoriesParam categories) => Post("categories", categories);

        public RestResponse SendItems(ItemsParam items) => Post("items", items);

        public RestResponse SendOrders(OrdersParam orders) => Post("orders", orders);

        public void Dispose()
        {
            _client.Dispose();
        }

        private RestResponse Post(string resource, object body)
        {
            var request = new RestRequest(resource, Method.Post);
            if (body != null)
            {
                request.AddJsonBody(body);
            }

            // RestSharp does not throw here by default, so transport and HTTP failures come back
            // inside the response.
            return _client.Execute(request);
        }
    }
}
