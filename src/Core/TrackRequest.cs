namespace MelveVo.Plugin.Shipping.DHL.Core
{
    /// <summary>
    /// Tracking request by licence plate
    /// </summary>
    public static class TrackRequest
    {
        /// <summary>
        /// Request; {0} message time, {1} message reference, {2} SiteID, {3} Password, {4} the number element
        /// </summary>
        public const string REQUEST_XML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            + "<req:KnownTrackingRequest xmlns:req=\"http://www.dhl.com\">"
            + "<Request><ServiceHeader><MessageTime>{0}</MessageTime><MessageReference>{1}</MessageReference>"
            + "<SiteID>{2}</SiteID><Password>{3}</Password></ServiceHeader></Request>"
            + "<LanguageCode>en</LanguageCode>{4}<LevelOfDetails>ALL_CHECK_POINTS</LevelOfDetails>"
            + "</req:KnownTrackingRequest>";

        /// <summary>
        /// Number element of a licence plate; {0} the number
        /// </summary>
        public const string TrackXMLRequest = "<LPNumber>{0}</LPNumber>";
    }

    /// <summary>
    /// Tracking request by 10-character AWB number
    /// </summary>
    public static class TrackRequest10
    {
        /// <summary>
        /// Number element of an AWB number; {0} the number
        /// </summary>
        public const string TrackXMLRequest = "<AWBNumber>{0}</AWBNumber>";
    }
}
