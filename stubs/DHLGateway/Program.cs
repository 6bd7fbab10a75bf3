// Stand-in for DHL's XML gateway, a server that can't be had here: answers the quote (DCTRequest/GetQuote)
// and tracking (KnownTrackingRequest) requests that the plug-in posts, from the request and gateway-data.json.
// Start: dotnet run --project stubs/DHLGateway --urls http://127.0.0.1:5081 --SiteID site --Password secret
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DHLGateway
{
    public static class GatewayProgram
    {
        private static readonly XNamespace Dhl = "http://www.dhl.com";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The gateway on the SiteID, Password and Data (products and shipments file) of its configuration
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var siteId = app.Configuration["SiteID"] ?? throw new ArgumentException("--SiteID is required");
            var password = app.Configuration["Password"] ?? throw new ArgumentException("--Password is required");
            var data = JsonSerializer.Deserialize<GatewayData>(File.ReadAllText(
                app.Configuration["Data"] ?? Path.Combine(AppContext.BaseDirectory, "gateway-data.json")));

            app.MapPost("/{**path}", async (HttpRequest request) =>
            {
                var root = (await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted)).Root;
                var header = root.Descendants("ServiceHeader").FirstOrDefault();
                XElement answer;
                if (header?.Element("SiteID")?.Value != siteId || header?.Element("Password")?.Value != password)
                    answer = Error("Login failed: wrong SiteID or Password.");
                else if (root.Name.LocalName == "DCTRequest")
                    answer = Quote(root.Element("GetQuote"), data.Products);
                else if (root.Name.LocalName == "KnownTrackingRequest")
                    answer = Track(root, data.Shipments);
                else
                    answer = Error("Unknown request " + root.Name.LocalName + ".");
                return Results.Content(answer.ToString(), "text/xml");
            });
            return app;
        }

        private static XElement Error(string message)
        {
            return new XElement(Dhl + "ErrorResponse", new XElement("Response", new XElement("Status",
                new XElement("ActionStatus", "Error"), new XElement("Condition", new XElement("ConditionData", message)))));
        }

        private static XElement Quote(XElement quote, List<Product> products)
        {
            var from = quote?.Element("From")?.Element("CountryCode")?.Value;
            var to = quote?.Element("To")?.Element("CountryCode")?.Value;
            var details = quote?.Element("BkgDetails");
            var piece = details?.Element("Pieces")?.Element("Piece");
            string note = null;
            if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(to))
                note = "Both the From and the To country code are required.";
            else if (piece == null)
                note = "The shipment has no piece.";
            else if (details.Element("WeightUnit")?.Value is not ("KG" or "LB") || details.Element("DimensionUnit")?.Value is not ("CM" or "IN"))
                note = "Units must be KG or LB and CM or IN.";
            if (note != null)
            {
                return new XElement(Dhl + "DCTResponse", new XElement("GetQuoteResponse",
                    new XElement("Note", new XElement("Condition", new XElement("ConditionData", note)))));
            }

            // chargeable weight in kg: the greater of the real weight and the volumetric one (cm3 / 5000)
            Func<string, decimal> value = name => decimal.Parse(piece.Element(name).Value, CultureInfo.InvariantCulture);
            var weight = value("Weight") * (details.Element("WeightUnit").Value == "LB" ? 0.45359237m : 1m);
            var cm = details.Element("DimensionUnit").Value == "IN" ? 2.54m : 1m;
            var chargeable = Math.Max(weight, value("Height") * cm * value("Depth") * cm * value("Width") * cm / 5000m);

            // Charges come from the base charge plus the per-kg rate in the data file, times the
            // chargeable weight. Products are picked only by whether the two country codes match.
            // DHL's gateway prices from its own tariffs.
            return new XElement(Dhl + "DCTResponse", new XElement("GetQuoteResponse", new XElement("BkgDetails",
                products.Where(p => p.Domestic == (from == to)).Select(p => new XElement("QtdShp",
                    new XElement("ServiceID", p.Name),
                    new XElement("TotalChargeEstimate", Math.Round(p.BaseCharge + p.PerKg * chargeable, 2).ToString(CultureInfo.InvariantCulture)))))));
        }

        private static XElement Track(XElement root, List<Shipment> shipments)
        {
            var number = (root.Element("AWBNumber") ?? root.Element("LPNumber"))?.Value;
            var events = shipments.FirstOrDefault(s => s.Number == number)?.Events ?? new List<ShipmentEvent>();
            return new XElement(Dhl + "TrackingResponse", new XElement("Response", new XElement("TrackingInformation",
                events.Select(e => new XElement("Consignment",
                    new XElement("Status", new XElement("Location", e.Status)),
                    new XElement("Condition", e.Condition),
                    new XElement("TransportData", new XElement("Location", e.State + "-" + e.Country)),
                    new XElement("ArchiveTimestamp", e.Time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                    new XElement("ArchiveTimeOfDay", e.Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture)))))));
        }
    }

    public class GatewayData
    {
        public List<Product> Products { get; set; }
        public List<Shipment> Shipments { get; set; }
    }

    public class Product
    {
        public string Name { get; set; }
        public bool Domestic { get; set; }
        public decimal BaseCharge { get; set; }
        public decimal PerKg { get; set; }
    }

    public class Shipment
    {
        public string Number { get; set; }
        public List<ShipmentEvent> Events { get; set; }
    }

    public class ShipmentEvent
    {
        public string Status { get; set; }
        public string Condition { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public DateTime Time { get; set; }
    }
}
