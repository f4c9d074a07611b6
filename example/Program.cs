/*
 * Runs the plug-in against an in-memory host. It creates one order per argument and queues each
 * argument as that order's data under one key. After a wait, it prints, for each order, what the
 * host stored and what the service returns, and then what the service returns for an order never
 * added.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Linq;
using System.Threading;
using UniversalCommunicatorPlugin;
using UniversalCommunicatorPlugin.App.Models;

// One order for each argument, the JSON of a SaleResponseInfo.
const string Key = "UniversalCommunicator";
var host = new InMemoryOperationService();
PluginContext.Operations = host;
var orders = args.Select((json, i) => host.AddOrder(Guid.NewGuid(), i + 1)).ToArray();
using var plugin = new Plugin();
var service = plugin.FiscalDataService;
for (var i = 0; i < args.Length; i++)
{
    service.AddFiscalInfo(new SendExternalData { Order = orders[i].Id, Key = Key, ExternalData = args[i] });
    Console.WriteLine($"Order {i + 1}, queued: {JsonConvert.SerializeObject(service.GetFiscalInfo(orders[i].Id))}");
}
// This wait outlasts one ten-second tick of the plug-in, so the queued data has had a pass before
// it is read back.
Thread.Sleep(TimeSpan.FromSeconds(11));
foreach (var order in orders)
{
    Console.WriteLine($"Order {order.Number}, stored by the host: {host.TryGetOrderExternalDataByKey(order, Key)}");
    Console.WriteLine($"Order {order.Number}, read back: {JsonConvert.SerializeObject(service.GetFiscalInfo(order.Id))}");
}
Console.WriteLine($"Unknown order: {JsonConvert.SerializeObject(service.GetFiscalInfo(Guid.NewGuid()))}");
