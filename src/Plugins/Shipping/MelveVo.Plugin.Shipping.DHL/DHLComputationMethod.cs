/*
 * Connects the DHL plugin to the shop's shipping pipeline. Installing seeds DHLSettings and locale
 * resources. Uninstalling removes them and drops the plugin from the list of active rate methods.
 * A rate request is checked for items, a destination address and its country, then handed to a new
 * DHLWebServiceClient built from the injected logger, localization service and settings. Each
 * DHLShipmentTracker gets the same three dependencies, so rate lookups and tracking read one
 * settings instance. Rates are computed in real time, and no fixed rate is offered.
 */
using MelveVo.Plugin.Shipping.DHL.Core;
using Nop.Core;
using Nop.Core.Plugins;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using System;
using System.Linq;
using Nop.Services.Logging;
using MelveVo.Plugin.Shipping.DHL.Logger;
using Nop.Services.Common;

namespace MelveVo.Plugin.Shipping.DHL
{
    public partial class DHLComputationMethod : BasePlugin, IMiscPlugin, IShippingRateComputationMethod
    {
        #region Fields

        private readonly Nop.Services.Logging.ILogger _logger;
        private readonly ISettingService _settingService;
        private readonly ICountryService _countryService;
        private readonly ILocalizationService _localizationService;
        private readonly Nop.Core.Domain.Shipping.ShippingSettings _nopShippingSettings;
        private readonly IWebHelper _webHelper;
        /// <summary>
        /// This is a reference to a single settings object, passed as is to every client and
        /// tracker this class creates, so they all see the same values.
        /// </summary>
        private readonly DHLSettings dhlSettings;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        public DHLComputationMethod(Nop.Services.Logging.ILogger logger, ISettingService settingService,
            ICountryService countryService, ILocalizationService localizationService,
            Nop.Core.Domain.Shipping.ShippingSettings nopShippingSettings, IWebHelper webHelper, DHLSettings dhlSettings)
        {
            this._logger = logger;
            this._settingService = settingService;
            this._countryService = countryService;
            this._localizationService = localizationService;
            this._nopShippingSettings = nopShippingSettings;
            this._webHelper = webHelper;
            this.dhlSettings = dhlSettings;
        }

        #endregion

        #region Methods

        ///<inheritdoc />
        public override string GetConfigurationPageUrl()
        {
            // The relative admin path is appended directly to the store location with no separator
            // added, so the result depends on how that location ends.
            return $"{_webHelper.GetStoreLocation()}Admin/ShippingDHLSettings/Configure";

        }


        /// <summary>
        /// Install the plugin
        /// </summary>
        public override void Install()
        {
            // Only the gateway, serial number and debug flag are seeded. The other properties keep
            // their type defaults (null strings, false flags, zero handling charge) until the
            // configuration page saves them.
            var settings = new DHLSettings
            {
                GatewayUrl = DHLDefaults.GatewayUrlPRD,
                SerialNumber = "",
                showDebugInfo = false
            };

            _settingService.SaveSetting(settings);

            // Locale strings are added after the settings are saved and before base.Install runs.
            InstallLocaleResources locale = new InstallLocaleResources("Shipping", false);
            locale.Install();

            base.Install();

        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        public override void Uninstall()
        {
            //remove the plugin system name from appropriate lists
            _nopShippingSettings.ActiveShippingRateComputationMethodSystemNames.Remove(PluginDescriptor.SystemName);
            // The edited shipping settings must be persisted; otherwise the stored list would
            // still name this plugin as an active rate method after it is gone.
            _settingService.SaveSetting(_nopShippingSettings);

            _settingService.DeleteSetting<DHLSettings>();

            InstallLocaleResources locale = new InstallLocaleResources("Shipping", false);
            locale.UnInstall("MelveVo.Plugin.Shipping.DHL");

            base.Uninstall();

        }

        /// <summary>
        /// Gets available shipping options
        /// </summary>
        /// <param name="getShippingOptionRequest">A request for getting shipping options</param>
        /// <returns>Represents a response of getting shipping rate options</returns>
        public GetShippingOptionResponse GetShippingOptions(GetShippingOptionRequest getShippingOptionRequest)
        {
            // A null request is a caller error and throws. The other missing inputs below are
            // reported inside the response instead.
            if (getShippingOptionRequest == null)
                throw new ArgumentNullException(nameof(getShippingOptionRequest));

            GetShippingOptionResponse gsor = new GetShippingOptionResponse();

            // Each check returns a response with one localized error and never contacts DHL. The
            // checks run in order, so a missing address is reported before a missing country is
            // looked at.
            if (getShippingOptionRequest.Items == null)
            {
                gsor.AddError(Resources.RequestErrorNoItems);
                return gsor;
            }

            if (getShippingOptionRequest.ShippingAddress == null)
            {
                gsor.AddError(Resources.ShippingDestinationNotSet);
                return gsor;
            }

            if (getShippingOptionRequest.ShippingAddress.Country == null)
            {
                gsor.AddError(Resources.ShippingCountryNotSet);
                return gsor;
            }

            if (getShippingOptionRequest.CountryFrom == null)
            {
                // This changes the caller's request. A missing origin becomes the first country
                // the country service returns, and stays null if that list is empty.
                getShippingOptionRequest.CountryFrom = _countryService.GetAllCountries().FirstOrDefault();
            }

            // A new client is built for every call, so nothing is carried over from one rate
            // request to the next.
            DHLWebServiceClient dhlClient = new DHLWebServiceClient(_logger, _localizationService, this.dhlSettings);
            return dhlClient.GetShippingOptions(getShippingOptionRequest);
        }


        /// <summary>
        /// Gets the fixed shipping rate (if shipping rate computation method allows it and the rate can be calculated before checkout).
        /// </summary>
        /// <param name="getShippingOptionRequest">A request for getting shipping options</param>
        /// <returns>Fixed shipping rate; or null in case there's no fixed shipping rate</returns>
        public decimal? GetFixedRate(GetShippingOptionRequest getShippingOptionRequest)
        {
            // Null means no fixed rate, which matches the Realtime type declared below. Prices
            // come only from GetShippingOptions.
            return null;
        }

        #endregion


        #region Properties

        /// <inheritdoc />
        public ShippingRateComputationMethodType ShippingRateComputationMethodType => ShippingRateComputationMethodType.Realtime;

        /// <summary>
        /// Gets a shipment tracker
        /// </summary>
        public IShipmentTracker ShipmentTracker => new DHLShipmentTracker(this._logger, this._localizationService, this.dhlSettings);

        #endregion

    }
}
