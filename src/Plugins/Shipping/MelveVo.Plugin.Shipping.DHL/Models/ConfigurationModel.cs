/*
 * Carries the DHL configuration page's data between the admin view and its controller. Most
 * properties mirror DHLSettings and get localized labels through NopResourceDisplayName. The lists
 * supply the gateway and carrier service choices, and CheckedCarrierServices receives the posted
 * selections. Enabled, StoreUrl, IsRegisted and WrongShippingOriginAddress have no matching field
 * in DHLSettings.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc;

namespace MelveVo.Plugin.Shipping.DHL.Models
{
    public class ConfigureModel : BaseNopModel
    {
        /// <summary>
        /// The three lists start empty so the view can loop over them even when the controller adds
        /// nothing. CheckedCarrierServices is not set here and stays null until model binding fills
        /// it.
        /// </summary>
        public ConfigureModel()
        {
            AvalableGatewayUrls = new List<SelectListItem>();
            AvailableCarrierServices = new List<string>();
            CarrierServicesOffered = new List<string>();
        }

        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.GatewayUrl")]
        public string GatewayUrl { get; set; }       
        public IList<SelectListItem> AvalableGatewayUrls { get; set; }
        
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.SiteId")]
        public string SiteId { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.Password")]
        public string Password { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.PaymentAccountNumber")]
        public string PaymentAccountNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.IsDutiable")]
        public bool IsDutiable { get; set; }

        /// <summary>
        /// This is a list here, while DHLSettings stores CarrierServicesOffered as one string, so
        /// values must be converted whenever they move between the two.
        /// </summary>
        public IList<string> CarrierServicesOffered { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.AvailableCarrierServices")]
        public IList<string> AvailableCarrierServices { get; set; }
        /// <summary>
        /// An array suits binding the repeated checkbox values of the posted form. It is null when
        /// no box is ticked and nothing is bound.
        /// </summary>
        public string[] CheckedCarrierServices { get; set; }
        
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.AdditionalHandlingCharge")]
        public decimal AdditionalHandlingCharge { get; set; }
        
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.showDebugInfo")]
        public bool showDebugInfo { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Shipping.DHL.StoreUrl")]
        public string StoreUrl { get; set; }      

        public bool IsRegisted { get; set; }
        public bool WrongShippingOriginAddress{ get; set; }
    }
}
