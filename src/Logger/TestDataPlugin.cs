/*
 * Compares a stored license key with the store's URLs and records the outcome in StoreUrl,
 * IsRegisted, IsExpired and ErrorMessage. RefreshRegister resets those fields, reads and trims the
 * key from settings, then calls Check. Check may take a date and a two-character type from the
 * key's prefix. It then compares the rest of the key with a value computed from each normalized
 * store URL, and finally from the current store host. IsValidKey computes that value with
 * Scramble, using the URL characters and the date text followed by a PluginLog name.
 * RefreshRegister must run before the public fields mean anything.
 */
using Nop.Core.Domain.Localization;
using System;
using System.Linq;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Infrastructure;
using Nop.Services.Logging;
using Nop.Services.Stores;
using System.Text;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using System.Runtime.CompilerServices;

namespace MelveVo.Plugin.Shipping.DHL.Logger
{
    public class TestDataPlugin
    {
        /// <summary>
        /// Holds the trimmed setting value; it is empty when the setting is missing or whitespace,
        /// and Check reads it.
        /// </summary>
        string licenseKey;
        public string StoreUrl;
        public bool IsRegisted;
        public bool IsExpired;
        public string ErrorMessage;
        /// <summary>
        /// Resets every result field so earlier results don't carry over into this check. If
        /// ISettingService can't be resolved, the method returns with those reset values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshRegister()
        {
            StoreUrl = GetResourceString(1816);
            IsRegisted = false;
            IsExpired = false;
            ErrorMessage = "";

            var settingService = EngineContext.Current.Resolve<ISettingService>();
            if (settingService == null)
                return;

            // Reads the setting as a string with an empty default, for store id 0, without falling
            // back to a shared value.
            string SettingValue = settingService.GetSettingByKey<string>(PluginLog.SystemName3, "", 0, false);
            if (string.IsNullOrWhiteSpace(SettingValue))
                SettingValue = "";
            licenseKey = SettingValue.Trim();

            Check();
        }

