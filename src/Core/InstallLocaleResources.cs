using System.Collections.Generic;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Shipping.DHL.Core
{
    /// <summary>
    /// Adds, refreshes and removes the plug-in's locale resources
    /// </summary>
    public class InstallLocaleResources
    {
        private static readonly Dictionary<string, string> LocaleResources = new Dictionary<string, string>
        {
            { "Admin.MelveVo.Plugin.Shipping.DHL.Enabled", "Enabled" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.GatewayUrl", "Gateway URL" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.SiteId", "Site ID" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.Password", "Password" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.PaymentAccountNumber", "Payment account number" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.IsDutiable", "Dutiable" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.AvailableCarrierServices", "Carrier services offered" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.AdditionalHandlingCharge", "Additional handling charge" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.showDebugInfo", "Log debug information" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.SerialNumber", "Serial number" },
            { "Admin.MelveVo.Plugin.Shipping.DHL.StoreUrl", "Store URL" },
            { "Plugins.msg.FNP00001", "The serial number has expired. Please renew your licence." },
            { "Plugins.msg.FNP00002", "This store is not registered. Please enter a valid serial number." }
        };

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="group">Group of the plug-in, as its callers name it</param>
        /// <param name="overwrite">Flag of its callers</param>
        public InstallLocaleResources(string group, bool overwrite)
        {
        }

        /// <summary>
        /// Add the locale resources
        /// </summary>
        public void Install()
        {
            Update();
        }

        /// <summary>
        /// Add or refresh the locale resources
        /// </summary>
        public void Update()
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            foreach (var resource in LocaleResources)
                localizationService.AddOrUpdatePluginLocaleResource(resource.Key, resource.Value);
        }

        /// <summary>
        /// Remove the locale resources
        /// </summary>
        /// <param name="pluginName">System name of the plug-in whose resources are removed</param>
        public void UnInstall(string pluginName)
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            foreach (var resource in LocaleResources.Keys)
                localizationService.DeletePluginLocaleResource(resource);
        }
    }
}
