/*
 * Runs BraleriaKitchenPlugin end to end on an InMemoryTerminal, pointed through the EVOKITCHEN_URL
 * environment variable at an EvoKitchenServer on a loopback port. Each test gets a new fixture, so
 * terminal, server and captured console output belong to one test, and Dispose tears down the
 * plug-in before the server. Start waits for a console log line and then drives
 * OrderSendWorker.Elapsed by hand, so order sends are checked straight after each call. Pings and
 * menu sends are polled with Wait.Until instead. Services are resolved from
 * PluginContext.Container after the plug-in is constructed.
 */
using System.Net;
using System.Net.Sockets;
using Autofac;
using EvoKitchen;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Workers;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Plugin.App.Tests;

/// <summary>
/// The plug-in as the terminal starts it, against the EvoKitchen stand-in on a free loopback port.
/// </summary>
public sealed class PluginTests : IDisposable
{
    private readonly string _url;
    private readonly InMemoryTerminal _terminal = new();
    private readonly StringWriter _output = new();
    private readonly TextWriter _console;
    private readonly IProduct _tea, _cake;
    private EvoKitchenServer _server;
    private BraleriaKitchenPlugin _plugin;

    public PluginTests()
    {
        // Binding port 0 lets the OS pick a free port. The listener is stopped at once so the
        // server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        // The variable is process-wide, one reason tests in this assembly must not run in
        // parallel.
        Environment.SetEnvironmentVariable("EVOKITCHEN_URL", _url);
        // Plug-in threads write through the synchronized writer, which locks on itself. Logged
        // takes that same lock, so it reads the buffer between writes.
        Console.SetOut(_console = TextWriter.Synchronized(_output));
        _server = new EvoKitchenServer(_url);
        var drinks = _terminal.AddCategory("Drinks");
        _tea = _terminal.AddProduct("Tea", drinks);
        // Tea and Cake are in different categories, added as Drinks then Desserts, which is the
        // order the menu test expects.
        _cake = _terminal.AddProduct("Cake", _terminal.AddCategory("Desserts"));
    }

    public void Dispose()
    {
        _plugin?.Dispose();
        _server.Dispose();
    }

    private static T Resolve<T>() => PluginContext.Container.Resolve<T>();

    /// <summary>
    /// Flattens every order batch in arrival order into the sent order numbers.
    /// </summary>
    private IEnumerable<int> SentNumbers() => _server.OrderBatches.SelectMany(batch => batch).Select(order => (int)order!["number"]!);

    private bool Logged(string text)
    {
        lock (_console)
        {
            return _output.ToString().Contains(text);
        }
    }

    /// <summary>
    /// Starts the plug-in, by default with one order already in the terminal; returns once the order worker's first tick took the start revision.
    /// </summary>
    private OrderSendWorker Start(bool withOrder = true)
    {
        if (withOrder)
        {
            _terminal.CreateOrder(_tea);
        }

        _plugin = new BraleriaKitchenPlugin(_terminal);
        // With an order, the wait is for revision 1, that single order. With none, the wait is for
        // the log saying the order list is unavailable.
        Wait.Until(() => Logged(withOrder ? "[OrderSendWorker] Last revision is 1" : "the list of orders is unavailable"));
        var worker = Resolve<OrderSendWorker>();
        // From here on, tests tick the worker on the test thread, so sends can be asserted without
        // polling.
        worker.Elapsed();
        return worker;
    }

    [Fact]
    public void StartPingsAndSendsTheMenuWithEachProductsCategory()
    {
        Start();

        Wait.Until(() => _server.Pings.Count == 1 && _server.ItemBatches.Count == 1);
        Assert.Equal(new[] { "Drinks", "Desserts" }, _server.CategoryBatches.Single().Select(category => (string)category!["name"]!));
        var tea = _server.ItemBatches.Single().Single(item => (string)item!["name"]! == "Tea")!;
        Assert.Equal(_tea.Category.Id, (Guid)tea["categoryId"]!);
    }

    [Fact]
    public void MenuIsNotSentWhenTheServerDisablesIt()
    {
        // With the menu flag off, neither the start-up send nor an extra manual tick may post
        // categories or items.
        _server.UpdateMenuEnabled = false;
        Start();

        Resolve<NomenclatureSendWorker>().Elapsed();
        Wait.Until(() => _server.Pings.Count == 1);
        Assert.Empty(_server.CategoryBatches);
        Assert.Empty(_server.ItemBatches);
    }

    [Fact]
    public void TenThousandAndOneProductsGoAsTwoRequests()
    {
        var category = _terminal.AddCategory("Bulk");
        // These 9,999 plus Tea and Cake make 10,001 products, expected as one batch of 10,000 and
        // one of 1.
        for (var i = 0; i < 9_999; i++)
        {
            _terminal.AddProduct("Bulk" + i, category);
        }

        Start();

        Wait.Until(() => _server.ItemBatches.Count == 2);
        Assert.Equal(new[] { 10_000, 1 }, _server.ItemBatches.Select(batch => batch.Count));
    }

