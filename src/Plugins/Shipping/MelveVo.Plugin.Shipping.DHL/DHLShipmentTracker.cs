/*
 * Provides tracking for DHL shipments. IsMatch accepts any non-blank number, and GetUrl fills a
 * tracking link template. GetShipmentEvents asks a new DHLWebServiceClient for status events,
 * using the logger, localization service and settings supplied by the computation method.
 */
using MelveVo.Plugin.Shipping.DHL.Core;
using Nop.Core;
using Nop.Services.Localization;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using System.Collections.Generic;
using Nop.Services.Logging;

namespace MelveVo.Plugin.Shipping.DHL
{
    /// <summary>
    /// DHL shipment tracker
    /// </summary>
    public partial class DHLShipmentTracker : IShipmentTracker
    {
        private readonly ILogger _logger;
        private readonly ILocalizationService _localizationService;
        private readonly DHLSettings dhlSettings;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="localizationService">Localization service</param>
        /// <param name="dhlSettings">DHL settings</param>
        public DHLShipmentTracker(ILogger logger, ILocalizationService localizationService, DHLSettings dhlSettings)
        {
            this._logger = logger;
            this._localizationService = localizationService;
            this.dhlSettings = dhlSettings;
        }

        public virtual bool IsMatch(string trackingNumber)
        {
            // Any non-blank string counts as a match, so this tracker claims numbers of every
            // format. For example, "   " is rejected but "123" is accepted.
            if (string.IsNullOrWhiteSpace(trackingNumber))
                return false;

            return true;
        }

        public virtual string GetUrl(string trackingNumber)
        {
            // string.Format puts the number into the template's placeholder, and a null number is
            // inserted as an empty string.
            return string.Format(DHLDefaults.TrackShipmentURL, trackingNumber);
        }

        public virtual IList<ShipmentStatusEvent> GetShipmentEvents(string trackingNumber)
        {
            // Only null or empty numbers return an empty list here. A whitespace-only number,
            // which IsMatch rejects, still reaches the client.
            if (string.IsNullOrEmpty(trackingNumber))
                return new List<ShipmentStatusEvent>();

            var dhlClient = new DHLWebServiceClient(this._logger, this._localizationService, this.dhlSettings);
            return dhlClient.GetShipmentEvents(trackingNumber);
        }
    }
}
