/*
 * Talks to the DHL XML gateway for two jobs: rate quotes for a cart and tracking events for a
 * shipment. Both public methods build an XML request body as text and pass it to SubmitRequest.
 * SubmitRequest POSTs the body to the configured gateway URL and parses the reply into an
 * XDocument, or returns null on any failure. Small LINQ to XML helpers then turn reply nodes into
 * ShipmentStatusEvent or ShippingOption objects. Rate quoting first maps the store's base weight
 * and dimension measures onto a KG/CM or LB/IN pair, converts and rounds the package size, and
 * keeps only the quoted services selected in the settings. Debug text goes to a separate file
 * logger only when the debug flag was on at construction, while failures also go to the store's
 * error log.
 */
using MelveVo.Plugin.Shipping.DHL.Logger;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Shipping;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace MelveVo.Plugin.Shipping.DHL.Core
{
    /// <summary>
    /// DHL web service client
    /// </summary>
    public class DHLWebServiceClient
    {
        #region Fields

        private readonly ILogger _logger;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// Supplies the gateway URL, site id, password, optional payment account number, selected
        /// services and handling charge, read each time a request is built.
        /// </summary>
        private readonly DHLSettings _dhlSettings;
        private readonly IShippingService _shippingService;
        private readonly IMeasureService _measureService;
        private readonly MeasureSettings _measureSettings;
        /// <summary>
        /// Copied once from showDebugInfo in the constructor, so this instance keeps the value it
        /// was built with even if the setting changes later.
        /// </summary>
        private readonly bool _debugEnabled;
        /// <summary>
        /// Receives text only through LogDebugInfoToFile, and only while debug is on.
        /// </summary>
        private readonly ZENDATRALogger _zendatraLogger;
        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="localizationService">Localization service</param>
        /// <param name="dhlSettings">DHL settings</param>
        /// <param name="shippingService">Shipping service</param>
        /// <param name="measurementService">Measurement service</param>
        /// <param name="measurementSettings">Measurement settings</param>
        /// <param name="zendatraLogger">ZENDATRALogger logger</param>
        public DHLWebServiceClient(ILogger logger, ILocalizationService localizationService,
            DHLSettings dhlSettings, IShippingService shippingService, IMeasureService measurementService,
            MeasureSettings measurementSettings, ZENDATRALogger zendatraLogger)
        {
            this._logger = logger;
            this._localizationService = localizationService;
            this._dhlSettings = dhlSettings;
            this._shippingService = shippingService;
            this._measureService = measurementService;
            this._measureSettings = measurementSettings;
            this._debugEnabled = dhlSettings.showDebugInfo;
            this._zendatraLogger = zendatraLogger;
        }

        /// <summary>
        /// Ctor; the other services come from the engine
        /// </summary>
        /// <param name="logger">Logger</param>
        /// <param name="localizationService">Localization service</param>
        /// <param name="dhlSettings">DHL settings</param>
        public DHLWebServiceClient(ILogger logger, ILocalizationService localizationService, DHLSettings dhlSettings)
            : this(logger, localizationService, dhlSettings, EngineContext.Current.Resolve<IShippingService>(),
                EngineContext.Current.Resolve<IMeasureService>(), EngineContext.Current.Resolve<MeasureSettings>(),
                EngineContext.Current.Resolve<ZENDATRALogger>())
        {
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Log debug info
        /// </summary>
        /// <param name="message">Message</param>
        private void LogDebugInfoToFile(string message)
        {
            //debug
            if (_debugEnabled)
            {
                // Callers that also test _debugEnabled before calling here skip only the work of
                // building the message string.
                _zendatraLogger.LogMessage(message);
            }
        }
        /// <summary>
        /// Ceiling the value
        /// </summary>
        /// <param name="d">value</param>
        /// <returns>the ceiling value of d</returns>
        private int Ceiling(decimal d)
        {
            // Rounds up before converting, so 2.1 becomes 3 and -0.5 becomes 0; Convert.ToInt32
            // throws OverflowException for results outside the int range.
            return Convert.ToInt32(Math.Ceiling(d));
        }

        private Uri CreateURI(string url, NameValueCollection queryParameters)
        {
            // Builds key=value pairs joined by '&', with each value URL-encoded but keys left as
            // they are. An empty collection, as SubmitRequest passes, gives an empty query, and
            // assigning Query on the UriBuilder replaces any query already in the URL.
            string query = string.Join("&", queryParameters.AllKeys.Select(p => p + "=" + WebUtility.UrlEncode(queryParameters[p])));
            Uri uri = new UriBuilder(url) { Query = query }.Uri;
            return uri;
        }

        private XDocument ParseXml(Stream input)
        {
            // With default reader settings, a DTD in the response makes the reader throw, and
            // SubmitRequest's catch turns that into a null result.
            XmlReaderSettings settings = new XmlReaderSettings();

            return XDocument.Load(XmlReader.Create(input, settings));
        }

        private XDocument SubmitRequest(string body)
        {
            if (_debugEnabled)
            {
                // The empty check is needed because String.Replace throws on an empty old value;
                // otherwise every occurrence of the password in the logged copy becomes asterisks,
                // while the body actually sent is unchanged.
                var loggedBody = string.IsNullOrEmpty(_dhlSettings.Password)
                    ? body
                    : body.Replace(_dhlSettings.Password, "*****");
                LogDebugInfoToFile(string.Format("Request body: {0}", loggedBody));
            }

            Uri uri = CreateURI(_dhlSettings.GatewayUrl,
                new NameValueCollection());

            if (_debugEnabled)
            {
                LogDebugInfoToFile(string.Format("Request url: {0}", uri.ToString()));
            }

            XDocument result = null;
            try
            {
                // The body goes out as UTF-8 text/xml in a POST; the request stream is written and
                // closed before GetResponse is called.
                HttpWebRequest httpWebrequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebrequest.ContentType = "text/xml; charset=UTF-8";
                httpWebrequest.Method = "POST";
                using (Stream stm = httpWebrequest.GetRequestStream())
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    stm.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws WebException for non-success HTTP status codes and network
                // errors; those, like XML parse errors, land in the catch below.
                using (WebResponse response = httpWebrequest.GetResponse())
                    using (Stream s = response.GetResponseStream())
                    {
                        if (s != null)
                        {
                            result = ParseXml(s);
                            if (_debugEnabled)
                            {
                                LogDebugInfoToFile(String.Format("Response body: {0}", result.ToString()));
                            }
                        }
                        else
                        {
                            if (_debugEnabled)
                            {
                                LogDebugInfoToFile("Response body: " + "null");
                            }
                            // A missing response stream returns null directly, just as a failure
                            // does.
                            return null;
                        }
                    }
            }
            catch (Exception exc)
            {
                // Every failure path yields null; callers treat null as no response and report the
                // error in their own way.
                result = null;
                if (_debugEnabled)
                {
                    LogDebugInfoToFile(String.Format("Parsing response body: {0}", exc.Message));
                }
                _logger.Error("Failed to submit data to DHL", exc, null);
            }

            return result;
        }

        /// <summary>
        /// Builds one event from a Consignment node and returns null when no event name can be
        /// formed, so the caller skips the node. The location and country come from TransportData,
        /// and the date from the archive fields.
        /// </summary>
        private ShipmentStatusEvent GetShipmentStatusEventFromXml(XElement aevent)
        {
            var status = string.Empty;
            var state = string.Empty;
            var country = string.Empty;
            DateTime? date = null;

            if (aevent.Element("Status") != null)
            {
                if (aevent.Element("Status").Element("Location") != null)
                    status = aevent.Element("Status").Element("Location").Value;
            }

            // Appended even when Status/Location was absent, so a lone Condition 'OK' gives ' OK'
            // with a leading space, which still passes the whitespace check below; with both
            // present, Location 'Arrived' and Condition 'OK' give 'Arrived OK'.
            if (aevent.Element("Condition") != null)
                status = status + " " + aevent.Element("Condition").Value;

            if (aevent.Element("TransportData") != null)
            {
                var fullLocation = aevent.Element("TransportData").Element("Location");
                if (fullLocation != null)
                {
                    var str = fullLocation.Value;
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        // Splits on '-' and drops empty pieces: 'ABC-XY' gives Location 'ABC' and
                        // CountryCode 'XY', while '-XY' gives Location 'XY' and no country; pieces
                        // after the second are ignored.
                        var split = str.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Count() > 0)
                            state = split[0];
                        if (split.Count() > 1)
                            country = split[1];
                    }
                }
            }

            // Checked after the location is parsed, so a node that carries only TransportData is
            // still dropped.
            if (string.IsNullOrWhiteSpace(status))
                return null;

            DateTime parsedDate;

            // Joins the date and time parts with a space to fit the single exact pattern below;
            // text that does not match leaves Date null instead of rejecting the event.
            var dateTime = aevent.Element("ArchiveTimestamp").Value + " " + aevent.Element("ArchiveTimeOfDay").Value;

            if (DateTime.TryParseExact(dateTime, new[] { "yyyy-MM-dd HH:mm:ss" }, null, DateTimeStyles.None, out parsedDate))
            {
                date = parsedDate;
            }

            return new ShipmentStatusEvent
            {
                EventName = status,
                Location = state,
                CountryCode = country,
                Date = date
            };
        }

        /// <summary>
        /// Maps one QtdShp quote node to an option named by its ServiceID, with TotalChargeEstimate
        /// as the rate; it returns null if either value is missing or blank.
        /// </summary>
        private ShippingOption GetShippingOptionFromXml(XElement node)
        {
            var packageType = "";
            if (node.Element("ServiceID") != null)
                packageType = node.Element("ServiceID").Value;

            var amount = "";

            if (node.Element("TotalChargeEstimate") != null)
                amount = node.Element("TotalChargeEstimate").Value;

            if (string.IsNullOrWhiteSpace(amount))
                return null;

            if (string.IsNullOrWhiteSpace(packageType))
                return null;

            // The charge is parsed with en-US rules, so '12.50' reads as 12.50 whatever the server
            // culture. A non-numeric value throws, and the caller's catch stops the loop with an
            // error.
            var shippingOption = new ShippingOption
            {
                Rate = Convert.ToDecimal(amount, new CultureInfo("en-US")),
                Name = packageType
            };

            return shippingOption;
        }

        /// <summary>
        /// An unknown base weight id throws NopException, and GetShippingOptions calls this outside
        /// its try block, so the exception reaches that method's caller.
        /// </summary>
        private MeasureWeight GetCurrentWeightType()
        {
            var currentWeightType = _measureService.GetMeasureWeightById(_measureSettings.BaseWeightId);
            if (currentWeightType == null)
            {
                throw new NopException("Unknown weight type {0}", _measureSettings.BaseWeightId);
            }
            return currentWeightType;
        }

        /// <summary>
        /// Same as the weight lookup: an unknown base dimension id throws NopException rather than
        /// adding a response error.
        /// </summary>
        private MeasureDimension GetCurrentMeasureDimension()
        {
            var currentDimensionType = _measureService.GetMeasureDimensionById(_measureSettings.BaseDimensionId);
            if (currentDimensionType == null)
            {
                throw new NopException("Unknown demensions type {0}", _measureSettings.BaseDimensionId);
            }
            return currentDimensionType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get shipment events for the passed tracking number
        /// </summary>
        /// <param name="trackingNumber">Tracking number</param>
        /// <returns>List of shipment status events</returns>
        public IList<ShipmentStatusEvent> GetShipmentEvents(string trackingNumber)
        {
            // A null or empty tracking number returns an empty list without contacting DHL.
            if (string.IsNullOrEmpty(trackingNumber))
                return new List<ShipmentStatusEvent>();

            var result = new List<ShipmentStatusEvent>();
            var trackingXml = @"";
            // Ten-character numbers use the TrackRequest10 template and all others use
            // TrackRequest; in both, the escaped number fills placeholder {0}, so XML special
            // characters in it cannot break the body.
            if (trackingNumber.Length == 10)
            {
                trackingXml = string.Format(TrackRequest10.TrackXMLRequest, SecurityElement.Escape(trackingNumber));
            }
            else
            {
                trackingXml = string.Format(TrackRequest.TrackXMLRequest, SecurityElement.Escape(trackingNumber));
            }
            // REQUEST_XML takes, in order, the message time as RFC 1123 UTC text with '+00:00'
            // appended, the fixed text 'Shipping', the site id, the password and the tracking
            // fragment.
            var strRequestBody = string.Format(TrackRequest.REQUEST_XML,
                DateTime.UtcNow.ToString("R") + "+00:00",
                "Shipping",
                _dhlSettings.SiteId,
                _dhlSettings.Password,
                trackingXml);

            var xdoc = SubmitRequest(strRequestBody);

            // Null covers both transport and parse failures; the caller still gets an empty list,
            // not an exception.
            if (xdoc == null)
            {
                if (_debugEnabled)
                {
                    LogDebugInfoToFile(string.Format("Error getting tracking info for {0}", trackingNumber));
                }
                _logger.Error("Error getting shipment events." + trackingNumber, null, null);
                return result;
            }

            try
            {
                // Only Response/TrackingInformation is read, and a reply without it yields an
                // empty list with nothing logged.
                if ((xdoc.Root.Element("Response") != null) && xdoc.Root.Element("Response").Element("TrackingInformation") != null)
                {
                    // Descendants finds Consignment nodes at any depth under TrackingInformation,
                    // in document order; nodes that produce null are skipped.
                    foreach (var aevent in xdoc.Root.Element("Response").Element("TrackingInformation").Descendants("Consignment"))
                    {
                        var ssevent = GetShipmentStatusEventFromXml(aevent);
                        if (ssevent != null)
                            result.Add(ssevent);
                    }

                    if (_debugEnabled)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine(String.Format("Shipment events for {0}:", trackingNumber));
                        foreach (var ssevent in result)
                        {
                            sb.AppendLine(String.Format("EventName: {0}, " +
                                                        "Location: {1}, " +
                                                        "CountryCode: {2}, " +
                                                        "Date: {3}",
                                ssevent.EventName,
                                ssevent.Location,
                                ssevent.CountryCode,
                                ssevent.Date
                            ));
                        }
                        LogDebugInfoToFile(sb.ToString());
                    }
                }
            }
            catch (Exception ec)
            {
                // Events gathered before an exception are kept, because result is still returned
                // below.
                if (_debugEnabled)
                {
                    LogDebugInfoToFile(string.Format("Error getting shipping options for {0}. Exception: {1}", trackingNumber, ec.Message));
                }
                _logger.Error("Error getting shipment events." + trackingNumber, ec, null);
            }

            return result;
        }

        /// <summary>
        /// Gets available shipping options
        /// </summary>
        /// <param name="getShippingOptionRequest">A request for getting shipping options</param>
        /// <returns>Represents a response of getting shipping rate options</returns>
        public GetShippingOptionResponse GetShippingOptions(GetShippingOptionRequest getShippingOptionRequest)
        {
            if (getShippingOptionRequest == null)
                throw new ArgumentNullException("getShippingOptionRequest");

            var response = new GetShippingOptionResponse();
            // Both measure lookups run first and can throw, before any response error is recorded.
            MeasureWeight weight = GetCurrentWeightType();

            MeasureDimension dimension = GetCurrentMeasureDimension();

            if (_debugEnabled)
                LogDebugInfoToFile("Primary measure dimension: " + dimension.SystemKeyword + ", primary measure weight: " + weight.SystemKeyword);

            //weight unit
            var weightUnit = "";
            // If the base weight is neither kg nor lb, a 'kg' measure is tried, then 'lb', and the
            // one found becomes the unit the total weight is converted into below. If neither
            // exists, weight is unchanged and the unit check that follows fails.
            if (!weight.SystemKeyword.Equals("kg", StringComparison.InvariantCultureIgnoreCase)
                && !weight.SystemKeyword.Equals("lb", StringComparison.InvariantCultureIgnoreCase))
            {
                MeasureWeight systemWeight = _measureService.GetMeasureWeightBySystemKeyword("kg");
                if (systemWeight == null)
                {
                    systemWeight = _measureService.GetMeasureWeightBySystemKeyword("lb");
                }
                if (systemWeight != null)
                {
                    weight = systemWeight;
                }
            }
            if (weight.SystemKeyword.Equals("kg", StringComparison.InvariantCultureIgnoreCase)
                || weight.SystemKeyword.Equals("lb", StringComparison.InvariantCultureIgnoreCase))
            {
                // Produces 'KG' or 'LB', the only weight codes placed in the request.
                weightUnit = weight.SystemKeyword.ToUpper();
            }

            // An unsupported weight unit ends the call with an error in the response and no
            // request sent.
            if (string.IsNullOrWhiteSpace(weightUnit))
            {
                var error = "DHL shipping supports only kilograms or pounds. Please add a weight measure with the system keyword 'kg' or 'lb'.";
                if (_debugEnabled)
                    LogDebugInfoToFile(error);
                _logger.Error(error, null, null);
                response.AddError(error);
                return response;
            }

            //dimension unit
            var dimensionKeywords = new[] { "cm", "centimeters", "millimeters", "inches", "in" };
            // Same fallback for size: if the base dimension keyword is not in the list, the listed
            // keywords are tried in order, and the first measure found becomes the unit the sizes
            // are converted into.
            if (!dimensionKeywords.Any(keyword => dimension.SystemKeyword.Equals(keyword, StringComparison.InvariantCultureIgnoreCase)))
            {
                MeasureDimension systemDimension = null;
                foreach (var keyword in dimensionKeywords)
                {
                    systemDimension = _measureService.GetMeasureDimensionBySystemKeyword(keyword);
                    if (systemDimension != null)
                        break;
                }
                if (systemDimension != null)
                {
                    dimension = systemDimension;
                }
            }

            var dimensionUnit = "";
            // Maps keywords to DHL codes: cm or centimeters to CM, inches or in to IN, and mm or
            // millimeters to MM; anything else leaves the code empty and ends in the error below.
            if (dimension.SystemKeyword.Equals("cm", StringComparison.InvariantCultureIgnoreCase)
                || dimension.SystemKeyword.Equals("centimeters", StringComparison.InvariantCultureIgnoreCase))
            {
                dimensionUnit = "CM";
            }
            else if (dimension.SystemKeyword.Equals("inches", StringComparison.InvariantCultureIgnoreCase)
                || dimension.SystemKeyword.Equals("in", StringComparison.InvariantCultureIgnoreCase))
            {
                dimensionUnit = "IN";
            }
            else if (dimension.SystemKeyword.Equals("mm", StringComparison.InvariantCultureIgnoreCase)
                || dimension.SystemKeyword.Equals("millimeters", StringComparison.InvariantCultureIgnoreCase))
            {
                dimensionUnit = "MM";
            }

            if (string.IsNullOrWhiteSpace(dimensionUnit))
            {
                var error = "DHL shipping supports only centimeters, millimeters or inches as dimension.";
                if (_debugEnabled)
                    LogDebugInfoToFile(error);
                _logger.Error(error, null, null);
                response.AddError(error);
                return response;
            }

            if (_debugEnabled)
                LogDebugInfoToFile("Weight unit: " + weightUnit + ", dimension unit: " + dimensionUnit);

            decimal width;
            decimal length;
            decimal height;
            // Size and weight come from the shipping service in the store's primary units, and the
            // next four calls convert them into the chosen target measures.
            _shippingService.GetDimensions(getShippingOptionRequest.Items, out width, out length, out height, true);
            var totalWeight = _shippingService.GetTotalWeight(getShippingOptionRequest, true, true);

            if (_debugEnabled)
                LogDebugInfoToFile(string.Format("Weight type {0}, dimension type {1}, width {2}, length {3}, height {4}, weight {5}",
                    weight, dimension, width, length, height, totalWeight));

            length = _measureService.ConvertFromPrimaryMeasureDimension(length, dimension);
            height = _measureService.ConvertFromPrimaryMeasureDimension(height, dimension);
            width = _measureService.ConvertFromPrimaryMeasureDimension(width, dimension);
            totalWeight = _measureService.ConvertFromPrimaryMeasureWeight(totalWeight, weight);

            if (_debugEnabled)
                LogDebugInfoToFile(string.Format("Weight unit {0}, dimension unit {1}, width {2}, length {3}, height {4}, weight {5}",
                    weightUnit, dimensionUnit, width, length, height, totalWeight));

            // MM is never sent: millimeters are divided by 10 into centimeters, so 255 mm becomes
            // 25.5 cm.
            if (dimensionUnit == "MM")
            {
                dimensionUnit = "CM";
                length /= 10;
                height /= 10;
                width /= 10;
            }

            // The pair sent is always KG with CM or LB with IN. With KG, inches are divided by
            // 0.393701, so 20 in becomes about 50.8 cm; with LB below, centimeters are multiplied
            // by 0.393701, so 50 cm becomes about 19.69 in.
            if (weightUnit == "KG" && dimensionUnit != "CM")
            {
                dimensionUnit = "CM";
                length /= 0.393701m;
                height /= 0.393701m;
                width /= 0.393701m;
            }

            if (weightUnit == "LB" && dimensionUnit != "IN")
            {
                dimensionUnit = "IN";
                length *= 0.393701m;
                height *= 0.393701m;
                width *= 0.393701m;
            }

            if (_debugEnabled)
                LogDebugInfoToFile(string.Format("Weight unit {0}, dimension unit {1}, width {2}, length {3}, height {4}, weight {5}",
                    weightUnit, dimensionUnit, width, length, height, totalWeight));

            // Each value is rounded up and then raised to at least 1, so 50.8 cm sends 51 and 0.3
            // kg sends 1.
            int requestLength = Ceiling(length);
            int requestHeight = Ceiling(height);
            int requestWidth = Ceiling(width);
            int requestWeight = Ceiling(totalWeight);
            if (requestLength < 1)
                requestLength = 1;
            if (requestHeight < 1)
                requestHeight = 1;
            if (requestWidth < 1)
                requestWidth = 1;
            if (requestWeight < 1)
                requestWeight = 1;

            if (_debugEnabled)
                LogDebugInfoToFile(string.Format("Width {0}, Length {1}, Height {2}, Weight {3}",
                    requestWidth, requestLength, requestHeight, requestWeight));

            // The quote body is assembled as text; address values are escaped with
            // SecurityElement.Escape, while settings values are written as stored.
            var strRequestBody = new StringBuilder();
            strRequestBody.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            strRequestBody.AppendLine("<p:DCTRequest xmlns:p=\"http://www.dhl.com\" xmlns:p1=\"http://www.dhl.com/datatypes\" xmlns:p2=\"http://www.dhl.com/DCTRequestdatatypes\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.dhl.com DCT-req.xsd \">");
            strRequestBody.AppendLine("<GetQuote>");
            strRequestBody.AppendLine("<Request>");
            strRequestBody.AppendLine("<ServiceHeader>");
            strRequestBody.AppendLine(string.Format("<MessageTime>{0}</MessageTime>",
                DateTime.UtcNow.ToString("R") + "+00:00"));
            // The same fixed reference value is sent with every quote.
            strRequestBody.AppendLine("<MessageReference>1234567890123456789012345678901</MessageReference>");
            strRequestBody.AppendLine(string.Format("<SiteID>{0}</SiteID>", _dhlSettings.SiteId));
            strRequestBody.AppendLine(string.Format("<Password>{0}</Password>", _dhlSettings.Password));
            strRequestBody.AppendLine("</ServiceHeader>");
            strRequestBody.AppendLine("</Request>");

            //from
            strRequestBody.AppendLine("<From>");
            // The origin country also serves as the payment country below; CountryFrom is
            // dereferenced without a check, so it must be set.
            strRequestBody.AppendLine(string.Format("<CountryCode>{0}</CountryCode>",
                getShippingOptionRequest.CountryFrom.TwoLetterIsoCode));
            if (!string.IsNullOrWhiteSpace(getShippingOptionRequest.ZipPostalCodeFrom))
            {
                strRequestBody.AppendLine(string.Format("<Postalcode>{0}</Postalcode>",
                    SecurityElement.Escape(getShippingOptionRequest.ZipPostalCodeFrom)));
            }
            if (!string.IsNullOrWhiteSpace(getShippingOptionRequest.CityFrom))
            {
                strRequestBody.AppendLine(string.Format("<City>{0}</City>",
                    SecurityElement.Escape(getShippingOptionRequest.CityFrom)));
            }
            strRequestBody.AppendLine("</From>");

            //details
            strRequestBody.AppendLine("<BkgDetails>");
            strRequestBody.AppendLine(string.Format("<PaymentCountryCode>{0}</PaymentCountryCode>",
                getShippingOptionRequest.CountryFrom.TwoLetterIsoCode));
            strRequestBody.AppendLine(string.Format("<Date>{0}</Date>", DateTime.UtcNow.ToString("yyyy-MM-dd")));
            // The ready time is the current UTC hour and minute as an ISO 8601 duration without
            // zero padding, so 14:05 gives PT14H5M.
            strRequestBody.AppendLine(string.Format("<ReadyTime>PT{0}H{1}M</ReadyTime>", DateTime.UtcNow.Hour, DateTime.UtcNow.Minute));
            strRequestBody.AppendLine(string.Format("<DimensionUnit>{0}</DimensionUnit>", dimensionUnit));
            strRequestBody.AppendLine(string.Format("<WeightUnit>{0}</WeightUnit>", weightUnit));
            strRequestBody.AppendLine("<Pieces>");
            strRequestBody.AppendLine("<Piece>");
            // All items go out as one piece carrying the combined size and weight computed above.
            strRequestBody.AppendLine("<PieceID>1</PieceID>");
            strRequestBody.AppendLine(string.Format("<Height>{0}</Height>", requestHeight));
            strRequestBody.AppendLine(string.Format("<Depth>{0}</Depth>", requestLength));
            strRequestBody.AppendLine(string.Format("<Width>{0}</Width>", requestWidth));
            strRequestBody.AppendLine(string.Format("<Weight>{0}</Weight>", requestWeight));
            strRequestBody.AppendLine("</Piece>");
            strRequestBody.AppendLine("</Pieces>");
            // The account element is written only when an account number is configured.
            if (!string.IsNullOrWhiteSpace(_dhlSettings.PaymentAccountNumber))
            {
                strRequestBody.AppendLine(string.Format("<PaymentAccountNumber>{0}</PaymentAccountNumber>",
                    _dhlSettings.PaymentAccountNumber));
            }
            // A shipment is dutiable unless the origin and destination country ids match, so
            // domestic shipments send N.
            var isDutiable = true;
            if (getShippingOptionRequest.CountryFrom.Id == getShippingOptionRequest.ShippingAddress.CountryId)
                isDutiable = false;
            strRequestBody.AppendLine(string.Format("<IsDutiable>{0}</IsDutiable>", isDutiable ? "Y" : "N"));
            strRequestBody.AppendLine("<NetworkTypeCode>AL</NetworkTypeCode>");
            strRequestBody.AppendLine("</BkgDetails>");

            //to
            strRequestBody.AppendLine("<To>");
            // ShippingAddress and its Country are read without checks, so both must be present.
            strRequestBody.AppendLine(string.Format("<CountryCode>{0}</CountryCode>",
                getShippingOptionRequest.ShippingAddress.Country.TwoLetterIsoCode));
            if (!string.IsNullOrWhiteSpace(getShippingOptionRequest.ShippingAddress.ZipPostalCode))
            {
                strRequestBody.AppendLine(string.Format("<Postalcode>{0}</Postalcode>",
                    SecurityElement.Escape(getShippingOptionRequest.ShippingAddress.ZipPostalCode)));
            }
            if (!string.IsNullOrWhiteSpace(getShippingOptionRequest.ShippingAddress.City))
            {
                strRequestBody.AppendLine(string.Format("<City>{0}</City>",
                    SecurityElement.Escape(getShippingOptionRequest.ShippingAddress.City)));
            }
            strRequestBody.AppendLine("</To>");
            strRequestBody.AppendLine("</GetQuote>");
            strRequestBody.AppendLine("</p:DCTRequest>");

            // Sent through the same SubmitRequest as tracking; null means nothing usable came
            // back.
            var xdoc = SubmitRequest(strRequestBody.ToString());
            if (xdoc == null)
            {
                if (_debugEnabled)
                    LogDebugInfoToFile("No response received.");
                _logger.Error("No response received from DHL service.", null, null);
                response.AddError("No response received from DHL service.");
                return response;
            }

            // Selected services are found by searching the settings text for ', id,', so each id
            // must be preceded by a comma and space and followed by a comma; for example ', A, B,'
            // selects the services whose ids are A and B. Matches are stored as lower-case service
            // names for the comparison below.
            var carrierServicesOffered = _dhlSettings.CarrierServicesOffered;
            List<string> carrierServicesList = new List<string>();
            if (!string.IsNullOrEmpty(carrierServicesOffered))
            {
                foreach (var service in DHLServices.Services)
                {
                    var serviceId = DHLServices.GetServiceId(service);
                    if (!string.IsNullOrEmpty(serviceId) && carrierServicesOffered.Contains(", " + serviceId + ","))
                        carrierServicesList.Add(service.ToLower());
                }
            }

            try
            {
                // A reply without GetQuoteResponse is a gateway-level error whose text comes from
                // Response/Status/Condition/ConditionData, or a default message when that path is
                // empty.
                if ((xdoc.Root.Element("GetQuoteResponse") == null))
                {
                    var error = (xdoc.Root.Element("Response")?.Element("Status")?.Element("Condition")?.Element("ConditionData")?.Value);
                    if (string.IsNullOrWhiteSpace(error))
                    {
                        error = "No response received from DHL service.";
                    }
                    if (_debugEnabled)
                        LogDebugInfoToFile(String.Format("Error getting shipping options. {0}", error));
                    response.AddError(error);
                    return response;
                }
                else if ((xdoc.Root.Element("GetQuoteResponse").Element("BkgDetails") == null))
                {
                    // A quote response without BkgDetails carries its reason in
                    // Note/Condition/ConditionData; if that is absent, the error reads only 'DHL:
                    // '.
                    var error = xdoc.Root.Element("GetQuoteResponse").Element("Note")?.Element("Condition")?.Element("ConditionData")?.Value;
                    if (_debugEnabled)
                        LogDebugInfoToFile(String.Format("Error getting shipping options. {0}", error));
                    response.AddError(string.Format("DHL: {0}", error));
                    return response;
                }
                else
                {
                    // Each QtdShp found anywhere under BkgDetails is one quoted service.
                    foreach (var node in xdoc.Root.Element("GetQuoteResponse").Element("BkgDetails").Descendants("QtdShp"))
                    {
                        var shippingOption = GetShippingOptionFromXml(node);
                        if (shippingOption == null)
                            continue;

                        // With no services selected in the settings, every quote is skipped and
                        // the response comes back empty with no error.
                        if (carrierServicesList.Count() == 0)
                            continue;

                        // Names are compared in lower case against the selected list; kept names
                        // gain a 'DHL ' prefix unless they already start with 'dhl' in any case.
                        if (!carrierServicesList.Contains(shippingOption.Name.ToLower()))
                            continue;
                        else if (!shippingOption.Name.ToLower().StartsWith("dhl"))
                            shippingOption.Name = "DHL " + shippingOption.Name;

                        // The handling charge is added to each kept option, so a 40.00 quote with
                        // a charge of 5 gives 45.00.
                        shippingOption.Rate += _dhlSettings.AdditionalHandlingCharge;
                        response.ShippingOptions.Add(shippingOption);
                    }
                    if (_debugEnabled)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Shipping options:");
                        foreach (var so in response.ShippingOptions)
                        {
                            sb.AppendLine(String.Format("Name: {0}, Rate: {1}",
                                so.Name,
                                so.Rate
                            ));
                        }
                        LogDebugInfoToFile(sb.ToString());
                    }
                }
            }
            catch (Exception ec)
            {
                // Options added before the exception stay in the response along with the error.
                if (_debugEnabled)
                {
                    LogDebugInfoToFile(String.Format("Error getting shipping options. {0}", ec.Message));
                }
                response.AddError("Error getting shipping options. " + ec.Message);
            }

            // The final list is sorted cheapest first, and OrderBy keeps options with equal rates
            // in their original order.
            if (response.ShippingOptions.Any())
            {
                response.ShippingOptions = response.ShippingOptions.OrderBy(s => s.Rate).ToList();
            }
            return response;
        }
        #endregion
    }
}
