/*
 * Holds the plugin's stored DHL configuration. Install writes its first values, Uninstall deletes
 * it, and the computation method and tracker read it.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Shipping.DHL
{
    public class DHLSettings : ISettings
    {      
        public string GatewayUrl { get; set; }

        public string SiteId { get; set; }

        public string Password { get; set; }

        public string PaymentAccountNumber { get; set; }

        public bool IsDutiable { get; set; }

        public string CarrierServicesOffered { get; set; }

        public decimal AdditionalHandlingCharge { get; set; }

        public bool showDebugInfo { get; set; }
        
        public string SerialNumber { get; set; }
    }
}
