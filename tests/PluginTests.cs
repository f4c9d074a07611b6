/*
 * Checks the plug-in's fiscal data service against the in-memory host, which is set as the static
 * operation service. The host subclass runs an injected action on its next order lookup, so a test
 * can add data mid-pass or make a lookup throw. The cases are: writing on a tick with newer data
 * superseding older, a deleted order's data dropped, an absent order's data kept through a failed
 * lookup, and disposal discarding the queue.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Threading;
using UniversalCommunicatorPlugin.App.Models;
using Xunit;

namespace UniversalCommunicatorPlugin.Tests
{
    // One class, since PluginContext is static. Each wait outlasts the plug-in's ten-second tick.
    public class PluginTests
    {
        private const string Key = "UniversalCommunicator";
        private static readonly TimeSpan Tick = TimeSpan.FromSeconds(11);
        private readonly Host _host = new Host();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test installs its own fresh host.
        /// </summary>
        public PluginTests() => PluginContext.Operations = _host;

        private class Host : InMemoryOperationService
        {
            // Runs once, during the next lookup.
            public Action NextLookup;

            public override IOrder GetOrderById(Guid orderId)
            {
                // Taking and clearing the action in one atomic step keeps it to a single run, even
                // when the plug-in's thread and the test thread race.
                Interlocked.Exchange(ref NextLookup, null)?.Invoke();
                return base.GetOrderById(orderId);
            }
        }

        /// <summary>
        /// Number 2 gives {"FiscalDocumentNumber":2,"FiscalSign":"s2"}, since the doubled braces
        /// are literal braces in the interpolated string.
        /// </summary>
        private static SendExternalData Data(Guid order, long number) => new SendExternalData
        {
            Order = order,
            Key = Key,
            ExternalData = $"{{\"FiscalDocumentNumber\":{number},\"FiscalSign\":\"s{number}\"}}"
        };

        [Fact]
        public void QueuedDataIsWrittenIntoItsOrderOnTheNextTick()
        {
            var order = _host.AddOrder(Guid.NewGuid(), 1);
            using var plugin = new Plugin();
            var service = plugin.FiscalDataService;
            service.AddFiscalInfo(Data(order.Id, 1));
            service.AddFiscalInfo(Data(order.Id, 2));
            // Before any tick, the service is expected to return the latest queued data, 2 rather
            // than 1, while the host holds nothing yet.
            Assert.Equal(2, service.GetFiscalInfo(order.Id).FiscalDocumentNumber);
            Assert.Null(_host.TryGetOrderExternalDataByKey(order, Key));
            // Newer data comes while the pass writes the older.
            _host.NextLookup = () => service.AddFiscalInfo(Data(order.Id, 3));

            Thread.Sleep(Tick);

            // The first pass is expected to write 2. The 3 that arrives during its lookup waits
            // for the next tick.
            Assert.Equal(Data(order.Id, 2).ExternalData, _host.TryGetOrderExternalDataByKey(order, Key));

            Thread.Sleep(Tick);

            Assert.Equal(Data(order.Id, 3).ExternalData, _host.TryGetOrderExternalDataByKey(order, Key));
            var info = service.GetFiscalInfo(order.Id);
            Assert.Equal((3, "s3"), (info.FiscalDocumentNumber, info.FiscalSign));
        }

        [Fact]
        public void DeletedOrdersDataIsDroppedAndMissingOrdersDataWaitsForTheOrder()
        {
            var deleted = _host.AddOrder(Guid.NewGuid(), 1);
            _host.DeleteOrder(deleted.Id);
            var missing = Guid.NewGuid();
            using var plugin = new Plugin();
            var service = plugin.FiscalDataService;
            service.AddFiscalInfo(Data(deleted.Id, 1));
            service.AddFiscalInfo(Data(missing, 2));

            Thread.Sleep(Tick);

            Assert.Null(_host.TryGetOrderExternalDataByKey(deleted, Key));
            // After one tick, the deleted order's data is expected to be gone from the service,
            // while the absent order's data is still held.
            Assert.Null(service.GetFiscalInfo(deleted.Id));
            Assert.Null(service.GetFiscalInfo(Guid.NewGuid()));
            Assert.Equal(2, service.GetFiscalInfo(missing).FiscalDocumentNumber);
            var order = _host.AddOrder(missing, 2);
            // The next lookup fails.
            _host.NextLookup = () => throw new TimeoutException();

            // Two ticks are needed: the first lookup throws, and the data must survive that to be
            // written on the following pass.
            Thread.Sleep(Tick);
            Thread.Sleep(Tick);

            Assert.Equal(Data(missing, 2).ExternalData, _host.TryGetOrderExternalDataByKey(order, Key));
        }

        [Fact]
        public void DisposeDropsQueuedDataUnwritten()
        {
            var order = _host.AddOrder(Guid.NewGuid(), 1);
            var plugin = new Plugin();
            plugin.FiscalDataService.AddFiscalInfo(Data(order.Id, 1));

            plugin.Dispose();
            // A full tick after Dispose checks that no later pass writes the discarded data.
            Thread.Sleep(Tick);

            Assert.Null(plugin.FiscalDataService.GetFiscalInfo(order.Id));
            Assert.Null(_host.TryGetOrderExternalDataByKey(order, Key));
        }
    }
}
