/*
 * Reads the header, location and current-conditions parts of the weather XML into a single object
 * of strings. The constructor queries fixed absolute XPath paths under /weather/head, /weather/loc
 * and /weather/cc through XmlParser.GetNodeText, so each missing node yields an empty string.
 * Grouped values for barometer, UV, wind, moon and units go into child objects that the field
 * initializers create before the constructor body runs. Forecast days under /weather/dayf are not
 * read here; Forecast takes the same document separately.
 */
using System.Xml;

namespace Velrorix.Web.UI
{
    class WeatherInfo
    {
        public WeatherInfo(XmlDocument xmlDoc)
        {
            // Unit labels come from the document header, and no value below is converted, so these
            // labels describe the raw readings as given.
            Units.Distance = XmlParser.GetNodeText(xmlDoc, "/weather/head/ud");
            Units.Precipitation = XmlParser.GetNodeText(xmlDoc, "/weather/head/ur");
            Units.Pressure = XmlParser.GetNodeText(xmlDoc, "/weather/head/up");
            Units.Speed = XmlParser.GetNodeText(xmlDoc, "/weather/head/us");
            Units.Temperature = XmlParser.GetNodeText(xmlDoc, "/weather/head/ut");
            Locale = XmlParser.GetNodeText(xmlDoc, "/weather/head/locale");

            // Location data sits under /weather/loc, except LastUpdate and ObservationStation,
            // which come from /weather/cc.
            Location = XmlParser.GetNodeText(xmlDoc, "/weather/loc/dnam");
            LocalTime = XmlParser.GetNodeText(xmlDoc, "/weather/loc/tm");
            LastUpdate = XmlParser.GetNodeText(xmlDoc, "/weather/cc/lsup");
            Latitude = XmlParser.GetNodeText(xmlDoc, "/weather/loc/lat");
            Longitude = XmlParser.GetNodeText(xmlDoc, "/weather/loc/long");
            Timezone = XmlParser.GetNodeText(xmlDoc, "/weather/loc/zone");
            ObservationStation = XmlParser.GetNodeText(xmlDoc, "/weather/cc/obst");
            // These are the location's sun times; Forecast reads per-day sun times from each dayf
            // day instead.
            Sunrise = XmlParser.GetNodeText(xmlDoc, "/weather/loc/sunr");
            Sunset = XmlParser.GetNodeText(xmlDoc, "/weather/loc/suns");

            // Current conditions come from /weather/cc, and every value stays as text, so a
            // temperature is kept as its string, not as a number.
            Description = XmlParser.GetNodeText(xmlDoc, "/weather/cc/t");
            Humidity = XmlParser.GetNodeText(xmlDoc, "/weather/cc/hmid");
            Icon = XmlParser.GetNodeText(xmlDoc, "/weather/cc/icon");
            Temperature = XmlParser.GetNodeText(xmlDoc, "/weather/cc/tmp");
            WindChill = XmlParser.GetNodeText(xmlDoc, "/weather/cc/flik");
            // Writes into objects created by the field initializers below, which run before this
            // constructor body, so none of them is null here.
            Barometer.Direction = XmlParser.GetNodeText(xmlDoc, "/weather/cc/bar/d");
            Barometer.Reading = XmlParser.GetNodeText(xmlDoc, "/weather/cc/bar/r");
            Visibility = XmlParser.GetNodeText(xmlDoc, "/weather/cc/vis");
            UV.Index = XmlParser.GetNodeText(xmlDoc, "/weather/cc/uv/i");
            UV.Description = XmlParser.GetNodeText(xmlDoc, "/weather/cc/uv/t");
            Dewpoint = XmlParser.GetNodeText(xmlDoc, "/weather/cc/dewp");
            Wind.Degrees = XmlParser.GetNodeText(xmlDoc, "/weather/cc/wind/d");
            Wind.Direction = XmlParser.GetNodeText(xmlDoc, "/weather/cc/wind/t");
            Wind.Gust = XmlParser.GetNodeText(xmlDoc, "/weather/cc/wind/gust");
            Wind.Speed = XmlParser.GetNodeText(xmlDoc, "/weather/cc/wind/s");
            Moon.Description = XmlParser.GetNodeText(xmlDoc, "/weather/cc/moon/t");
            Moon.Icon = XmlParser.GetNodeText(xmlDoc, "/weather/cc/moon/icon");
        }

        public string Locale { get; set; }
        public string Location { get; set; }
        public string LocalTime { get; set; }
        public string LastUpdate { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Timezone { get; set; }
        public string ObservationStation { get; set; }
        public string Sunrise { get; set; }
        public string Sunset { get; set; }
        public string Description { get; set; }
        public string Humidity { get; set; }
        public string Icon { get; set; }
        public string Temperature { get; set; }
        public string WindChill { get; set; }
        public string Visibility { get; set; }
        public string Dewpoint { get; set; }


        /// <summary>
        /// Each child object is created eagerly so the constructor can fill its members directly;
        /// the setters only allow replacing it afterwards.
        /// </summary>
        private Barometer _barometer = new Barometer();
        public Barometer Barometer
        {
            get { return _barometer; }
            set { _barometer = value; }
        }

        private UV _uv = new UV();
        public UV UV
        {
            get { return _uv; }
            set { _uv = value; }
        }

        private Wind _wind = new Wind();
        public Wind Wind
        {
            get { return _wind; }
            set { _wind = value; }
        }

        private Moon _moon = new Moon();
        public Moon Moon
        {
            get { return _moon; }
            set { _moon = value; }
        }

        /// <summary>
        /// Metrics here holds unit labels, not measurements.
        /// </summary>
        private Metrics _units = new Metrics();
        public Metrics Units
        {
            get { return _units; }
            set { _units = value; }
        }
    }
}
