namespace MelveVo.Plugin.Shipping.DHL
{
    /// <summary>
    /// Default values of the DHL plug-in
    /// </summary>
    public static class DHLDefaults
    {
        /// <summary>
        /// The production gateway, the default of a new installation
        /// </summary>
        public const string GatewayUrlPRD = "production-gateway-url";

        /// <summary>
        /// DHL's public tracking page; {0} is the tracking number
        /// </summary>
        public const string TrackShipmentURL = "https://www.dhl.com/en/express/tracking.html?AWB={0}&brand=DHL";
    }
}
