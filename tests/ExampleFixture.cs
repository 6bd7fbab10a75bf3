using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using DHLGateway;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Shipping.DHL.Tests
{
    /// <summary>
    /// The example host as the tests' one nopCommerce, and the gateway stand-in on a free port of 127.0.0.1
    /// </summary>
    public class ExampleFixture : IDisposable
    {
        public ExampleFixture()
        {
            // Port 0 makes the server take any free port; the real address is known only after
            // Start.
            Gateway = GatewayProgram.Build(new[] { "--urls", "http://127.0.0.1:0", "--SiteID", "site", "--Password", "secret" });
            Gateway.Start();
            // Read after Start so the bound port, not 0, is in the URL; the slash is appended to
            // the address the gateway reports.
            GatewayUrl = Gateway.Urls.First() + "/";
            Factory = new WebApplicationFactory<Program>();
            Client = Factory.CreateClient();
        }

        public WebApplication Gateway { get; }
        public string GatewayUrl { get; }
        public WebApplicationFactory<Program> Factory { get; }
        public HttpClient Client { get; }
        public ISettingService Settings => Factory.Services.GetRequiredService<ISettingService>();

        public void Post(string path, params string[] form)
        {
            // Each entry is "name=value" split at the first '=' only, so values may hold '='; an
            // entry with no '=' throws here. A repeated name stays a repeated field, which is how
            // several checkboxes are sent.
            var fields = form.Select(f => f.Split('=', 2)).Select(f => new KeyValuePair<string, string>(f[0], f[1]));
            // EnsureSuccessStatusCode throws on any non-2xx answer, so a failed post fails the
            // calling test.
            Client.PostAsync(path, new FormUrlEncodedContent(fields)).Result.EnsureSuccessStatusCode();
        }

        public string Get(string path)
        {
            return Client.GetStringAsync(path).Result;
        }

        /// <summary>
        /// Installs the plug-in and saves the configure page with the gateway's address and credentials
        /// </summary>
        public void Configure(params string[] form)
        {
            // Installs before saving, so the configure page works whatever state an earlier test
            // left.
            Post("/plugins/install");
            // the first value of a field is the one bound: the caller's come first
            Post("/Admin/ShippingDHLSettings/Configure", form.Concat(new[] { "Enabled=true", "GatewayUrl=" + GatewayUrl,
                "SiteId=site", "Password=secret", "AdditionalHandlingCharge=0" }).ToArray());
        }

        public JsonElement Json(string path)
        {
            return JsonDocument.Parse(Get(path)).RootElement;
        }

        public JsonElement Rates(string checkout)
        {
            var response = Client.PostAsync("/checkout/shipping-options", new StringContent(checkout, Encoding.UTF8, "application/json")).Result;
            return JsonDocument.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result).RootElement;
        }

        /// <summary>
        /// The client goes before the factory that created it; the gateway is stopped last and
        /// waited on.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            Factory.Dispose();
            Gateway.StopAsync().Wait();
        }
    }

    [CollectionDefinition("example")]
    public class ExampleCollection : ICollectionFixture<ExampleFixture>
    {
    }
}
