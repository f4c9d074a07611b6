/*
 * Queues fiscal sale data per order and writes it into orders as external data on a ten-second
 * timer. AddFiscalInfo puts data into a cache keyed by order id. Each tick, AddedInfoToOrder walks
 * the cache, opens an edit session for each order that is not deleted, submits the data and
 * removes the entry. GetFiscalInfo reads queued data first and falls back to data already stored
 * on the order. Dispose cancels the token, clears the queue and stops the timer.
 */
using DynamicData;
using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using UniversalCommunicatorPlugin.App.Extensions;
using UniversalCommunicatorPlugin.App.Helpers;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Models;

namespace UniversalCommunicatorPlugin.App.Services
{
    internal class FiscalDataService : IFiscalDataService, IDisposable
    {
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        /// <summary>
        /// Keyed by order id, so each order has at most one pending entry; adding again for the
        /// same order replaces the earlier data.
        /// </summary>
        private readonly SourceCache<SendExternalData, Guid> _saleResponseCache = new SourceCache<SendExternalData, Guid>(_ => _.Order);

        public FiscalDataService()
        {
            // The subscription does not await the async lambda, so a slow pass does not hold back
            // the next tick.
            Observable.Interval(TimeSpan.FromSeconds(10))
              .Subscribe(async _ => await AddedInfoToOrder(_tokenSource.Token))
                      .DisposeWith(_disposable);
        }
        private async Task AddedInfoToOrder(CancellationToken cancellationToken)
        {
            // The token is checked once per pass, before the loop; a pass already past this check
            // handles every item.
            if (!cancellationToken.IsCancellationRequested)
            {
                foreach (var data in _saleResponseCache.Items)
                {
                    IOrder order = null;
                    try
                    {
                        // A missing order throws here and is logged by the first catch, leaving
                        // its entry queued.
                        order = PluginContext.Operations.GetOrderById(data.Order) ??
                            throw new ArgumentNullException(nameof(order),
                            $"Не удалось найти запрашиваемый заказ по OrderId {data.Order}");
                        if (order.Status != OrderStatus.Deleted)
                        {
                            var editSession = PluginContext.Operations.CreateEditSession();
                            editSession.AddOrderExternalData(data.Key, data.ExternalData, false, order);
                            editSession.SubmitChanges();
                        }
                        // Reached for deleted orders too, so their data is dropped unwritten. A
                        // missing order or a failed submit skips this line, and the entry is
                        // retried on the next tick. Newer data queued meanwhile stays.
                        _saleResponseCache.Edit(cache => { if (cache.Lookup(data.Order) == data) cache.Remove(data); });
                    }
                    catch (ArgumentNullException ex)
                    {
                        // Failures are only logged, and the loop moves on to the next entry.
                        PluginContext.Logger.Information(ex, "При попытки записи данных фискализации произошел сбой: {0}", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Logger.Information(ex, "При попытки записи данных фискализации в заказ {0}:{1} произошел сбой: {2}", order?.Number, data.Order, ex.Message);
                    }
                }
            }
        }
        public void AddFiscalInfo(SendExternalData info)
        {
            _saleResponseCache.AddOrUpdate(info);
        }
        public UniversalCommunicatorClientLibrary.Models.SaleResponseInfo GetFiscalInfo(Guid orderId)
        {
            try
            {
                // Queued data is returned ahead of the order's stored data, since it may not have
                // been written yet.
                var saleInfo = _saleResponseCache.Items
                    ?.FirstOrDefault(q => q.Order == orderId);

                if (saleInfo != null)
                {
                    return saleInfo.ExternalData.JsonToObject<UniversalCommunicatorClientLibrary.Models.SaleResponseInfo>();
                }
                var order = PluginContext.Operations.GetOrderById(orderId)
                                    ?? throw new ArgumentNullException(nameof(orderId),
                                    $"Не удалось найти запрашиваемый заказ с id - {orderId}");

                // This reads the fixed key "UniversalCommunicator"; a null result, meaning nothing
                // is stored, gives a null return.
                var result = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "UniversalCommunicator");
                return result?.JsonToObject<UniversalCommunicatorClientLibrary.Models.SaleResponseInfo>();
            }
            catch (ArgumentNullException ex)
            {
                PluginContext.Logger.Error(ex, "При запросе данных фискализация для заказа произошел сбой {0}", ex.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Logger.Error(ex, "При запросе данных фискализация для заказа произошел не предвиденный сбой {0}", ex.Message);
            }
            // Reached only after a logged failure, so callers get null for both a missing order
            // and an error.
            return null;
        }

        #region IDisposable Support

        private bool disposedValue = false;
        /// <summary>
        /// disposedValue makes repeat calls do nothing; the finalizer path passes false and touches
        /// no managed members.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cancelling first makes any pass that has not yet checked the token skip its
                    // work.
                    _tokenSource?.Cancel();
                    _saleResponseCache?.Clear();
                    _disposable?.Dispose();
                }
                disposedValue = true;
            }
        }

        ~FiscalDataService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

    }
}
