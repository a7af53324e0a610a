/*
 * Renders a server control that fetches current conditions and a multi-day forecast as XML from a
 * remote weather service and writes them as skinned HTML tables. It also renders a unit switch, a
 * location search box and a list of search result links. OnInit builds the child controls, OnLoad
 * reads the chosen units back from the radio list, and OnPreRender registers the embedded
 * stylesheet. RenderContents builds the request URL, loads or reuses a cached XmlDocument, and
 * hands it to GetWeather, GetForecast and GetLinks. The chosen location lives in ViewState and
 * search results live in session state, so postbacks can rebuild the result links; click handlers
 * run before rendering, so a new location shows on the same request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.ComponentModel;
using System.Web;

namespace Velrorix.Web.UI
{
    /// <summary>
    /// The designer replaces {0} with the page's tag prefix when the control is dropped onto a
    /// page.
    /// </summary>
    [ToolboxData("<{0}:Weather runat=\"server\"></{0}:Weather>")]
    public class Weather : CompositeControl
    {
        #region Constants

        /// <summary>
        /// Separates lines in the forecast icon tooltips built by GetForecast. HtmlEncode leaves
        /// carriage returns and newlines as they are, so the breaks survive inside the title
        /// attribute.
        /// </summary>
        private const string LINE_BREAK = "\r\n";
        /// <summary>
        /// Root of the embedded image resource names. GetImgFolder appends the size and GetWeather
        /// appends ".{icon}.png", e.g. Small with icon 32 gives
        /// "Velrorix.Web.UI.Weather.Images.Small.32.png".
        /// </summary>
        private const string IMAGE_NAMESPACE = "Velrorix.Web.UI.Weather.Images";
        /// <summary>
        /// Full embedded resource name of the footer logo, which is resolved to a URL only when
        /// ShowTwcLogo is set.
        /// </summary>
        private const string TWC_LOGO = "Velrorix.Web.UI.Weather.Images.twcLogo.png";

        #endregion

        #region Private Properties

        private bool _enableCaching = true;
        private Units _units;
        private bool _showDayInForecast = true;
        private bool _showForecast = true;
        private bool _showWindChill = true;
        private bool _showWindSpeedAndDirection = true;
        private bool _showHumidity = true;
        private bool _showDewpoint = true;
        private bool _showVisibility = true;
        private bool _showChanceForPrecipitation = true;
        private bool _showBarometer = true;
        private bool _showUvIndex = true;
        private bool _showLinks = true;
        /// <summary>
        /// Matches the fallback used by the ForecastDaysToDisplay setter, so an out-of-range
        /// assignment resets to this same value.
        /// </summary>
        private int _forecastDaysToDisplay = 4;
        private ImageSize _todayIconSize = ImageSize.ExtraLarge;
        private ImageSize _forecastIconSize = ImageSize.Small;
        private bool _showTwcLogo = true;
        private bool _enableEmbeddedSkins = true;
        private WeatherSkin _embeddedSkin = WeatherSkin.Blue;
        /// <summary>
        /// The child controls below are created in InitializeControls. RenderContents renders them
        /// by hand after the weather block rather than through base rendering.
        /// </summary>
        private TextBox txtSearch;
        private Button btnSearch;
        private RadioButtonList rblDisplayUnits;
        /// <summary>
        /// Holds only the most recently created result link, because InitializeControls reuses this
        /// field for each search result.
        /// </summary>
        private LinkButton lbLocation;
        private PlaceHolder phSearchResults;
        #endregion

        #region Public Properties

        /// <summary> 
        /// TWC License Key
        /// </summary> 
        [
            Bindable(true),
            Category("Behavior"),
            Description("TWC License Key. Visit http://www.weather.com/services/xmloap.html to register")
        ]
        public string LicenseKey { get; set; }

        /// <summary> 
        /// TWC Partner ID
        /// </summary> 
        [
            Bindable(true),
            Category("Behavior"),
            Description("TWC Partner ID. Visit http://www.weather.com/services/xmloap.html to register")
        ]
        public string PartnerId { get; set; }

        /// <summary> 
        /// Default LocationId for displaying weather
        /// </summary> 
        [
            Bindable(true),
            Category("Behavior"),
            DefaultValue("72745"),
            Description("Default LocationId for displaying weather")
        ]
        public string LocationId
        {
            // The first read stores the default in ViewState, so later reads and the saved view
            // state return the same value. For example, an unset control returns "72745".
            get
            {
                if (this.ViewState["LocationId"] == null)
                    this.ViewState["LocationId"] = "72745"; //default
                return this.ViewState["LocationId"].ToString();
            }
            set
            {
                // Set by a markup value, a single search match, or a clicked result link, and read
                // back on later postbacks through view state.
                this.ViewState["LocationId"] = value;
            }


        }

        /// <summary>
        /// Although static, this reads the current request's session, so each user sees their own
        /// list and the call needs a live HttpContext with session state. When nothing is stored,
        /// the getter returns a new empty list, so adding to it is not saved; assign a list through
        /// the setter instead.
        /// </summary>
        private static List<LocationDetail> SearchResults
        {
            get
            {
                if (HttpContext.Current.Session["SearchResults"] != null)
                    return HttpContext.Current.Session["SearchResults"] as List<LocationDetail>;
                else
                    return new List<LocationDetail>();
            }
            set
            {
                HttpContext.Current.Session["SearchResults"] = value;
            }
        }

        /// <summary> 
        /// Whether or not to enable TWC caching per TWCi agreement
        /// </summary> 
        [
            DefaultValue(true),
            Description("Cache weather data by LocationId (per TWCi agreement)")
        ]
        public bool EnableCaching
        {
            get { return _enableCaching; }
            set { _enableCaching = value; }
        }

        /// <summary> 
        /// Imperial or Metric
        /// </summary> 
        [
            Bindable(true),
            Category("Behavior"),
            DefaultValue(Units.Imperial),
            Description("Imperial or Metric")
        ]
        public Units DisplayUnits
        {
            // This value is not kept in view state. OnLoad overwrites it on every request from the
            // radio list selection, so a markup value only sets the first selection.
            get { return _units; }
            set { _units = value; }
        }

        /// <summary> 
        /// Whether or not to show days in the forecast
        /// </summary> 
        [
            Bindable(true),
            Category("Appearance"),
            DefaultValue(true),
            Description("Whether or not to show days in the forecast header")
        ]
        public bool ShowDayInForecast
        {
            get { return _showDayInForecast; }
            set { _showDayInForecast = value; }
        }

        /// <summary> 
        /// Whether or not to show the forecast
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Description("Whether or not to show forecast information")
        ]
        public bool ShowForecast
        {
            get { return _showForecast; }
            set { _showForecast = value; }
        }

        /// <summary> 
        /// Whether or not to show wind chill
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true)
        ]
        public bool ShowWindChill
        {
            get { return _showWindChill; }
            set { _showWindChill = value; }
        }

        /// <summary> 
        /// Whether or not to show wind speed and direction
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true)
        ]
        public bool ShowWindSpeedAndDirection
        {
            get { return _showWindSpeedAndDirection; }
            set { _showWindSpeedAndDirection = value; }
        }

        /// <summary> 
        /// Whether or not to show humidity
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show humidity")
        ]
        public bool ShowHumidity
        {
            get { return _showHumidity; }
            set { _showHumidity = value; }
        }

        /// <summary> 
        /// Whether or not to show dewpoint
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show the dewpoint")
        ]
        public bool ShowDewpoint
        {
            get { return _showDewpoint; }
            set { _showDewpoint = value; }
        }

        /// <summary> 
        /// Whether or not to show visibility
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show the visibility")
        ]
        public bool ShowVisibility
        {
            get { return _showVisibility; }
            set { _showVisibility = value; }
        }

        /// <summary> 
        /// Whether or not to show chance for pricipitation
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show the chance for precipitation")
        ]
        public bool ShowChanceForPrecipitation
        {
            get { return _showChanceForPrecipitation; }
            set { _showChanceForPrecipitation = value; }
        }

        /// <summary> 
        /// Whether or not to show barometer
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show barometric pressure")
        ]
        public bool ShowBarometer
        {
            get { return _showBarometer; }
            set { _showBarometer = value; }
        }

        /// <summary> 
        /// Whether or not to show the UV Index
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show the UV index")
        ]
        public bool ShowUvIndex
        {
            get { return _showUvIndex; }
            set { _showUvIndex = value; }
        }

        /// <summary> 
        /// Whether or not to show links to TWC locations
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Bindable(true),
            Description("Whether or not to show additional TWC hyperlinks")
        ]
        public bool ShowLinks
        {
            get { return _showLinks; }
            set { _showLinks = value; }
        }

        /// <summary> 
        /// How many days of forecast information to display
        /// </summary> 
        [
            Category("Appearance"),
            Bindable(true),
            Description("Number of days to show in forecast (Max = 5)"),
            DefaultValue(4)
        ]
        public int ForecastDaysToDisplay
        {
            get { return _forecastDaysToDisplay; }
            // Any value outside 1 to 5 silently becomes 4. For example, 0 or 7 both store 4. The
            // stored value is also sent as the day count in the query and sets how many forecast
            // columns are drawn.
            set
            {
                // Default 4, minimum 1, maximum 5
                if ((value >= 1) && (value <= 5))
                    _forecastDaysToDisplay = value;
                else
                    _forecastDaysToDisplay = 4;
            }
        }

        /// <summary> 
        /// The size of the main weather icon
        /// </summary> 
        [
            Category("Appearance"),
            Bindable(true),
            Description("Size of main weather icon"),
            DefaultValue(ImageSize.Large)
        ]
        public ImageSize TodayIconSize
        {
            get { return _todayIconSize; }
            set { _todayIconSize = value; }
        }

        /// <summary> 
        /// The size of the forecast icons
        /// </summary> 
        [
            Category("Appearance"),
            Bindable(true),
            Description("Size of forecast icons"),
            DefaultValue(ImageSize.Small)
        ]
        public ImageSize ForecastIconSize
        {
            get { return _forecastIconSize; }
            set { _forecastIconSize = value; }
        }

        /// <summary> 
        /// Whether or not to show the TWC logo as specified by TWC TOS
        /// </summary> 
        [
            Category("Appearance"),
            Bindable(true),
            Description("Whether or not to show the TWC logo"),
            DefaultValue(true)
        ]
        public bool ShowTwcLogo
        {
            get { return _showTwcLogo; }
            set { _showTwcLogo = value; }
        }

        /// <summary>
        /// The embedded skin to be used by FenmeRex
        /// </summary>
        [
            Category("Appearance"),
            DefaultValue(WeatherSkin.Blue),
            Description("The embedded skin used by FenmeRex. Set EnableEmbeddedSkins to true to use embedded skins.  Default is Blue.")
        ]
        public WeatherSkin EmbeddedSkin
        {
            get { return _embeddedSkin; }
            set { _embeddedSkin = value; }
        }

        /// <summary>
        /// The custom skin to be used by FenmeRex
        /// </summary>
        [
            Category("Appearance"),
            Description("The custom skin used by FenmeRex. Set EnableEmbeddedSkins to false to use custom skins.")
        ]
        public string CustomSkin { get; set; }

        /// <summary> 
        /// Whether or not to use the embedded skins or a custom skin
        /// </summary> 
        [
            Category("Appearance"),
            DefaultValue(true),
            Description("Whether to use embedded skins or not.  Set to false to use a custom skin.")
        ]
        public bool EnableEmbeddedSkins
        {
            get { return _enableEmbeddedSkins; }
            set { _enableEmbeddedSkins = value; }
        }

        /// <summary>
        /// Every CSS class is prefixed with this value, e.g. Blue gives "BlueVelrorixWcLocation". A
        /// null CustomSkin formats as an empty string, so the classes are left unprefixed.
        /// </summary>
        private string Skin
        {
            get { return EnableEmbeddedSkins ? _embeddedSkin.ToString() : CustomSkin; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gives the unit code for the query's unit parameter. Imperial gives "i", and any other
        /// value gives "m".
        /// </summary>
        private string GetDisplayUnitsChar()
        {
            return (DisplayUnits == Units.Imperial) ? "i" : "m";
        }

        /// <summary>
        /// Maps an icon size to its resource folder name. For example, Large gives
        /// "Velrorix.Web.UI.Weather.Images.Large". Any value not listed falls back to the Small
        /// folder.
        /// </summary>
        private static string GetImgFolder(ImageSize size)
        {
            switch (size)
            {
                case ImageSize.Small:
                    return string.Format("{0}.Small", IMAGE_NAMESPACE);
                case ImageSize.Medium:
                    return string.Format("{0}.Medium", IMAGE_NAMESPACE);
                case ImageSize.Large:
                    return string.Format("{0}.Large", IMAGE_NAMESPACE);
                case ImageSize.ExtraLarge:
                    return string.Format("{0}.ExtraLarge", IMAGE_NAMESPACE);
                default:
                    return string.Format("{0}.Small", IMAGE_NAMESPACE);
            }
        }

        /// <summary>
        /// Builds the main block: a location header, a table with today's icon, temperature and
        /// description, an optional properties row, and an optional forecast row. All values are
        /// read from the same document that RenderContents loaded. The result is returned as a
        /// StringBuilder, which the caller writes through its ToString.
        /// </summary>
        private StringBuilder GetWeather(XmlDocument xmlDoc)
        {
            StringBuilder retVal = new StringBuilder();

            WeatherInfo todayInfo = new WeatherInfo(xmlDoc);

            // An empty location means the service found no match. Only a message is written then,
            // with no table, icons or forecast.
            if (string.IsNullOrEmpty(todayInfo.Location))
            {
                retVal.Append("<br /><center><b>Location not found. Please try again.</b></center><br />");
            }
            else
            {
                string mainImgDir = Weather.GetImgFolder(this.TodayIconSize);

                // Turns the embedded icon into a resource handler URL. The icon code from the feed
                // is part of the resource name; for example, the ExtraLarge size with icon 26
                // gives "...Images.ExtraLarge.26.png".
                string todaysForecastImg = this.Page.ClientScript.GetWebResourceUrl(typeof(Weather),
                    String.Format("{0}.{1}.png", mainImgDir, todayInfo.Icon));

                // Text from the feed is HTML-encoded before it goes into markup. Skin is inserted
                // as it stands.
                retVal.AppendFormat("<div class=\"{0}VelrorixWcLocation\"><b>Weather in {1}</b></div>",
                    Skin, HttpUtility.HtmlEncode(todayInfo.Location));
                retVal.AppendFormat("<table class=\"{0}VelrorixWcWeatherTable\">", Skin);
                retVal.AppendFormat("<tr><td><img src=\"{0}\" alt=\"{1}\"/></td>",
                    todaysForecastImg, HttpUtility.HtmlEncode(todayInfo.Description));
                retVal.AppendFormat("<td align=\"center\"><div class=\"{0}VelrorixWcCurrentTemp\">{1}&deg; {2}</div><br />",
                    Skin, HttpUtility.HtmlEncode(todayInfo.Temperature), HttpUtility.HtmlEncode(todayInfo.Units.Temperature));
                retVal.AppendFormat("<div class=\"{0}VelrorixWcCurrentDescription\">{1}</div></td></tr>",
                    Skin, HttpUtility.HtmlEncode(todayInfo.Description));

                // Formatted in two stages. Skin is filled in now and a literal "{0}" is left for
                // the first property, e.g. "...class=\"BlueVelrorixWcCurrentProperties\">{0}".
                // Later properties follow it in the same row.
                string propTemplate = string.Format("<tr><td colspan='2'><div class=\"{0}VelrorixWcCurrentProperties\">{1}",
                    Skin, "{0}");

                // Only the first property shown writes the opening template; later ones append
                // their bare text. The closing tags are written only when a property was shown.
                // For example, with only humidity and UV shown, humidity opens the div, UV follows
                // it, and the row closes after UV.
                bool propertiesExist = false;

                string bldWeatherLabel;

                if (this.ShowWindChill)
                {
                    bldWeatherLabel = BuildWeatherLabel("Feels Like", todayInfo.WindChill);
                    // The format string is chosen by whether the div is already open. Either way,
                    // the property text replaces the {0}.
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}&deg;<br />", bldWeatherLabel));
                    propertiesExist = true;
                }

                if (this.ShowWindSpeedAndDirection)
                {
                    // Wind reads as direction, speed, then unit with no space, as in "NW 10mph"
                    // when the feed gives those values.
                    bldWeatherLabel = BuildWeatherLabel("Wind",
                        string.Format("{0} {1}{2}", todayInfo.Wind.Direction, todayInfo.Wind.Speed, todayInfo.Units.Speed));
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}<br />", bldWeatherLabel));
                    propertiesExist = true;
                }

                if (this.ShowDewpoint)
                {
                    bldWeatherLabel = BuildWeatherLabel("Dewpoint", todayInfo.Dewpoint);
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}&deg;<br />", bldWeatherLabel));
                    propertiesExist = true;
                }

                if (this.ShowHumidity)
                {
                    bldWeatherLabel = BuildWeatherLabel("Humidity", todayInfo.Humidity);
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}%<br />", bldWeatherLabel));
                    propertiesExist = true;
                }

                if (this.ShowUvIndex)
                {
                    bldWeatherLabel = BuildWeatherLabel("UV Index",
                        string.Format("{0} ({1})", todayInfo.UV.Index, todayInfo.UV.Description));
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}<br />", bldWeatherLabel));
                    propertiesExist = true;
                }

                if (this.ShowVisibility)
                {
                    bldWeatherLabel = BuildWeatherLabel("Visibility", todayInfo.Visibility);
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}{1}<br />", bldWeatherLabel, HttpUtility.HtmlEncode(todayInfo.Units.Distance)));
                    propertiesExist = true;
                }

                if (this.ShowBarometer)
                {
                    // Gives the reading with its unit and then the trend, as in "30.1in and
                    // rising" when the feed gives those values.
                    bldWeatherLabel = BuildWeatherLabel("Pressure",
                        string.Format("{0}{1} and {2}", todayInfo.Barometer.Reading, todayInfo.Units.Pressure, todayInfo.Barometer.Direction));
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}<br />", bldWeatherLabel));
                    propertiesExist = true;
                }

                // This property comes last in the row, so it has no trailing line break. Its value
                // is taken from today's forecast part rather than from the current conditions.
                if (this.ShowChanceForPrecipitation)
                {
                    bldWeatherLabel = BuildWeatherLabel("Chance for precipitation",
                        GetChanceForPrecipitation(xmlDoc, todayInfo.LocalTime));
                    // The percent sign is added here. The value from GetChanceForPrecipitation is
                    // the bare node text.
                    retVal.AppendFormat(propertiesExist ? "{0}" : propTemplate, String.Format("{0}%", bldWeatherLabel));
                    propertiesExist = true;
                }

                if (propertiesExist)
                    retVal.Append("</div></td></tr>");

                if (this.ShowForecast)
                {
                    // Local time is passed on so the forecast's first column uses the same day or
                    // night part as the precipitation chance.
                    string forecast = GetForecast(xmlDoc, todayInfo.LocalTime);
                    retVal.AppendFormat("<tr><td colspan='2' align='center'>{0}</td></tr>", forecast);
                }

                retVal.Append("</table>");
            }

            return retVal;
        }

        /// <summary>
        /// Returns Night only when the time text contains "P" and parses to an hour of 14 or
        /// later. "3:15 PM" gives Night, while "1:30 PM" and "11:00 AM" give Day. The text is
        /// parsed with the current culture, so text that contains "P" but cannot be parsed throws.
        /// </summary>
        private static DayPart GetDayPartToShow(string localTime)
        {
            // After 2:00pm, display the evening weather in the forecast
            if (localTime.IndexOf("P") > -1)
                if (DateTime.Parse(localTime).Hour >= 14)
                    return DayPart.Night;

            // Else display the day weather in the forecast
            return DayPart.Day;
        }

        /// <summary>
        /// The table is transposed. There are four rows (day name, icon, high, low), each with one
        /// cell per forecast day. Row classes end in the row index, e.g.
        /// "BlueVelrorixWcForecastRow2" for the highs.
        /// </summary>
        private string GetForecast(XmlDocument xmlDoc, string localTime)
        {
            // The table is built row by row. Each of the four rows loops over every forecast day,
            // so a Forecast is built for every cell, which means each day is read four times.
            StringBuilder retVal = new StringBuilder();

            retVal.AppendFormat("<table class=\"{0}VelrorixWcForecastTable\">", Skin);

            DayPart part = DayPart.Day;

            // The row index i picks the cell content in the switch below: 0 is the day name, 1 the
            // icon, 2 the high, and 3 the low.
            for (int i = 0; i < 4; i++)
            {
                retVal.AppendFormat("<tr class=\"{0}VelrorixWcForecastRow{1}\">", Skin, i);

                // Runs j from 0 to ForecastDaysToDisplay minus 1. For example, 4 gives columns 0
                // to 3.
                for (int j = 0; j <= this.ForecastDaysToDisplay - 1; j++)
                {
                    // Only today's column can switch to the night part. Every later day always
                    // shows its day part.
                    if (j == 0)
                        part = GetDayPartToShow(localTime);
                    else
                        part = DayPart.Day;

                    Forecast dayForecast = new Forecast(xmlDoc, j);
                    string weatherDetail;

                    switch (i)
                    {
                        // Day
                        case 0:
                            // With ShowDayInForecast off, no cells are written, but the empty row
                            // 0 element is still emitted.
                            if (this.ShowDayInForecast)
                                retVal.AppendFormat("<td><div title=\"{0}\">{1}</div></td>",
                                    HttpUtility.HtmlEncode(dayForecast.ForecastDate), HttpUtility.HtmlEncode(dayForecast.ForecastShortDay));
                            break;
                        // Day Icon and Description
                        case 1:
                            string detailsIcon;

                            // The icon and tooltip both come from the same part, so the picture
                            // and its description match. Sunrise and sunset belong to the day, not
                            // to the part, so both branches use the same times.
                            if (part == DayPart.Day)
                            {
                                detailsIcon = dayForecast.DayDetails.Icon;

                                weatherDetail = String.Format("{0}{1}Sunrise: {2}{1}Sunset: {3}{1}Humidity: {4}%{1}Chance for precipitation: {5}%",
                                    dayForecast.DayDetails.Description, LINE_BREAK,
                                    dayForecast.Sunrise, dayForecast.Sunset,
                                    dayForecast.DayDetails.Humidity, dayForecast.DayDetails.PrecipChance);
                            }
                            else
                            {
                                detailsIcon = dayForecast.NightDetails.Icon;

                                weatherDetail = String.Format("{0}{1}Sunrise: {2}{1}Sunset: {3}{1}Humidity: {4}%{1}Chance for precipitation: {5}%",
                                    dayForecast.NightDetails.Description, LINE_BREAK,
                                    dayForecast.Sunrise, dayForecast.Sunset,
                                    dayForecast.NightDetails.Humidity, dayForecast.NightDetails.PrecipChance);
                            }

                            string imgDir = Weather.GetImgFolder(this.ForecastIconSize);

                            // The tooltip is HTML-encoded into the title attribute, so the alt
                            // text stays fixed while the details appear on hover.
                            string iconUrl = this.Page.ClientScript.GetWebResourceUrl(typeof(Weather),
                                String.Format("{0}.{1}.png", imgDir, detailsIcon));

                            retVal.AppendFormat("<td><img src=\"{0}\" alt=\"Forecast\" title=\"{1}\"/></td>", iconUrl, HttpUtility.HtmlEncode(weatherDetail));
                            break;
                        // Day High
                        case 2:
                            string unit;

                            // A high of "N/A" is shown without a degree sign. This is the case,
                            // for example, for today's column once the daytime high is no longer
                            // given.
                            if (dayForecast.High == "N/A") { unit = ""; } else { unit = "&deg;"; }

                            retVal.AppendFormat("<td>{0}{1}</td>", HttpUtility.HtmlEncode(dayForecast.High), unit);
                            break;
                        // Day Low
                        case 3:
                            // The low always gets a degree sign, whatever text the feed gives.
                            retVal.AppendFormat("<td>{0}&deg;</td>", HttpUtility.HtmlEncode(dayForecast.Low));
                            break;
                    }
                }
                retVal.Append("</tr>");
            }

            retVal.Append("</table>");

            return retVal.ToString();
        }


        /// <summary>
        /// Builds the footer's list of featured links. Each entry is looked up by its pos
        /// attribute, reading the link URL from its l child and the title from its t child.
        /// </summary>
        private static string GetLinks(XmlDocument xmlDoc)
        {
            string parentNode = "/weather/lnks";

            XmlNode linksNode = xmlDoc.SelectSingleNode(parentNode);
            StringBuilder retVal = new StringBuilder();
            string link;
            string subTitle = null;

            if (linksNode != null)
            {
                // Tries positions 0 up to the child count inclusive. For example, 3 children lead
                // to lookups for pos 0, 1, 2 and 3.
                for (int i = 0; i <= linksNode.ChildNodes.Count; i++)
                {
                    link = XmlParser.GetNodeText(xmlDoc,
                        string.Format("{0}/link[@pos=\"{1}\"]/l", parentNode, i));

                    subTitle = XmlParser.GetNodeText(xmlDoc,
                        string.Format("{0}/link[@pos=\"{1}\"]/t", parentNode, i));

                    // A position is skipped when both its link and its title come back null or
                    // empty.
                    if (!string.IsNullOrEmpty(link) || !string.IsNullOrEmpty(subTitle))
                    {
                        // Only http and https links become anchors. For any other link, only the
                        // encoded title is written.
                        if (IsWebUrl(link))
                            retVal.AppendFormat("<a href=\"{0}\">{1}</a><br />", HttpUtility.HtmlEncode(link), HttpUtility.HtmlEncode(subTitle));
                        else
                            retVal.AppendFormat("{0}<br />", HttpUtility.HtmlEncode(subTitle));
                    }
                }
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Only absolute URIs with the http or https scheme pass. A relative path, any other
        /// scheme, or null all give false.
        /// </summary>
        private static bool IsWebUrl(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Returns the bare percentage text for today's forecast part. This is day or night
        /// depending on local time, by the same rule that picks the first forecast column.
        /// </summary>
        private static string GetChanceForPrecipitation(XmlDocument xmlDoc, string localTime)
        {
            // After 2:00pm, use the evening part of today's forecast
            DayPart part = GetDayPartToShow(localTime);

            // Selects day 0, which is today, and the part whose p attribute matches the character
            // Forecast.GetDayChar gives for the chosen part.
            string xPath = string.Format("/weather/dayf/day[@d=\"0\"]/part[@p=\"{0}\"]/ppcp", Forecast.GetDayChar(part));
            return XmlParser.GetNodeText(xmlDoc, xPath);

        }

        /// <summary>
        /// Only the value is HTML-encoded. The label is written as given, and callers add units or
        /// markup after the result. For example, ("Humidity", "60") gives "Humidity: 60".
        /// </summary>
        private static string BuildWeatherLabel(string weatherLabel, string value)
        {
            return string.Format("{0}: {1}", weatherLabel, HttpUtility.HtmlEncode(value));
        }

        /// <summary>
        /// Queries the location search service and stores the matches in session state for
        /// InitializeControls to turn into links. An empty or null search term does nothing and
        /// leaves earlier results in place.
        /// </summary>
        private void PerformLocationSearch(string locSearch)
        {
            if (!string.IsNullOrEmpty(locSearch))
            {
                List<LocationDetail> results = new List<LocationDetail>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // The term is URL-encoded into the where parameter. For example, "New York" is
                // sent as "New+York".
                Uri queryUri = new Uri(string.Format("http://xoap.weather.com/search/search?where={0}", HttpUtility.UrlEncode(locSearch)), UriKind.Absolute);
                xmlDoc.Load(queryUri.ToString());

                XmlNode resultsNode = xmlDoc.SelectSingleNode("/search");

                // With a missing or empty search element, the empty list is still stored below,
                // which clears earlier results.
                if (resultsNode != null && resultsNode.ChildNodes.Count > 0)
                {
                    LocationDetail result;
                    foreach (XmlNode locationNode in resultsNode.ChildNodes)
                    {
                        result = new LocationDetail();
                        // The id is read from the first attribute whatever its name. Entries
                        // without an id, or without attributes, are not listed.
                        XmlNode idAttribute = locationNode.Attributes == null ? null : locationNode.Attributes.Item(0);
                        result.LocationId = idAttribute == null ? null : idAttribute.InnerText;
                        result.LocationName = locationNode.InnerText;
                        if (!String.IsNullOrEmpty(result.LocationId))
                            results.Add(result);

                        // With exactly one child node, that entry's id also becomes the current
                        // LocationId directly. btnSearch_Click then skips rebuilding the links.
                        if (resultsNode.ChildNodes.Count == 1)
                            this.LocationId = result.LocationId;
                    }
                }

                // Always replaces the session list, even when nothing matched.
                SearchResults = results;

            }
        }

        /// <summary>
        /// Creates the child controls and adds them to Controls. It runs from OnInit and again from
        /// both click handlers, so the result links reflect the session list at that moment.
        /// </summary>
        private void InitializeControls()
        {
            this.txtSearch = new TextBox();
            this.txtSearch.ID = "txtSearch";
            Controls.Add(this.txtSearch);

            this.btnSearch = new Button();
            this.btnSearch.ID = "btnSearch";
            this.btnSearch.Text = "Go";
            this.btnSearch.ValidationGroup = "FenmeRex";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            Controls.Add(this.btnSearch);

            this.rblDisplayUnits = new RadioButtonList();
            this.rblDisplayUnits.ID = "rblDisplayUnits";
            this.rblDisplayUnits.AutoPostBack = true;
            this.rblDisplayUnits.RepeatDirection = RepeatDirection.Horizontal;
            this.rblDisplayUnits.Items.Clear();
            this.rblDisplayUnits.Items.Add(new ListItem("Imperial", Units.Imperial.ToString()));
            this.rblDisplayUnits.Items.Add(new ListItem("Metric", Units.Metric.ToString()));
            // At init this reflects DisplayUnits as set in markup. On a postback, the posted
            // selection is applied after init, and OnLoad then reads it.
            this.rblDisplayUnits.SelectedValue = DisplayUnits.ToString();

            Controls.Add(rblDisplayUnits);

            this.phSearchResults = new PlaceHolder();
            this.phSearchResults.ID = "phSearchResults";
            Controls.Add(this.phSearchResults);
            // Any exception raised while reading the session or building the links is caught and
            // ignored. The control then renders without result links.
            try
            {
                SearchResults.ForEach(location =>
                {
                    this.lbLocation = new LinkButton();
                    // Using the location id as the control ID keeps the link's ID the same across
                    // postbacks. This lets a posted click reach the matching link that OnInit
                    // rebuilt from the same session list.
                    this.lbLocation.ID = location.LocationId;
                    this.lbLocation.CommandArgument = location.LocationId;
                    this.lbLocation.Text = string.Format("<br />{0}", HttpUtility.HtmlEncode(location.LocationName));
                    this.lbLocation.ValidationGroup = "FenmeRexSearchResults";
                    this.lbLocation.Click += new System.EventHandler(this.lbLocation_Click);
                    phSearchResults.Controls.Add(this.lbLocation);
                });
            }
            catch (Exception) { }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creating the children here means they exist before posted data and postback events are
        /// processed. Without that, the search button and result links could not raise their Click
        /// events.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            InitializeControls();

        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Any selected value other than Imperial's name maps to Metric. For example, "Metric"
            // gives Metric.
            DisplayUnits = (rblDisplayUnits.SelectedValue == Units.Imperial.ToString()) ? Units.Imperial : Units.Metric;
        }
        /// <summary>
        /// Requires both PartnerId and LicenseKey. If either is missing, only an error message is
        /// written and no request is made.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(PartnerId) || string.IsNullOrEmpty(LicenseKey))
            {
                writer.Write("<br /><center><b>FenmeRex Error!</b><br /><br />");
                writer.Write("Weather.com requires a valid LicenseKey and PartnerId.<br /><br />");
                writer.Write("<a href=\"http://www.weather.com/services/xmloap.html\">Visit http://www.weather.com/services/xmloap.html to register.</a></center><br />");
            }
            else
            {
                try
                {
                    // The placeholders are filled with location, partner id, key, day count and
                    // unit code. For example, LocationId 72745, 4 days and Imperial give
                    // "...local/72745?...&dayf=4&link=xoap&unit=i".
                    const string WEATHER_QUERY_STRING = @"http://xoap.weather.com/weather/local/{0}?cc=*&par={1}&prod=xoap&key={2}&dayf={3}&link=xoap&unit={4}";

                    Uri weatherUri = new Uri(string.Format(WEATHER_QUERY_STRING,
                        LocationId, PartnerId, LicenseKey, ForecastDaysToDisplay, GetDisplayUnitsChar()), UriKind.Absolute);

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;

                    // Without a current HttpContext there is no cache to use, so the document is
                    // always loaded directly.
                    if (HttpContext.Current != null)
                    {
                        if (EnableCaching)
                        {
                            // The key is location, units and day count, e.g. "72745-Metric-5".
                            // It leaves out the credentials, so controls in one application that
                            // differ only in those share an entry. The entry is read once, so one
                            // that expires meanwhile is fetched again.
                            string cacheKey = string.Format("{0}-{1}-{2}", LocationId, DisplayUnits, ForecastDaysToDisplay);
                            XmlDocument cachedDoc = HttpContext.Current.Cache[cacheKey] as XmlDocument;
                            if (cachedDoc == null)
                            {
                                xmlDoc.Load(weatherUri.ToString());
                                // The entry expires 25 minutes after it is inserted, however often
                                // it is read in the meantime.
                                HttpContext.Current.Cache.Insert(cacheKey, xmlDoc, null, DateTime.Now.AddMinutes(25), System.Web.Caching.Cache.NoSlidingExpiration);
                            }
                            else
                            {
                                xmlDoc = cachedDoc;
                            }
                        }
                        else
                            xmlDoc.Load(weatherUri.ToString());
                    }
                    else
                    {
                        xmlDoc.Load(weatherUri.ToString());
                    }
                    // The weather block is written first, followed by the unit switch, search box,
                    // button and result links in that order. Because base rendering is not called,
                    // only these children appear.
                    writer.Write(GetWeather(xmlDoc));
                    this.rblDisplayUnits.RenderControl(writer);
                    this.txtSearch.RenderControl(writer);
                    this.btnSearch.RenderControl(writer);
                    this.phSearchResults.RenderControl(writer);

                    // The footer table is written only when links or the logo are shown. Its first
                    // cell holds the links, and the logo, when shown, gets a second cell.
                    if (this.ShowLinks || this.ShowTwcLogo)
                    {
                        writer.Write(string.Format("<hr><table class=\"{0}VelrorixWcFooter\"><tr><td>", Skin));
                        if (this.ShowLinks)
                            writer.Write(string.Format("Featured on <i>weather.com&reg;</i>:<br />{0}", GetLinks(xmlDoc)));


                        string twcLogoImg = string.Empty;

                        if (this.ShowTwcLogo)
                        {
                            string twcLogoUrl = this.Page.ClientScript.GetWebResourceUrl(typeof(Weather), TWC_LOGO);
                            twcLogoImg = String.Format("<img src=\"{0}\" alt=\"Weather.com\" border=\"0\" />", twcLogoUrl);
                            // This closes the links cell before the logo cell opens. Without the
                            // logo, the closing tags below end the single cell.
                            writer.Write("<br />Data provided by <a href=\"http://www.weather.com\">Weather.com</a></td>");
                            writer.Write(string.Format("<td class=\"{0}VelrorixWcTwcLogo\"><br /><a href=\"http://www.weather.com\">{1}</a>", Skin, twcLogoImg));
                        }
                        writer.Write("</td></tr></table>");
                    }
                }
                catch (Exception ex)
                {
                    // Error details are HTML-encoded and written in place of the weather block,
                    // followed by the rest of the page.
                    writer.Write(String.Format("<br /><br />There was a problem loading the weather data.<br /><br />{0}<br />{1}<br />{2}"
                        , HttpUtility.HtmlEncode(ex.Message), HttpUtility.HtmlEncode(ex.Source.ToString()), HttpUtility.HtmlEncode(ex.StackTrace.ToString())));
                }
            }
        }

        /// <summary>
        /// Adds the stylesheet for the embedded skin. When embedded skins are off, nothing is
        /// registered, so CSS for a custom prefix has to come from the page itself.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (EnableEmbeddedSkins)
            {
                // For example, Blue gives "Velrorix.Web.UI.Weather.Skins.Blue.styles.css".
                string resourceName = String.Format("Velrorix.Web.UI.Weather.Skins.{0}.styles.css", Skin);
                string embeddedUrl = this.Page.ClientScript.GetWebResourceUrl(typeof(Weather), resourceName);
                string linkLine = String.Format("<link rel=\"stylesheet\" text=\"text/css\" href=\"{0}\" />", embeddedUrl);

                // The key is the resource name, so several controls with the same skin add a
                // single link, while each different skin adds its own.
                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.GetType(), resourceName))
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), resourceName, linkLine);
            }

        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Switches to the clicked location and clears the stored results. It then rebuilds the
        /// children so the result links drop away before rendering.
        /// </summary>
        private void lbLocation_Click(object sender, EventArgs e)
        {
            LocationId = ((LinkButton)sender).CommandArgument;
            SearchResults = new List<LocationDetail>();
            InitializeControls();
        }
        private void btnSearch_Click(object sender, EventArgs e)
        {
            // A single match has already set LocationId inside PerformLocationSearch.
            PerformLocationSearch(this.txtSearch.Text);
            // The links are rebuilt only for two or more matches. With zero or one match, the
            // children built in OnInit stay as they are.
            if (SearchResults.Count > 1)
                InitializeControls();
        }
        #endregion
    }

    /// <summary>
    /// Holds the UV index and its description as plain text. GetWeather shows them as "Index
    /// (Description)".
    /// </summary>
    internal class UV
    {
        public string Index { get; set; }
        public string Description { get; set; }
    }
}
