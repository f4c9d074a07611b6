/*
 * Fiscal document number and sign, which the external data carries as JSON.
 */
namespace UniversalCommunicatorClientLibrary.Models
{
    public class SaleResponseInfo
    {
        public long FiscalDocumentNumber { get; set; }
        public string FiscalSign { get; set; }
    }
}
