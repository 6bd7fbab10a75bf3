// Stand-in for nopCommerce, the host program that loads this plug-in (no registry serves it).
// The services that the plug-in calls, each with a plain in-memory body for the example host.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Nop.Core.Configuration;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Plugins;
using Nop.Services.Shipping.Tracking;

namespace Nop.Services.Common
{
    public interface IMiscPlugin : IPlugin
    {
    }

    public interface IAddressService
    {
        Address GetAddressById(int addressId);
    }

    public class AddressService : IAddressService
    {
        private readonly List<Address> _addresses;

        public AddressService(IEnumerable<Address> addresses)
        {
            _addresses = addresses.ToList();
        }

        public Address GetAddressById(int addressId)
        {
            return _addresses.FirstOrDefault(a => a.Id == addressId);
        }
    }
}

namespace Nop.Services.Configuration
{
    /// <summary>
    /// Settings stored by key "typename.propertyname", keys case-insensitive
    /// </summary>
    public interface ISettingService
    {
        T GetSettingByKey<T>(string key, T defaultValue = default(T), int storeId = 0, bool loadSharedValueIfNotFound = false);
        T LoadSetting<T>() where T : ISettings, new();
        void SaveSetting<T>(T settings) where T : ISettings;
        void DeleteSetting<T>() where T : ISettings;
    }

    public class SettingService : ISettingService
    {
        /// <summary>
        /// Settings live only in this dictionary and are lost when the process ends, whereas
        /// nopCommerce keeps them in its database.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _settings =
            new ConcurrentDictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public T GetSettingByKey<T>(string key, T defaultValue = default(T), int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            // storeId and loadSharedValueIfNotFound are ignored in this stub, so each key has one
            // value for all stores. nopCommerce looks up the store's own value and, when asked,
            // falls back to the shared one.
            return _settings.TryGetValue(key, out var value) ? (T)FromText(value, typeof(T)) : defaultValue;
        }