    [Fact]
    public void ControlServiceSetsAndReadsThePointStatus()
    {
        Start();
        var control = Resolve<IControlService>();

        // Pausing for 10 gives (Stopped, 10, 0). Boosting by 5 with 1.5 gives (Boosted, 5, 1.5).
        // Unboosting resets both numbers to zero.
        control.SetPause(10);
        Assert.Equal((PointStatus.Stopped, 10, 0f), control.GetStatus());
        control.SetResume();
        control.SetBoost(5, 1.5f);
        Assert.Equal((PointStatus.Boosted, 5, 1.5f), control.GetStatus());
        control.SetUnBoost();
        Assert.Equal((PointStatus.Normal, 0, 0f), control.GetStatus());
    }

    [Fact]
    public void OnlyOrdersChangedAfterStartAreSent()
    {
        var worker = Start();
        // This order is created after the start revision, so it is the only one expected. The tea
        // order from Start must never be sent.
        var order = _terminal.CreateOrder(_tea, _cake);

        worker.Elapsed();
        // The second tick must not resend an unchanged order, so the number appears once.
        worker.Elapsed();

        Assert.Equal(new[] { order.Number }, SentNumbers());
        var sent = _server.OrderBatches.Single().Single()!;
        // Item order is kept, so index 1 is Cake.
        Assert.Equal(_cake.Id, (Guid)sent["items"]![1]!["productId"]!);
    }

    [Fact]
    public void FirstOrderAfterAStartWithNoOrdersIsSent()
    {
        var worker = Start(withOrder: false);
        var order = _terminal.CreateOrder(_tea);

        worker.Elapsed();

        Assert.Equal(new[] { order.Number }, SentNumbers());
    }

    [Fact]
    public void DeliveryOrderIsHeldBackUntilItsDurationIsApplied()
    {
        var worker = Start();
        var plain = _terminal.CreateDeliveryOrder(30, _tea);
        var held = _terminal.CreateDeliveryOrder(30, _cake);
        // Held carries 45 in external data against its own 30, and the test expects that mismatch
        // to keep it back. Setting 30 releases it, and 30 is then the duration sent.
        _terminal.SetOrderExternalData(held, "duration", "45");

        worker.Elapsed();
        worker.Elapsed();
        Assert.Equal(new[] { plain.Number }, SentNumbers());

        _terminal.SetOrderExternalData(held, "duration", "30");
        worker.Elapsed();
        Assert.Equal(new[] { plain.Number, held.Number }, SentNumbers());
        Assert.Equal(30, (int)_server.OrderBatches[1].Single()!["duration"]!);
    }

    [Fact]
    public void UnreachableServerGivesUnconfiguredAndAWarningAndTheOrderGoesLater()
    {
        // With no server at start, the status is Unconfigured. The first tick must raise exactly
        // one terminal warning, and once a server listens on the same URL the next tick sends the
        // pending order.
        _server.Dispose();
        var worker = Start();
        var order = _terminal.CreateOrder(_cake);

        Assert.Equal(PointStatus.Unconfigured, Resolve<IControlService>().GetStatus().status);
        worker.Elapsed();
        Assert.Single(_terminal.Warnings);

        _server = new EvoKitchenServer(_url);
        worker.Elapsed();
        Assert.Equal(new[] { order.Number }, SentNumbers());
    }

    [Fact]
    public void CookingPrintsAndStartsNewItemsOnceAndMovesThemOnTheKitchenScreen()
    {
        Start();
        var order = _terminal.CreateOrder(_tea, _cake);
        var cooking = Resolve<ICookingService>();

        cooking.StartOrderCooking(order, _terminal);
        // The revision is read after the first cooking call. The second call must leave it
        // unchanged, and both items must still show CookingStarted.
        var revision = _terminal.GetOrderById(order.Id).Revision;
        cooking.StartOrderCooking(order, _terminal);

        Assert.All(order.Items.Cast<IOrderCookingItem>(), item => Assert.Equal(OrderItemStatus.CookingStarted, item.Status));
        var kitchenOrder = _terminal.GetKitchenOrders().Single(kitchen => kitchen.BaseOrderId == order.Id);
        Assert.Equal(2, kitchenOrder.Items.Count(item => item.ProcessingStatus == KitchenOrderItemProcessingStatus.Processing1));
        Assert.Equal(revision, _terminal.GetOrderById(order.Id).Revision);
    }

    [Fact]
    public void CookingMovesEveryModifierOfACompoundItemOnTheKitchenScreen()
    {
        Start();
        var order = _terminal.CreateOrder(_tea);
        // CommonModifiers can be null, so it falls back to empty. Across both compound items, five
        // modifiers must end at Processing1.
        var pizzas = new[] { _terminal.AddCompoundKitchenItem(order, true), _terminal.AddCompoundKitchenItem(order, false) };

        Resolve<ICookingService>().StartOrderCooking(order, _terminal);

        var modifiers = pizzas.SelectMany(pizza => (pizza.CommonModifiers ?? []).Concat(pizza.PrimaryComponent.Modifiers).Concat(pizza.SecondaryComponent.Modifiers));
        Assert.Equal(5, modifiers.Count(modifier => modifier.ProcessingStatus == KitchenOrderItemProcessingStatus.Processing1));
    }

    [Fact]
    public void CookingAnOrderTheTerminalDoesNotHoldIsLogged()
    {
        Start();

        // The order comes from a separate terminal that the plug-in does not use, so cooking it
        // must log the failure text instead of throwing.
        Resolve<ICookingService>().StartOrderCooking(new InMemoryTerminal().CreateOrder(_tea), _terminal);

        Assert.True(Logged("не удалось перевести в готовку"));
    }
}
