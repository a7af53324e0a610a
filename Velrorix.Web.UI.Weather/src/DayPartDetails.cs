/*
 * Reads one half, day or night, of one forecast day from the weather XML into strings. The
 * constructor builds an XPath prefix that picks the day element by its d attribute and the part by
 * its p attribute. It then reads each child node's text through XmlParser.GetNodeText, so any
 * missing node becomes an empty string rather than null.
 */
using System.Xml;

namespace Velrorix.Web.UI
{
    class DayPartDetails
    {
        public DayPartDetails(XmlDocument xmlDoc, int day, char dayChar)
        {
            // For day 1 and 'n' the prefix is /weather/dayf/day[@d="1"]/part[@p="n"], and every
            // query below appends a child path to it.
            string segment = string.Format("/weather/dayf/day[@d=\"{0}\"]/part[@p=\"{1}\"]", day, dayChar);
            string windPath = "wind";

            Icon = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/icon", segment));
            Description = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/t", segment));
            // Wind is filled in place; this works because the _wind field initializer creates the
            // object before the constructor body runs.
            Wind.Degrees = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/{1}/d", segment, windPath));
            Wind.Direction = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/{1}/t", segment, windPath));
            Wind.Gust = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/{1}/gust", segment, windPath));
            Wind.Speed = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/{1}/s", segment, windPath));
            BriefDescription = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/bt", segment));
            PrecipChance = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/ppcp", segment));
            Humidity = XmlParser.GetNodeText(xmlDoc, string.Format("{0}/hmid", segment));
        }

        private string _description;
        private string _briefDescription;
        private string _icon;
        /// <summary>
        /// Created eagerly so the constructor can write Degrees, Direction, Gust and Speed without
        /// a null check.
        /// </summary>
        private Wind _wind = new Wind();
        private string _humidity;
        private string _precipChance;

        public string BriefDescription
        {
            get { return _briefDescription; }
            set { _briefDescription = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public Wind Wind
        {
            get { return _wind; }
            set { _wind = value; }
        }

        public string Humidity
        {
            get { return _humidity; }
            set { _humidity = value; }
        }

        public string PrecipChance
        {
            get { return _precipChance; }
            set { _precipChance = value; }
        }
    }
}
