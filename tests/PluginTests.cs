/*
 * Drives install, uninstall, the configure page and the licence check through the shared example
 * host, asserting on stored settings, locale resources and the rendered HTML. Tests share one
 * fixture and so one settings store. Each test therefore installs or configures first instead of
 * relying on what another test left, and the install test uninstalls first for a known start.
 */
using System.Linq;
using MelveVo.Plugin.Shipping.DHL.Logger;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Shipping;
using Nop.Services.Localization;
using Xunit;

namespace MelveVo.Plugin.Shipping.DHL.Tests
{
    /// <summary>
    /// Install, uninstall, the configure page and the licence check, through the example host
    /// </summary>
    [Collection("example")]
    public class PluginTests
    {
        /// <summary>
        /// After uninstall, GetResource on this key gives back the key itself, and that is how the
        /// test sees that the resource was deleted.
        /// </summary>
        private const string GatewayLabel = "Admin.MelveVo.Plugin.Shipping.DHL.GatewayUrl";
        private readonly ExampleFixture _example;

        public PluginTests(ExampleFixture example)
        {
            _example = example;
        }

        [Fact]
        public void InstallSavesDefaultsAndResources_UninstallRemovesThemAndTheActiveMethod()
        {
            var localization = _example.Factory.Services.GetRequiredService<ILocalizationService>();
            // Uninstalling first makes the install below start without the plug-in, whatever an
            // earlier test in the collection did.
            _example.Post("/plugins/uninstall");
            _example.Post("/plugins/install");
            Assert.Equal(DHLDefaults.GatewayUrlPRD, _example.Settings.GetSettingByKey<string>("DHLSettings.GatewayUrl"));
            Assert.Equal("Gateway URL", localization.GetResource(GatewayLabel));
            // Configure saves Enabled=true, and after that the plug-in's system name must be among
            // the active rate methods.
            _example.Configure();
            Assert.Contains(PluginLog.SystemName, _example.Settings.LoadSetting<ShippingSettings>().ActiveShippingRateComputationMethodSystemNames);

            _example.Post("/plugins/uninstall");
            Assert.Null(_example.Settings.GetSettingByKey<string>("DHLSettings.GatewayUrl"));
            Assert.Equal(GatewayLabel, localization.GetResource(GatewayLabel));
            // Uninstall must take the plug-in out of the active methods as well, not only delete
            // its own settings.
            Assert.Empty(_example.Settings.LoadSetting<ShippingSettings>().ActiveShippingRateComputationMethodSystemNames);
        }

        [Fact]
        public void ConfigurePage_ShowsInstalledLabelsAndNotRegistered()
        {
            _example.Post("/plugins/install");
            var home = _example.Get("/");
            // The link is absolute, built on localhost, the host of the test client.
            Assert.Contains("href=\"http://localhost/Admin/ShippingDHLSettings/Configure\"", home);

            var page = _example.Get("/Admin/ShippingDHLSettings/Configure");
            Assert.Contains("<label for=\"GatewayUrl\">Gateway URL</label>", page);
            Assert.Contains("<option value=\"production-gateway-url\">", page);
            Assert.Contains("This store is not registered.", page);
        }

        [Fact]
        public void Save_IsShownByTheNextGet()
        {
            _example.Configure("SiteId=my-site", "CheckedCarrierServices=EXPRESS 9:00", "CheckedCarrierServices=DOMESTIC EXPRESS");
            // Each checked service name is stored as its code from the product table, written as
            // ", code,": EXPRESS 9:00 gives ", K," and DOMESTIC EXPRESS gives ", N,", joined as ",
            // K,, N,".
            Assert.Equal(", K,, N,", _example.Settings.GetSettingByKey<string>("DHLSettings.CarrierServicesOffered"));

            var page = _example.Get("/Admin/ShippingDHLSettings/Configure");
            Assert.Contains("value=\"my-site\"", page);
            Assert.Matches("<input checked=\"checked\"[^>]* id=\"Enabled\"", page);
            Assert.Contains("value=\"EXPRESS 9:00\" checked=\"checked\"", page);
            Assert.Contains("value=\"DOMESTIC EXPRESS\" checked=\"checked\"", page);
            // A service that was not checked is rendered with no checked attribute.
            Assert.Contains("value=\"EXPRESS WORLDWIDE\" />", page);
        }

        /// <summary>
        /// In the first key the eight characters after "MV" are letters, and in the second they are
        /// digits; the two cases expect different messages.
        /// </summary>
        [Theory]
        [InlineData("MVaabbccccST0123456789", "This store is not registered.")]
        [InlineData("MV37336152ST0123456789", "The serial number has expired.")]
        public void LicenceCheck_RefusesMalformedAndExpiredKeys(string serialNumber, string message)
        {
            _example.Configure("SerialNumber=" + serialNumber);
            var page = _example.Get("/Admin/ShippingDHLSettings/Configure");
            Assert.Contains(message, page);
            // Both keys leave the store unregistered. The store URL is shown as localhost, the
            // host of the test client.
            Assert.Contains("<td>Registered</td><td>No</td>", page);
            Assert.Contains("Store URL</label></td><td>localhost</td>", page);
        }
    }
}
