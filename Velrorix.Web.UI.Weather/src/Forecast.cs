/*
 * Reads one forecast day from the weather XML. The date and day name come from attributes of the
 * day element, and highs, lows and sun times come from its child nodes. The day and night halves
 * come from two DayPartDetails built with 'd' and 'n' for the same day index.
 */
using System.Xml;

namespace Velrorix.Web.UI
{
    class Forecast
    {
        public string High { get; set; }
        public string Low { get; set; }
        public string Sunrise { get; set; }
        public string Sunset { get; set; }
        public DayPartDetails DayDetails { get; set; }
        public DayPartDetails NightDetails { get; set; }
        public string ForecastDay { get; set; }
        public string ForecastShortDay { get; set; }
        public string ForecastDate { get; set; }
        public Forecast(XmlDocument xmlDoc, int day)
        {
            string segment = string.Format("/weather/dayf/day[@d=\"{0}\"]", day);
            ForecastDate = XmlParser.GetNodeAttribute(xmlDoc, segment, "dt");
            ForecastDay = XmlParser.GetNodeAttribute(xmlDoc, segment, "t");
            // The short name is the first three characters, so "Monday" gives "Mon"; an empty or
            // missing name gives an empty string.
            ForecastShortDay = !string.IsNullOrEmpty(ForecastDay) ? ForecastDay.Substring(0, 3) : string.Empty;

            High = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/hi", segment));
            Low = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/low", segment));
            Sunrise = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/sunr", segment));
            Sunset = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/suns", segment));

            DayDetails = new DayPartDetails(xmlDoc, day, 'd');
            NightDetails = new DayPartDetails(xmlDoc, day, 'n');
        }

        /// <summary>
        /// Day gives 'd' and Night gives 'n', matching the p attribute of part nodes.
        /// </summary>
        public static char GetDayChar(DayPart dayPartToShow)
        {
            // Any value other than Day, including an undefined cast value, falls through to 'n'.
            if (dayPartToShow == DayPart.Day) { return 'd'; }
            
            return 'n';
        }
    }
}
