// The example host: does nopCommerce's part for the DHL plug-in, on the stand-in of stubs/Nop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MelveVo.Plugin.Shipping.DHL;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Shipping;
using Nop.Services.Stores;

// Hosts the DHL plug-in in a minimal ASP.NET Core app and provides nopCommerce's side of it:
// in-memory stub services, seeded countries, an origin address, measures and settings, plus a page
// for installing and uninstalling and endpoints for checkout rates and tracking. Every resolved
// DHLComputationMethod shares the one descriptor read from plugin.json, so its Installed flag
// lasts for the life of the process and is never written back to disk. EngineContext.Create and
// the seed settings must run after Build and before the first request, because the plug-in's own
// code resolves services through EngineContext and reads these settings per request.
var builder = WebApplication.CreateBuilder(args);
var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plugin.json")));
// The Ids here are the ones that addresses point at through CountryId, and checkout finds a
// country by its TwoLetterIsoCode.
var countries = new[]
{
    new Country { Id = 1, TwoLetterIsoCode = "DE" },
    new Country { Id = 2, TwoLetterIsoCode = "US" },
    new Country { Id = 3, TwoLetterIsoCode = "GB" }
};

var services = builder.Services;
services.AddHttpContextAccessor();
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<ILogger, ConsoleLogger>();
services.AddSingleton<IPermissionService, PermissionService>();
services.AddSingleton<IWebHelper, WebHelper>();
services.AddSingleton<IStoreService>(new StoreService(new[] { new Store { Url = "http://localhost/" } }));
services.AddSingleton<ICountryService>(new CountryService(countries));
services.AddSingleton<IAddressService>(new AddressService(new[]
{
    new Address { Id = 1, CountryId = 1, Country = countries[0], City = "Bonn", ZipPostalCode = "53113" }
}));
var weights = new[]
{
    new MeasureWeight { Id = 1, SystemKeyword = "kg", Ratio = 1m },
    new MeasureWeight { Id = 2, SystemKeyword = "lb", Ratio = 2.20462m },
    new MeasureWeight { Id = 3, SystemKeyword = "grams", Ratio = 1000m }
};
var dimensions = new[]
{
    new MeasureDimension { Id = 1, SystemKeyword = "cm", Ratio = 1m },
    new MeasureDimension { Id = 2, SystemKeyword = "inches", Ratio = 0.393701m },
    new MeasureDimension { Id = 3, SystemKeyword = "millimeters", Ratio = 10m }
};
// These are scoped, so each request loads a fresh copy from the singleton setting service and sees
// any values saved after startup.
services.AddScoped(sp => sp.GetRequiredService<ISettingService>().LoadSetting<DHLSettings>());
services.AddScoped(sp => sp.GetRequiredService<ISettingService>().LoadSetting<ShippingSettings>());
services.AddScoped(sp => sp.GetRequiredService<ISettingService>().LoadSetting<MeasureSettings>());
services.AddScoped<IMeasureService>(sp => new MeasureService(weights, dimensions, sp.GetRequiredService<MeasureSettings>()));
// ShippingService is scoped because it takes the scoped ShippingSettings and the method
// registration below.
services.AddScoped<IShippingService, ShippingService>();
services.AddScoped<IShippingRateComputationMethod>(sp =>
{
    // ActivatorUtilities fills the constructor's parameters from the container. The descriptor
    // must be set because ShippingService looks methods up by PluginDescriptor.SystemName.
    var method = ActivatorUtilities.CreateInstance<DHLComputationMethod>(sp);
    method.PluginDescriptor = descriptor;
    return method;
});
new DependencyRegistrar().Register(services);
// Adding the plug-in's assembly as an application part lets MVC find its controllers.
services.AddControllersWithViews().AddApplicationPart(typeof(DHLComputationMethod).Assembly);

var app = builder.Build();
// Must run before anything calls EngineContext.Current, for example InstallLocaleResources. Inside
// a request, Resolve uses that request's scope.
EngineContext.Create(app.Services);
var settingService = app.Services.GetRequiredService<ISettingService>();
settingService.SaveSetting(new ShippingSettings { ShippingOriginAddressId = 1 });
// Makes kg and cm, the entries with ratio 1, the primary measures.
settingService.SaveSetting(new MeasureSettings { BaseWeightId = 1, BaseDimensionId = 1 });
// Without this resource, LocalizationService would return the key itself as the text.
app.Services.GetRequiredService<ILocalizationService>().AddOrUpdatePluginLocaleResource("Admin.Plugins.Saved", "The plugin has been saved.");

