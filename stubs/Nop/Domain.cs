// Stand-in for nopCommerce, the host program that loads this plug-in (no registry serves it).
// Only the domain entities and settings that the plug-in and its example use.
using System.Collections.Generic;
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Common
{
    public class Address
    {
        public int Id { get; set; }
        public int? CountryId { get; set; }
        public Directory.Country Country { get; set; }
        public string City { get; set; }
        public string ZipPostalCode { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country
    {
        public int Id { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }

    public class MeasureWeight
    {
        public int Id { get; set; }
        public string SystemKeyword { get; set; }
        public decimal Ratio { get; set; }
    }

    public class MeasureDimension
    {
        public int Id { get; set; }
        public string SystemKeyword { get; set; }
        public decimal Ratio { get; set; }
    }

    public class MeasureSettings : ISettings
    {
        public int BaseWeightId { get; set; }
        public int BaseDimensionId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class LocaleStringResource
    {
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Shipping
{
    public class ShippingOption
    {
        public string Name { get; set; }
        public decimal Rate { get; set; }
    }

    public class ShippingSettings : ISettings
    {
        public ShippingSettings()
        {
            ActiveShippingRateComputationMethodSystemNames = new List<string>();
        }

        public List<string> ActiveShippingRateComputationMethodSystemNames { get; set; }
        public int ShippingOriginAddressId { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    /// <summary>
    /// nopCommerce's Store also has a name, hosts and SSL settings; this stub keeps only the URL.
    /// </summary>
    public class Store
    {
        public string Url { get; set; }
    }
}
