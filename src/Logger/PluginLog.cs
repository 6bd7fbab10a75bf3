using System;

namespace MelveVo.Plugin.Shipping.DHL.Logger
{
    /// <summary>
    /// Names and dates of the plug-in
    /// </summary>
    public static class PluginLog
    {
        /// <summary>
        /// The plug-in's system name, as in plugin.json
        /// </summary>
        public const string SystemName = "MelveVo.Plugin.Shipping.DHL";

        /// <summary>
        /// Salt of a key for this plug-in
        /// </summary>
        public const string SystemName2 = "ShippingDHL";

        /// <summary>
        /// Salt of a key for all the maker's plug-ins
        /// </summary>
        public const string SystemName2All = "AllPlugins";

        /// <summary>
        /// Setting key of the serial number
        /// </summary>
        public const string SystemName3 = "DHLSettings.SerialNumber";

        /// <summary>
        /// Release of the nopCommerce version supported (4.10)
        /// </summary>
        public static readonly DateTime NopCommerceReleaseDate = new DateTime(2018, 7, 1);
    }
}