// Serves the plug-in's area controllers at {area}/{controller}/{action}.
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}");

// the plug-in list
app.MapGet("/", (IShippingRateComputationMethod method) => Results.Content(
    "<!DOCTYPE html><html><body><h1>Plugins</h1>"
    + $"<p>{descriptor.FriendlyName} ({descriptor.SystemName}): {(descriptor.Installed ? "installed" : "not installed")}</p>"
    + (descriptor.Installed
        ? $"<p><a href=\"{method.GetConfigurationPageUrl()}\">Configure</a></p><form method=\"post\" action=\"/plugins/uninstall\"><button>Uninstall</button></form>"
        : "<form method=\"post\" action=\"/plugins/install\"><button>Install</button></form>")
    + "</body></html>", "text/html"));
app.MapPost("/plugins/install", (IShippingRateComputationMethod method) =>
{
    // The Installed check stops a repeated post from installing twice. The redirect sends the
    // browser back to the list page.
    if (!descriptor.Installed)
        method.Install();
    return Results.Redirect("/");
});
app.MapPost("/plugins/uninstall", (IShippingRateComputationMethod method) =>
{
    if (descriptor.Installed)
        method.Uninstall();
    return Results.Redirect("/");
});

// checkout: the active method's shipping options for a destination and cart items
app.MapPost("/checkout/shipping-options", (CheckoutRequest checkout, IShippingService shippingService, ICountryService countryService,
    IAddressService addressService, ShippingSettings shippingSettings) =>
{
    var method = shippingService.LoadShippingRateComputationMethodBySystemName(descriptor.SystemName);
    // An uninstalled plug-in, or one missing from the active list, gets a response that holds one
    // error and no options.
    if (!descriptor.Installed || !shippingService.IsShippingRateComputationMethodActive(method))
    {
        var inactive = new GetShippingOptionResponse();
        inactive.AddError("No active shipping rate computation method.");
        return inactive;
    }
    // If the origin address is missing, the From fields are null because of ?.
    var origin = addressService.GetAddressById(shippingSettings.ShippingOriginAddressId);
    // The code is matched without regard to case. An unknown code leaves Country and CountryId
    // null, and the plug-in decides what to do with that.
    var country = countryService.GetAllCountries().FirstOrDefault(c => c.TwoLetterIsoCode.Equals(checkout.CountryCode, StringComparison.InvariantCultureIgnoreCase));
    return method.GetShippingOptions(new GetShippingOptionRequest
    {
        Items = checkout.Items,
        ShippingAddress = new Address { CountryId = country?.Id, Country = country, ZipPostalCode = checkout.ZipPostalCode, City = checkout.City },
        CountryFrom = origin?.Country,
        ZipPostalCodeFrom = origin?.ZipPostalCode,
        CityFrom = origin?.City
    });
});

// shipment tracking
app.MapGet("/tracking/{trackingNumber}", (string trackingNumber, IShippingRateComputationMethod method) =>
{
    // The anonymous object is returned as JSON with the fields IsMatch, Url and Events.
    var tracker = method.ShipmentTracker;
    return new
    {
        IsMatch = tracker.IsMatch(trackingNumber),
        Url = tracker.GetUrl(trackingNumber),
        Events = tracker.GetShipmentEvents(trackingNumber)
    };
});

app.Run();

/// <summary>
/// A checkout's destination and cart items
/// </summary>
public class CheckoutRequest
{
    /// <summary>
    /// A two-letter ISO code, matched without regard to case against the seeded countries.
    /// </summary>
    public string CountryCode { get; set; }
    public string ZipPostalCode { get; set; }
    public string City { get; set; }
    /// <summary>
    /// Weights and dimensions are in the primary measures, kg and cm.
    /// </summary>
    public List<GetShippingOptionRequest.PackageItem> Items { get; set; }
}
