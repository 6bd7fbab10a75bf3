/*
 * Maps thirteen fixed string keys to paired string values, each built by KWfCQwOgES from an
 * integer id. GetServiceId looks up one key and returns an empty string when it finds none, and
 * Services returns the keys as a new array.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelveVo.Plugin.Shipping.DHL.Core
{
    public static class DHLServices
    {
        /// <summary>
        /// The table is filled once, when the class is first used. A repeated key among these
        /// entries would make the Add-based initializer throw, and the type would fail to load.
        /// </summary>
        private static readonly Dictionary<string, string> ServiceMapping =
            new Dictionary<string, string>
            {
                {Resources.ResourceStrings.KWfCQwOgES(2226), Resources.ResourceStrings.KWfCQwOgES(2260)},
                {Resources.ResourceStrings.KWfCQwOgES(2268), Resources.ResourceStrings.KWfCQwOgES(2308)},
                {Resources.ResourceStrings.KWfCQwOgES(2316), Resources.ResourceStrings.KWfCQwOgES(2346)},
                {Resources.ResourceStrings.KWfCQwOgES(2354), Resources.ResourceStrings.KWfCQwOgES(2384)},
                {Resources.ResourceStrings.KWfCQwOgES(2392), Resources.ResourceStrings.KWfCQwOgES(2422)},
                {Resources.ResourceStrings.KWfCQwOgES(2430), Resources.ResourceStrings.KWfCQwOgES(2468)},
                {Resources.ResourceStrings.KWfCQwOgES(2476), Resources.ResourceStrings.KWfCQwOgES(2512)},
                {Resources.ResourceStrings.KWfCQwOgES(2520), Resources.ResourceStrings.KWfCQwOgES(2548)},
                {Resources.ResourceStrings.KWfCQwOgES(2556), Resources.ResourceStrings.KWfCQwOgES(2598)},
                {Resources.ResourceStrings.KWfCQwOgES(2606), Resources.ResourceStrings.KWfCQwOgES(2642)},
                {Resources.ResourceStrings.KWfCQwOgES(2650), Resources.ResourceStrings.KWfCQwOgES(2682)},
                {Resources.ResourceStrings.KWfCQwOgES(2690), Resources.ResourceStrings.KWfCQwOgES(2738)},
                {Resources.ResourceStrings.KWfCQwOgES(2746), Resources.ResourceStrings.KWfCQwOgES(2784)}
            };

        public static string GetServiceId(string service)
        {
            // Null or empty input skips the lookup, because ContainsKey throws on a null key.
            if (!string.IsNullOrEmpty(service))
            {
                // The default string comparer is ordinal and case-sensitive, so the key must match
                // exactly.
                if (ServiceMapping.ContainsKey(service))
                    return ServiceMapping[service];
            }

            // An unknown or missing key gives an empty string rather than null.
            return "";
        }

        public static string[] Services
        {
            // Each read copies the keys into a new array, so callers can't change the table
            // through it; the order follows Dictionary enumeration.
            get { return ServiceMapping.Keys.ToArray(); }
        }
    }
}
