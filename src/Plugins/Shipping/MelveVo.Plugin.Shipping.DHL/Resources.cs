using System.Collections.Generic;

namespace MelveVo.Plugin.Shipping.DHL
{
    /// <summary>
    /// The plug-in's own strings
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Error when the request holds no items
        /// </summary>
        public static string RequestErrorNoItems => "No shipment items.";

        /// <summary>
        /// Error when the request has no shipping address
        /// </summary>
        public static string ShippingDestinationNotSet => "Shipping address is not set.";

        /// <summary>
        /// Error when the shipping address has no country
        /// </summary>
        public static string ShippingCountryNotSet => "Shipping country is not set.";

        /// <summary>
        /// The string table of the licence check and of the DHL products
        /// </summary>
        public static class ResourceStrings
        {
            private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
            {
                { 1816, "unknown" },
                { 1836, "/" },
                { 1842, "http://" },
                { 1860, "https://" },
                { 1880, "www." },
                { 1892, "registered-store.invalid" },
                { 1914, "MV" },
                { 1922, "ST" },
                { 1930, "UL" },
                { 1938, "The date in the serial number is not numeric." },
                { 2000, "The date in the serial number has a zero part." },
                { 2062, "The date in the serial number is not a real date." },
                { 2124, "The serial number has expired." },
                { 2206, "yyyyMMdd" },
                { 2226, "EXPRESS WORLDWIDE" },
                { 2260, "P" },
                { 2268, "EXPRESS WORLDWIDE DOC" },
                { 2308, "D" },
                { 2316, "EXPRESS WORLDWIDE EU" },
                { 2346, "U" },
                { 2354, "EXPRESS 9:00" },
                { 2384, "K" },
                { 2392, "EXPRESS 10:30" },
                { 2422, "L" },
                { 2430, "EXPRESS 12:00" },
                { 2468, "T" },
                { 2476, "EXPRESS ENVELOPE" },
                { 2512, "X" },
                { 2520, "ECONOMY SELECT" },
                { 2548, "W" },
                { 2556, "EXPRESS EASY" },
                { 2598, "8" },
                { 2606, "DOMESTIC EXPRESS" },
                { 2642, "N" },
                { 2650, "DOMESTIC EXPRESS 9:00" },
                { 2682, "I" },
                { 2690, "DOMESTIC EXPRESS 10:30" },
                { 2738, "O" },
                { 2746, "DOMESTIC EXPRESS 12:00" },
                { 2784, "1" }
            };

            /// <summary>
            /// Gets the string of the given number
            /// </summary>
            /// <param name="id">Number of the string</param>
            /// <returns>The string</returns>
            public static string KWfCQwOgES(int id)
            {
                return Strings[id];
            }
        }
    }
}