        /// <summary>
        /// Lowercases and trims the URL, removes a leading or trailing string 1836 and the strings
        /// 1842 and 1860, and drops four leading characters after string 1880. Null or emptied
        /// input becomes string 1816. The method also sets IsRegisted when the result equals string
        /// 1892, and Check never clears that flag afterward.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string NormalizeUrl(string url)
        {
            if (url == null)
                url = GetResourceString(1816);
            url = url.Trim().ToLower();
            if (url.StartsWith(GetResourceString(1836)))
                url = url.Substring(1);

            url = url.Replace(GetResourceString(1842), "").Replace(GetResourceString(1860), "");

            if (url.EndsWith(GetResourceString(1836)))
                url = url.Substring(0, url.Length - 1);
            if (url.StartsWith(GetResourceString(1880)))
                url = url.Substring(4, url.Length - 4);

            if (string.IsNullOrEmpty(url))
                url = GetResourceString(1816);

            if (url.Equals(GetResourceString(1892)))
                IsRegisted = true;

            return url.Trim();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IsBlockedUrl(string storeUrl)
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Check()
        {
            string key = licenseKey;
            string dateKey = "";

            // Only keys that start with string 1914 and have at least 12 characters take the dated
            // path. The key holds day at 2-3, month at 4-5, year at 6-9, type at 10-11, and the
            // compared part from 12 on. Any other key is compared whole, with empty date text.
            if (!string.IsNullOrWhiteSpace(key) && key.StartsWith(GetResourceString(1914)) && key.Length >= 12)
            {
                string licenseType = key.Substring(10, 2);
                if (licenseType.Equals(GetResourceString(1922)) || licenseType.Equals(GetResourceString(1930)))
                {
                    int day = 0;
                    int month = 0;
                    int year = 0;
                    // A parse failure records error 1938 but still falls through to the URL
                    // comparison with the whole key and empty date text.
                    if (!int.TryParse(key.Substring(2, 2), out day)
                        || !int.TryParse(key.Substring(4, 2), out month)
                        || !int.TryParse(key.Substring(6, 4), out year))
                    {
                        IsRegisted = false;
                        ErrorMessage = GetResourceString(1938);
                    }
                    else if (day == 0 || month == 0 || year == 0)
                    {
                        IsRegisted = false;
                        ErrorMessage = GetResourceString(2000);
                    }
                    else
                    {
                        // The offsets are subtracted from the stored fields; for example, a stored
                        // day 41 becomes 5 and a stored month 38 becomes 6.
                        day -= 36;
                        month -= 32;
                        year -= 4136;

                        DateTime? licenseDate;
                        // The DateTime constructor throws for values out of range, such as day 30
                        // in month 2 or values at or below zero after the offsets. The catch turns
                        // that into a null date.
                        try
                        {
                            licenseDate = new DateTime(year, month, day);
                        }
                        catch
                        {
                            licenseDate = new DateTime?();
                        }

                        if (!licenseDate.HasValue)
                        {
                            ErrorMessage = GetResourceString(2062);
                            IsRegisted = false;
                        }
                        else
                        {
                            // The license lasts one year plus two days of grace, measured against
                            // PluginLog.NopCommerceReleaseDate rather than the current time.
                            var expiryDate = licenseDate.Value.AddYears(1);
                            if (expiryDate.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                            {
                                ErrorMessage = GetResourceString(2124);
                                IsRegisted = false;
                                IsExpired = true;
                            }
                            else
                            {
                                // Type 1930 registers without any URL comparison and keeps the
                                // first store's raw URL. If that store has no URL, the code goes
                                // on to the comparisons with IsRegisted already true.
                                if (licenseType.Equals(GetResourceString(1930)))
                                {
                                    IsRegisted = true;
                                    var store = EngineContext.Current.Resolve<IStoreService>().GetAllStores(true).FirstOrDefault();
                                    if (store != null && !string.IsNullOrWhiteSpace(store.Url))
                                    {
                                        StoreUrl = store.Url;
                                        return;
                                    }
                                }

                                // The comparison then uses the key after its 12-character prefix
                                // and the date formatted with format 2206.
                                key = key.Substring(12);
                                dateKey = licenseDate.Value.ToString(GetResourceString(2206));
                            }
                        }
                    }
                }
            }

            // Each store that has a URL is normalized and tested, and the first match ends the
            // loop. If none matches, StoreUrl holds the last normalized URL.
            foreach (var store in EngineContext.Current.Resolve<IStoreService>().GetAllStores(true))
            {
                if (!string.IsNullOrWhiteSpace(store.Url))
                {
                    StoreUrl = NormalizeUrl(store.Url);
                    if (IsValidKey(StoreUrl.ToCharArray(), key, dateKey))
                    {
                        IsRegisted = true;
                        break;
                    }
                }

                if (IsBlockedUrl(StoreUrl))
                    return;
            }

            // IsRegisted may have come from a match, from NormalizeUrl or from type 1930; in each
            // case the host check is skipped.
            if (IsRegisted)
                return;

            // As a fallback, the code checks the current request host, normalized the same way.
            var storeHost = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
            StoreUrl = NormalizeUrl(storeHost);
            if (IsValidKey(StoreUrl.ToCharArray(), key, dateKey))
                IsRegisted = true;
        }

        /// <summary>
        /// XORs each URL character with the key character at the same position, or with 70 once the
        /// key runs out, and keeps the last decimal digit of each result. The output is therefore
        /// all digits and as long as the URL. For example, 'a' (97) with 'b' (98) gives 3, and 'a'
        /// with 70 gives 39, which keeps 9.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string Scramble(char[] randArray, char[] keyArray1)
        {
            var result = new StringBuilder();
            var c = 0;
            var tmp = "";
            for (var i = 0; i < randArray.Length; i++)
            {
                if (i < keyArray1.Length)
                    c = randArray[i] ^ keyArray1[i];
                else
                    c = randArray[i] ^ 70;
                tmp = c.ToString();
                result.Append(tmp.Last());
            }

            return result.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IsValidKey(char[] randArray, string keyArray2, string second)
        {
            // Two expected values are tried, one ending in SystemName2 and one in SystemName2All,
            // and either one is accepted. Since Scramble yields only digits, the case-insensitive
            // match acts as an exact match.
            var result = Scramble(randArray, (second + PluginLog.SystemName2).ToCharArray());
            if (result.Equals(keyArray2, StringComparison.InvariantCultureIgnoreCase))
                return true;

            var result2 = Scramble(randArray, (second + PluginLog.SystemName2All).ToCharArray());
            if (result2.Equals(keyArray2, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string GetResourceString(int id)
        {
            return Resources.ResourceStrings.KWfCQwOgES(id);
        }
    }
}