        public T LoadSetting<T>() where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                if (_settings.TryGetValue(typeof(T).Name + "." + property.Name, out var value))
                    property.SetValue(settings, FromText(value, property.PropertyType));
            }
            return settings;
        }

        public void SaveSetting<T>(T settings) where T : ISettings
        {
            foreach (var property in typeof(T).GetProperties())
            {
                var value = property.GetValue(settings);
                _settings[typeof(T).Name + "." + property.Name] = value is IEnumerable<string> list
                    ? string.Join(",", list)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public void DeleteSetting<T>() where T : ISettings
        {
            foreach (var property in typeof(T).GetProperties())
                _settings.TryRemove(typeof(T).Name + "." + property.Name, out _);
        }

        private static object FromText(string value, Type type)
        {
            if (type == typeof(List<string>))
                return value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        IList<Country> GetAllCountries();
    }

    public class CountryService : ICountryService
    {
        private readonly List<Country> _countries;

        public CountryService(IEnumerable<Country> countries)
        {
            _countries = countries.ToList();
        }

        public IList<Country> GetAllCountries()
        {
            return _countries.ToList();
        }
    }

    public interface IMeasureService
    {
        MeasureWeight GetMeasureWeightById(int measureWeightId);
        MeasureWeight GetMeasureWeightBySystemKeyword(string systemKeyword);
        MeasureDimension GetMeasureDimensionById(int measureDimensionId);
        MeasureDimension GetMeasureDimensionBySystemKeyword(string systemKeyword);
        decimal ConvertFromPrimaryMeasureWeight(decimal value, MeasureWeight targetMeasureWeight);
        decimal ConvertFromPrimaryMeasureDimension(decimal value, MeasureDimension targetMeasureDimension);
    }

    /// <summary>
    /// Measures with ratios to one base; a ratio to the primary one is the target's ratio over the primary's
    /// </summary>
    public class MeasureService : IMeasureService
    {
        private readonly List<MeasureWeight> _weights;
        private readonly List<MeasureDimension> _dimensions;
        private readonly MeasureSettings _measureSettings;

        public MeasureService(IEnumerable<MeasureWeight> weights, IEnumerable<MeasureDimension> dimensions, MeasureSettings measureSettings)
        {
            _weights = weights.ToList();
            _dimensions = dimensions.ToList();
            _measureSettings = measureSettings;
        }

        public MeasureWeight GetMeasureWeightById(int measureWeightId)
        {
            return _weights.FirstOrDefault(w => w.Id == measureWeightId);
        }

        public MeasureWeight GetMeasureWeightBySystemKeyword(string systemKeyword)
        {
            return _weights.FirstOrDefault(w => string.Equals(w.SystemKeyword, systemKeyword, StringComparison.InvariantCultureIgnoreCase));
        }

        public MeasureDimension GetMeasureDimensionById(int measureDimensionId)
        {
            return _dimensions.FirstOrDefault(d => d.Id == measureDimensionId);
        }

        public MeasureDimension GetMeasureDimensionBySystemKeyword(string systemKeyword)
        {
            return _dimensions.FirstOrDefault(d => string.Equals(d.SystemKeyword, systemKeyword, StringComparison.InvariantCultureIgnoreCase));
        }

        public decimal ConvertFromPrimaryMeasureWeight(decimal value, MeasureWeight targetMeasureWeight)
        {
            return value * targetMeasureWeight.Ratio / GetMeasureWeightById(_measureSettings.BaseWeightId).Ratio;
        }

        public decimal ConvertFromPrimaryMeasureDimension(decimal value, MeasureDimension targetMeasureDimension)
        {
            return value * targetMeasureDimension.Ratio / GetMeasureDimensionById(_measureSettings.BaseDimensionId).Ratio;
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        string GetResource(string resourceKey);
        void AddOrUpdatePluginLocaleResource(string resourceName, string resourceValue);
        void DeletePluginLocaleResource(string resourceName);
    }

    /// <summary>
    /// Locale resources of one language; a missing resource answers its key
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ConcurrentDictionary<string, LocaleStringResource> _resources =
            new ConcurrentDictionary<string, LocaleStringResource>(StringComparer.InvariantCultureIgnoreCase);

        public string GetResource(string resourceKey)
        {
            return _resources.TryGetValue(resourceKey, out var resource) ? resource.ResourceValue : resourceKey;
        }

        public void AddOrUpdatePluginLocaleResource(string resourceName, string resourceValue)
        {
            _resources[resourceName] = new LocaleStringResource { ResourceName = resourceName, ResourceValue = resourceValue };
        }

        public void DeletePluginLocaleResource(string resourceName)
        {
            _resources.TryRemove(resourceName, out _);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        void Error(string message, Exception exception = null, object customer = null);
    }

    public class ConsoleLogger : ILogger
    {
        public void Error(string message, Exception exception = null, object customer = null)
        {
            // Writes only to standard error and ignores customer, whereas nopCommerce's logger
            // stores a log record in its database.
            Console.Error.WriteLine("Error: " + message + (exception == null ? "" : " " + exception.Message));
        }
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string ManageShippingSettings = "ManageShippingSettings";
    }

    public interface IPermissionService
    {
        bool Authorize(string permissionSystemName);
    }

    /// <summary>
    /// The example has one admin, who holds every permission
    /// </summary>
    public class PermissionService : IPermissionService
    {
        public bool Authorize(string permissionSystemName)
        {
            // Grants every permission in this stub, whereas nopCommerce checks the current
            // customer's roles.
            return true;
        }
    }
}

namespace Nop.Services.Shipping
{
    public enum ShippingRateComputationMethodType
    {
        Realtime
    }

    public interface IShippingRateComputationMethod : IPlugin
    {
        IShipmentTracker ShipmentTracker { get; }
        GetShippingOptionResponse GetShippingOptions(GetShippingOptionRequest getShippingOptionRequest);
    }

    public class GetShippingOptionRequest
    {
        public IList<PackageItem> Items { get; set; }
        public Address ShippingAddress { get; set; }
        public Country CountryFrom { get; set; }
        public string ZipPostalCodeFrom { get; set; }
        public string CityFrom { get; set; }

        /// <summary>
        /// A cart line: one product's weight and dimensions (primary measures) and its quantity
        /// </summary>
        public class PackageItem
        {
            public decimal Weight { get; set; }
            public decimal Length { get; set; }
            public decimal Width { get; set; }
            public decimal Height { get; set; }
            public int Quantity { get; set; }
        }
    }

    public class GetShippingOptionResponse
    {
        public GetShippingOptionResponse()
        {
            Errors = new List<string>();
            ShippingOptions = new List<ShippingOption>();
        }

        public IList<ShippingOption> ShippingOptions { get; set; }
        public IList<string> Errors { get; set; }

        public void AddError(string error)
        {
            Errors.Add(error);
        }
    }

    public interface IShippingService
    {
        IShippingRateComputationMethod LoadShippingRateComputationMethodBySystemName(string systemName);
        bool IsShippingRateComputationMethodActive(IShippingRateComputationMethod shippingRateComputationMethod);
        void GetDimensions(IList<GetShippingOptionRequest.PackageItem> packageItems, out decimal width, out decimal length, out decimal height, bool ignoreFreeShippedItems = false);
        decimal GetTotalWeight(GetShippingOptionRequest request, bool includeCheckoutAttributes = true, bool ignoreFreeShippedItems = false);
    }

    public class ShippingService : IShippingService
    {
        private readonly IEnumerable<IShippingRateComputationMethod> _shippingRateComputationMethods;
        private readonly ShippingSettings _shippingSettings;

        public ShippingService(IEnumerable<IShippingRateComputationMethod> shippingRateComputationMethods, ShippingSettings shippingSettings)
        {
            _shippingRateComputationMethods = shippingRateComputationMethods;
            _shippingSettings = shippingSettings;
        }

        public IShippingRateComputationMethod LoadShippingRateComputationMethodBySystemName(string systemName)
        {
            return _shippingRateComputationMethods.FirstOrDefault(m => m.PluginDescriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsShippingRateComputationMethodActive(IShippingRateComputationMethod shippingRateComputationMethod)
        {
            return shippingRateComputationMethod != null && _shippingSettings.ActiveShippingRateComputationMethodSystemNames
                .Contains(shippingRateComputationMethod.PluginDescriptor.SystemName, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The items stacked: the longest length, the widest width, the heights of every unit added up
        /// </summary>
        public void GetDimensions(IList<GetShippingOptionRequest.PackageItem> packageItems, out decimal width, out decimal length, out decimal height, bool ignoreFreeShippedItems = false)
        {
            // ignoreFreeShippedItems is ignored in this stub, whereas nopCommerce skips
            // free-shipped products when it is set.
            width = packageItems.Select(i => i.Width).DefaultIfEmpty().Max();
            length = packageItems.Select(i => i.Length).DefaultIfEmpty().Max();
            height = packageItems.Sum(i => i.Height * i.Quantity);
        }

        public decimal GetTotalWeight(GetShippingOptionRequest request, bool includeCheckoutAttributes = true, bool ignoreFreeShippedItems = false)
        {
            // Both flags are ignored in this stub, whereas nopCommerce adds the weight of checkout
            // attributes and skips free-shipped products when asked.
            return request.Items.Sum(i => i.Weight * i.Quantity);
        }
    }
}

namespace Nop.Services.Shipping.Tracking
{
    public class ShipmentStatusEvent
    {
        public string EventName { get; set; }
        public string Location { get; set; }
        public string CountryCode { get; set; }
        public DateTime? Date { get; set; }
    }

    public interface IShipmentTracker
    {
        bool IsMatch(string trackingNumber);
        string GetUrl(string trackingNumber);
        IList<ShipmentStatusEvent> GetShipmentEvents(string trackingNumber);
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        IList<Store> GetAllStores(bool loadCacheableCopy = true);
    }

    public class StoreService : IStoreService
    {
        private readonly List<Store> _stores;

        public StoreService(IEnumerable<Store> stores)
        {
            _stores = stores.ToList();
        }

        public IList<Store> GetAllStores(bool loadCacheableCopy = true)
        {
            return _stores.ToList();
        }
    }
}
