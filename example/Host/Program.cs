// The host's part, as the terminal would do it: starts the EvoKitchen server stand-in, the in-memory
// terminal with a small menu and the plug-in, then reads commands until "quit".
using Autofac;
using EvoKitchen;
using Plugin.App;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;

// The server listens on EVOKITCHEN_URL, or on localhost port 5080 when it is unset. The plug-in's
// client uses the same fallback, so both meet without configuration.
using var server = new EvoKitchenServer(Environment.GetEnvironmentVariable("EVOKITCHEN_URL") ?? "http://localhost:5080/");
var terminal = new InMemoryTerminal();
var drinks = terminal.AddCategory("Drinks");
var kitchen = terminal.AddCategory("Kitchen");
terminal.AddProduct("Lemonade", drinks);
terminal.AddProduct("Coffee", drinks);
terminal.AddProduct("Burger", kitchen);
terminal.AddProduct("Salad", kitchen);
// The terminal already holds the day's first order when the plug-in starts.
terminal.CreateOrder(terminal.GetAllProducts()[0]);
// The plug-in is built only after the menu and the first order exist. Its constructor fills
// PluginContext.Container, which every command below resolves from.
using var plugin = new BraleriaKitchenPlugin(terminal);
Console.WriteLine("Commands: order <product>..., delivery <minutes> <product>..., duration <number> <minutes>, cook <number>, " +
    "status, pause <minutes>, resume, boost <minutes> <ratio>, unboost, quit");

// Find throws FormatException for a non-numeric number. Find and Products throw
// InvalidOperationException when nothing matches, and the loop's catch prints these instead of
// stopping.
IOrder Find(string number) => terminal.GetOrders(false, false).First(order => order.Number == int.Parse(number));
IProduct[] Products(IEnumerable<string> names) => names.Select(name => terminal.GetAllProducts().First(product => product.Name == name)).ToArray();

string line;
// Ends on "quit" or at the end of input, where ReadLine gives null.
while ((line = Console.ReadLine()) != null && line != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Resolved once per line. Types ending in Service are registered without SingleInstance, so
    // each line gets a new control service.
    var control = PluginContext.Container.Resolve<IControlService>();
    try
    {
        switch (words.FirstOrDefault())
        {
            // Every word after the command is a product name, so "order Coffee Burger" creates one
            // order with one of each, and "order" alone creates an empty order.
            case "order": Console.WriteLine($"Order {terminal.CreateOrder(Products(words.Skip(1))).Number}"); break;
            case "delivery": Console.WriteLine($"Order {terminal.CreateDeliveryOrder(int.Parse(words[1]), Products(words.Skip(2))).Number}"); break;
            // Stores the minutes text as given, unparsed; OrderDurationHelper later reads it with
            // int.TryParse.
            case "duration": terminal.SetOrderExternalData(Find(words[1]), "duration", words[2]); break;
            case "cook":
                PluginContext.Container.Resolve<ICookingService>().StartOrderCooking(Find(words[1]), terminal);
                // The foreach casts each item to IOrderCookingItem, which every item this terminal
                // creates is.
                foreach (IOrderCookingItem item in Find(words[1]).Items)
                {
                    Console.WriteLine($"{item.Product.Name}: {item.Status}");
                }
                break;
            // The tuple prints as, for example, (Normal, 0, 0).
            case "status": Console.WriteLine(control.GetStatus()); break;
            case "pause": control.SetPause(int.Parse(words[1])); break;
            case "resume": control.SetResume(); break;
            case "boost": control.SetBoost(int.Parse(words[1]), float.Parse(words[2])); break;
            case "unboost": control.SetUnBoost(); break;
            default: Console.WriteLine("Unknown command"); break;
        }
    }
    catch (Exception e) when (e is FormatException or IndexOutOfRangeException or InvalidOperationException)
    {
        Console.WriteLine(e.Message);
    }
}
