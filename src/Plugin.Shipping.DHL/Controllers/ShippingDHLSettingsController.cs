/*
 * Admin pages for the DHL shipping plugin's settings. The GET Configure action builds a
 * ConfigureModel from DHLSettings, the method's active state, registration status, two gateway
 * choices and the carrier service list. The POST Configure action writes the form back into
 * DHLSettings and ShippingSettings, saves both, and then calls the GET action to redraw the page
 * from the stored values. Carrier services are stored as one string of ", id," tokens, which the
 * GET action matches again by substring. Two further actions clear or download the plugin's log
 * file, and each public action first checks the ManageShippingSettings permission.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using MelveVo.Plugin.Shipping.DHL.Core;
using MelveVo.Plugin.Shipping.DHL.Logger;
using MelveVo.Plugin.Shipping.DHL.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Shipping.DHL.Controllers
{
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class ShippingDHLSettingsController : BasePluginController
    {
        private readonly IAddressService _addressService;
        private readonly ISettingService _settingService;
        private readonly IShippingService _shippingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly ShippingSettings _shippingSettings;
        /// <summary>
        /// The POST action changes this same settings instance before saving it, so the GET action
        /// it calls next reads the new values within that request.
        /// </summary>
        private readonly DHLSettings _DHLSettings;
        private readonly TestDataPlugin _testDataPlugin;
        private readonly ZENDATRALogger _zendatraLogger;

        #region Ctor
        public ShippingDHLSettingsController(IAddressService addressService, ISettingService settingService,
            IShippingService shippingService, IPermissionService permissionService, ILocalizationService localizationService,
            ShippingSettings shippingSettings, DHLSettings dhlSettings, TestDataPlugin testDataPlugin, ZENDATRALogger zendatraLogger)
        {
            _addressService = addressService;
            _settingService = settingService;
            _shippingService = shippingService;
            _permissionService = permissionService;
            _localizationService = localizationService;
            _shippingSettings = shippingSettings;
            _DHLSettings = dhlSettings;
            _testDataPlugin = testDataPlugin;
            _zendatraLogger = zendatraLogger;
        }
        #endregion

        #region services
        /// <summary>
        /// Builds a path relative to the plugin, so "Configure" gives "Services/Configure.cshtml".
        /// </summary>
        private string GetViewPath(string viewName)
        {
            return "Services/" + viewName + ".cshtml";
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Adds at most one error notification. An expired state returns early, so an expired and
        /// unregistered plugin shows only the expired message.
        /// </summary>
        private void ShowMessage()
        {
            if (_testDataPlugin.IsExpired)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.msg.FNP00001"), true);
                return;
            }
            if (!_testDataPlugin.IsRegisted)
            {
                ErrorNotification(_localizationService.GetResource("Plugins.msg.FNP00002"), true);
            }
        }
        #endregion

        #region Methods
        public IActionResult Configure()
        {
            //whether user has the authority
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageShippingSettings))
                return AccessDeniedView();

            // Runs on every GET request, before the model is built.
            InstallLocaleResources install=new InstallLocaleResources(" ", false);
            install.Update();
            var model = new ConfigureModel
            {
                GatewayUrl = _DHLSettings.GatewayUrl,
                SiteId = _DHLSettings.SiteId,
                Password = _DHLSettings.Password,
                PaymentAccountNumber = _DHLSettings.PaymentAccountNumber,
                IsDutiable = _DHLSettings.IsDutiable,
                AdditionalHandlingCharge = _DHLSettings.AdditionalHandlingCharge,
                SerialNumber = _DHLSettings.SerialNumber,
                showDebugInfo=_DHLSettings.showDebugInfo
            };

            var rateComputationMethod = _shippingService.LoadShippingRateComputationMethodBySystemName(PluginLog.SystemName);
            // Enabled is true only when the plugin's system name is among the active rate
            // computation methods.
            model.Enabled = _shippingService.IsShippingRateComputationMethodActive(rateComputationMethod);
            model.IsRegisted = _testDataPlugin.IsRegisted;
            model.StoreUrl = _testDataPlugin.StoreUrl;

            // Offers exactly these two values. Selected uses a case-insensitive comparison, so a
            // stored URL matching neither leaves no option selected.
            var gatewayUrls = new string[] { "production-gateway-url", "test-gateway-url" };
            foreach (string gatewayUrl in gatewayUrls)
            {
                model.AvalableGatewayUrls.Add(new SelectListItem
                {
                    Text = gatewayUrl,
                    Value = gatewayUrl,
                    Selected = gatewayUrl.Equals(_DHLSettings.GatewayUrl, StringComparison.InvariantCultureIgnoreCase)
                });
            }

            var services = DHLServices.Services;

            var selectedServices = _DHLSettings.CarrierServicesOffered;
            foreach (string service in services)
            {
                model.AvailableCarrierServices.Add(service);
            }

            // A null or empty stored string leaves CarrierServicesOffered empty, so no box is
            // ticked.
            if (!string.IsNullOrEmpty(selectedServices))
            {
                foreach (string service in services)
                {
                    string serviceId = DHLServices.GetServiceId(service);
                    if (string.IsNullOrEmpty(serviceId))
                        continue;
                    // Each stored id is wrapped as ", id,", and this lookup uses the same wrapper.
                    // With ids A and AB stored as ", A,, AB,", a check for B searches for ", B,"
                    // and fails, because AB has no comma and space before its B.
                    if (!selectedServices.Contains(", " + serviceId + ","))
                        continue;
                    model.CarrierServicesOffered.Add(service);
                }
            }

            // Notifications are queued before the address checks, so they appear whichever view
            // return below is taken.
            ShowMessage();
            // The origin address counts as wrong when its id is 0, when no address has that id, or
            // when both postal code and city are blank. In every case the same view is still
            // returned, with the flag set.
            if (_shippingSettings.ShippingOriginAddressId == 0)
            {
                model.WrongShippingOriginAddress = true;
                return View(GetViewPath("Configure"), model);
            }
            var originAddress = _addressService.GetAddressById(_shippingSettings.ShippingOriginAddressId);
            if (originAddress == null)
            {
                model.WrongShippingOriginAddress = true;
                return View(GetViewPath("Configure"), model);
            }
            if (string.IsNullOrWhiteSpace(originAddress.ZipPostalCode) && string.IsNullOrWhiteSpace(originAddress.City))
            {
                model.WrongShippingOriginAddress = true;
                return View(GetViewPath("Configure"), model);
            }

            return View(GetViewPath("Configure"), model);
        }
    
        [HttpPost]
        public IActionResult Configure(ConfigureModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageShippingSettings))
                return AccessDeniedView();

            // When validation fails nothing is saved, and the final call redraws the page from the
            // stored settings, not from the posted values.
            if (ModelState.IsValid)
            {
                _DHLSettings.GatewayUrl = model.GatewayUrl;
                _DHLSettings.SiteId = model.SiteId;
                _DHLSettings.Password = model.Password;
                _DHLSettings.PaymentAccountNumber = model.PaymentAccountNumber;
                _DHLSettings.IsDutiable = model.IsDutiable;
                _DHLSettings.AdditionalHandlingCharge = model.AdditionalHandlingCharge;
                // A null or empty serial number is stored as an empty string, and any other value
                // is trimmed.
                _DHLSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
                _DHLSettings.showDebugInfo = model.showDebugInfo;

                if (model.Enabled)
                {
                    // The Contains check keeps the system name from being added twice. Removal is
                    // likewise guarded, so saving twice with the same choice changes nothing.
                    if (!(_shippingSettings.ActiveShippingRateComputationMethodSystemNames.Contains(PluginLog.SystemName)))
                    {
                        _shippingSettings.ActiveShippingRateComputationMethodSystemNames.Add(PluginLog.SystemName);
                    }
                }
                else
                {
                    if ((_shippingSettings.ActiveShippingRateComputationMethodSystemNames.Contains(PluginLog.SystemName))) _shippingSettings.ActiveShippingRateComputationMethodSystemNames.Remove(PluginLog.SystemName);
                }
                _settingService.SaveSetting(_shippingSettings);

                string[] checkedServices = model.CheckedCarrierServices;
                // cnt counts every checked entry, including names for which GetServiceId returns
                // no id. For example, checking services with ids A and B stores ", A,, B,".
                // Checking nothing, or posting a null array, stores ", ,". If the only checked
                // names have no id, cnt is above zero and an empty string is stored.
                int cnt = 0;
                var carrierServicesOffered = new StringBuilder();
                 {//Carrier Services Offered
                    if (checkedServices != null)
                    {
                        foreach (string service in checkedServices)
                        {
                            cnt++;
                            string serviceId = DHLServices.GetServiceId(service);
                            if (string.IsNullOrEmpty(serviceId))
                                continue;
                            carrierServicesOffered.AppendFormat(", {0},", serviceId);
                        }
                    }

                    if (cnt == 0)
                        _DHLSettings.CarrierServicesOffered = ", ,";
                    else
                        _DHLSettings.CarrierServicesOffered = carrierServicesOffered.ToString();
                }
                // This save comes after CarrierServicesOffered is set, so the service string is
                // stored along with the other DHL fields.
                _settingService.SaveSetting(_DHLSettings);

                // Registration status is refreshed only after a successful save, so the GET call
                // below can show the updated status and messages.
                _testDataPlugin.RefreshRegister();
                SuccessNotification(_localizationService.GetResource("Admin.Plugins.Saved"));
            }
            // Reuses the GET action, so the permission check runs again and the whole model is
            // rebuilt from settings.
            return Configure();
        }

        /// <summary>
        /// Empties the log through the logger, then redirects back to the settings page.
        /// </summary>
        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageShippingSettings))
                return AccessDeniedView();

            _zendatraLogger.ClearLogFile();
            return RedirectToAction("Configure", "ShippingDHLSettings", new { area = AreaNames.Admin });

        }

        public IActionResult GetLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageShippingSettings))
                return AccessDeniedView();

            var fileName = _zendatraLogger.GetLogFilePath();
            // When no log file exists at the logger's path, the user is sent back to the settings
            // page instead of getting an empty download.
            if (System.IO.File.Exists(fileName))
            {
                // The whole file is read into memory and returned as plain text under its own file
                // name.
                byte[] bytes = System.IO.File.ReadAllBytes(fileName);
                return File(bytes, "text/plain", Path.GetFileName(fileName));
            }
            return RedirectToAction("Configure", "ShippingDHLSettings", new { area = AreaNames.Admin });
        }


        #endregion
    }
}
