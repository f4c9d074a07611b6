// A stand-in for the host's API, Resto.Front.Api, which cannot be had here: the members the
// plug-in calls, and InMemoryOperationService, an in-memory host for the tests and the example.
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        IEditSession CreateEditSession();
        string TryGetOrderExternalDataByKey(IOrder order, string key);
    }

    public class InMemoryOperationService : IOperationService
    {
        private readonly ConcurrentDictionary<Guid, Order> _orders = new ConcurrentDictionary<Guid, Order>();
        private readonly ConcurrentDictionary<(Guid, string), string> _externalData = new ConcurrentDictionary<(Guid, string), string>();

        public IOrder AddOrder(Guid id, int number) => _orders[id] = new Order { Id = id, Number = number };

        public void DeleteOrder(Guid id) => _orders[id].Status = OrderStatus.Deleted;

        public virtual IOrder GetOrderById(Guid orderId) => _orders.TryGetValue(orderId, out var order) ? order : null;

        public IEditSession CreateEditSession() => new EditSession { ExternalData = _externalData };

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            _externalData.TryGetValue((order.Id, key), out var value) ? value : null;

        private class Order : IOrder
        {
            public Guid Id { get; set; }
            public int Number { get; set; }
            public OrderStatus Status { get; set; }
        }

        private class EditSession : IEditSession
        {
            public ConcurrentDictionary<(Guid, string), string> ExternalData;
            private readonly List<Action> _changes = new List<Action>();

            public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
                _changes.Add(() => ExternalData[(order.Id, key)] = value);

            // The changes take effect on submit.
            public void SubmitChanges() => _changes.ForEach(change => change());
        }
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
        void SubmitChanges();
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
    }

    public enum OrderStatus
    {
        New,
        Deleted
    }
}
