using Resto.Front.Api;
using UniversalCommunicatorPlugin.App.Interfaces;
using UniversalCommunicatorPlugin.App.Services;

namespace UniversalCommunicatorPlugin
{
    /// <summary>The class the host creates when it loads the plug-in.</summary>
    public class Plugin : IFrontPlugin
    {
        private readonly FiscalDataService _fiscalDataService = new FiscalDataService();

        public IFiscalDataService FiscalDataService => _fiscalDataService;

        public void Dispose()
        {
            _fiscalDataService.Dispose();
        }
    }
}
