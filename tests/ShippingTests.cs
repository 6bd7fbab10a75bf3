/*
 * Tests a shipping-rate plugin end to end through a shared example host, setting plugin settings
 * with Configure and then posting checkout JSON to Rates or calling tracking and admin log URLs.
 * Rate prices and tracking events come from the gateway data the fixture serves, except in the
 * UTF-8 test, which points GatewayUrl at its own short-lived server. Tests that read the debug log
 * clear it first, so the log holds only their own request. The unit test changes the store measure
 * settings and restores them in a finally block.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Nop.Core.Domain.Directory;
using Xunit;

namespace MelveVo.Plugin.Shipping.DHL.Tests
{
    /// <summary>
    /// Checkout rates, tracking and the debug log, through the example host and the gateway stand-in
    /// </summary>
    [Collection("example")]
    public class ShippingTests
    {
        /// <summary>
        /// Two identical parcels of 2.2 kg and 30 x 20 x 10 cm, which the rate test treats as 4.4
        /// kg and 30 x 20 x 20 cm.
        /// </summary>
        private const string Cart = "\"items\":[{\"weight\":2.2,\"length\":30,\"width\":20,\"height\":10,\"quantity\":2}]";
        /// <summary>
        /// This fixture is shared through the "example" collection, so every test reconfigures it
        /// before use.
        /// </summary>
        private readonly ExampleFixture _example;

        public ShippingTests(ExampleFixture example)
        {
            _example = example;
        }

        [Fact]
        public void Rates_OfferedServicesOnlyWithHandlingChargeCheapestFirst()
        {
            _example.Configure("AdditionalHandlingCharge=2.5", "CheckedCarrierServices=EXPRESS WORLDWIDE",
                "CheckedCarrierServices=ECONOMY SELECT", "CheckedCarrierServices=DOMESTIC EXPRESS");

            // 4.4 kg, 30 x 20 x 20 cm: 5 kg charged; gateway-data.json: 29.90 + 6.40 x 5, 42.50 + 9.80 x 5
            var options = _example.Rates("{\"countryCode\":\"US\",\"city\":\"New York\"," + Cart + "}").GetProperty("shippingOptions");
            // Handling charge 2.5 is added to each gateway rate: 29.90 + 32.00 + 2.5 = 64.40 and
            // 42.50 + 49.00 + 2.5 = 94.00, listed cheapest first; DOMESTIC EXPRESS is checked but
            // not offered to the US.
            Assert.Equal(new[] { "DHL ECONOMY SELECT:64.40", "DHL EXPRESS WORLDWIDE:94.00" },
                options.EnumerateArray().Select(o => o.GetProperty("name").GetString() + ":" + o.GetProperty("rate").GetDecimal().ToString("0.00")));

            // For DE only the domestic service comes back, although three services are checked.
            options = _example.Rates("{\"countryCode\":\"DE\"," + Cart + "}").GetProperty("shippingOptions");
            Assert.Equal("DHL DOMESTIC EXPRESS", Assert.Single(options.EnumerateArray()).GetProperty("name").GetString());
        }

        [Fact]
        public async Task Rates_AddressReachesTheGatewayAsUtf8()
        {
            byte[] received = null;
            // Port 0 lets the OS choose a free port, and Urls.First() after StartAsync gives the
            // address that was bound.
            var gateway = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:0" }).Build();
            gateway.MapPost("/", async (HttpRequest request) =>
            {
                var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                received = body.ToArray();
                // The reply carries no rates; the test only inspects the bytes the plugin sent.
                return Results.Content("<Empty/>", "text/xml");
            });
            await gateway.StartAsync();
            try
            {
                _example.Configure("GatewayUrl=" + gateway.Urls.First() + "/");
                _example.Rates("{\"countryCode\":\"US\",\"city\":\"Zürich\"," + Cart + "}");
            }
            finally
            {
                await gateway.StopAsync();
            }
            // Decoding the raw body as UTF-8 fails to produce "Zürich" if the request was written
            // in another encoding.
            Assert.Contains("<City>Zürich</City>", Encoding.UTF8.GetString(received));
        }

        /// <summary>
        /// Covers two checks inside the plugin, no items and an unknown country, and one error
        /// reported by the gateway for a wrong password.
        /// </summary>
        [Theory]
        [InlineData("{\"countryCode\":\"US\"}", "secret", "No shipment items.")]
        [InlineData("{\"countryCode\":\"XX\"," + Cart + "}", "secret", "Shipping country is not set.")]
        [InlineData("{\"countryCode\":\"US\"," + Cart + "}", "wrong", "Login failed: wrong SiteID or Password.")]
        public void Rates_ErrorsOfThePluginAndOfTheGateway(string checkout, string password, string error)
        {
            _example.Configure("CheckedCarrierServices=EXPRESS WORLDWIDE", "Password=" + password);
            var response = _example.Rates(checkout);
            Assert.Equal(error, Assert.Single(response.GetProperty("errors").EnumerateArray()).GetString());
            // Whatever the error, no shipping options are returned.
            Assert.Empty(response.GetProperty("shippingOptions").EnumerateArray());
        }

        [Fact]
        public void Tracking_EventsOfKnownNumbersNoneForUnknown()
        {
            _example.Configure();
            var awb = _example.Json("/tracking/1234567890");
            Assert.True(awb.GetProperty("isMatch").GetBoolean());
            Assert.Equal("https://www.dhl.com/en/express/tracking.html?AWB=1234567890&brand=DHL", awb.GetProperty("url").GetString());
            var first = awb.GetProperty("events")[0];
            Assert.Equal(3, awb.GetProperty("events").GetArrayLength());
            // Each JsonElement is joined through its string form, which is the raw value of these
            // string properties.
            Assert.Equal("Shipment picked up PU|BONN|DE|2026-12-01T09:15:00", string.Join("|", first.GetProperty("eventName"),
                first.GetProperty("location"), first.GetProperty("countryCode"), first.GetProperty("date")));

            // A tracking number with letters and 20 characters also matches.
            var plate = _example.Json("/tracking/JD014600003856390005");
            Assert.Equal("LONDON", Assert.Single(plate.GetProperty("events").EnumerateArray()).GetProperty("location").GetString());
            // An unknown number gives an empty event list.
            Assert.Empty(_example.Json("/tracking/9999999999").GetProperty("events").EnumerateArray());
        }

        [Fact]
        public void DebugLog_WrittenDownloadedAndCleared()
        {
            _example.Configure("showDebugInfo=true", "CheckedCarrierServices=EXPRESS WORLDWIDE");
            _example.Get("/Admin/ShippingDHLSettings/ClearLogFile");
            _example.Rates("{\"countryCode\":\"US\"," + Cart + "}");

            var log = _example.Get("/Admin/ShippingDHLSettings/GetLogFile");
            Assert.Contains("<SiteID>site</SiteID>", log);
            // The site ID is logged as is, while the password is masked.
            Assert.Contains("<Password>*****</Password>", log);
            // The logged rate is 42.50 + 9.80 x 5 = 91.50, with no handling charge added here.
            Assert.Contains("Name: DHL EXPRESS WORLDWIDE, Rate: 91.50", log);

            _example.Get("/Admin/ShippingDHLSettings/ClearLogFile");
            Assert.Equal("", _example.Get("/Admin/ShippingDHLSettings/GetLogFile"));
        }

        [Theory]
        [InlineData(3, 1, 2500, 10, "KG", "CM", 3, 10)]      // grams: the quote falls back to kg
        [InlineData(2, 1, 3, 10, "LB", "IN", 3, 4)]          // LB goes with IN: 10 cm = 3.94 in
        [InlineData(1, 2, 1, 10, "KG", "CM", 1, 26)]         // KG goes with CM: 10 in = 25.4 cm
        [InlineData(1, 3, 1, 250, "KG", "CM", 1, 25)]        // millimetres become centimetres
        [InlineData(1, 1, 0.2, 0.5, "KG", "CM", 1, 1)]       // nothing below 1
        public void Quote_UnitRules(int weightId, int dimensionId, decimal weight, decimal size, string weightUnit,
            string dimensionUnit, int requestWeight, int requestSize)
        {
            _example.Configure("showDebugInfo=true");
            _example.Get("/Admin/ShippingDHLSettings/ClearLogFile");
            // BaseWeightId and BaseDimensionId set the store units that the quote must convert
            // from.
            _example.Settings.SaveSetting(new MeasureSettings { BaseWeightId = weightId, BaseDimensionId = dimensionId });
            try
            {
                _example.Rates("{\"countryCode\":\"US\",\"items\":[{\"weight\":" + weight + ",\"length\":" + size
                    + ",\"width\":" + size + ",\"height\":" + size + ",\"quantity\":1}]}");
            }
            finally
            {
                // Restoring ids 1 and 1 even when Rates throws keeps the other tests in the
                // collection on kilograms and centimetres.
                _example.Settings.SaveSetting(new MeasureSettings { BaseWeightId = 1, BaseDimensionId = 1 });
            }

            var log = _example.Get("/Admin/ShippingDHLSettings/GetLogFile");
            Assert.Contains("<WeightUnit>" + weightUnit + "</WeightUnit>", log);
            Assert.Contains("<DimensionUnit>" + dimensionUnit + "</DimensionUnit>", log);
            Assert.Contains("<Weight>" + requestWeight + "</Weight>", log);
            // Rounded sizes fit rounding up: 2500 g = 2.5 kg becomes 3, 3.94 in becomes 4, 25.4 cm
            // becomes 26.
            Assert.Contains("<Height>" + requestSize + "</Height>", log);
            Assert.Contains("<Depth>" + requestSize + "</Depth>", log);
        }
    }
}
