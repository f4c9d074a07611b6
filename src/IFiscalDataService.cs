/*
 * Contract: queue a SendExternalData for an order, and read an order's SaleResponseInfo by its id.
 */
using System;
using UniversalCommunicatorPlugin.App.Models;

namespace UniversalCommunicatorPlugin.App.Interfaces
{
    public interface IFiscalDataService
    {
        void AddFiscalInfo(SendExternalData info);
        UniversalCommunicatorClientLibrary.Models.SaleResponseInfo GetFiscalInfo(Guid orderId);
    }
}
