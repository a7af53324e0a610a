/*
 * Wind values as text, filled by WeatherInfo and DayPartDetails.
 */
namespace Velrorix.Web.UI
{
    class Wind
    {
        public string Speed { get; set; }
        public string Gust { get; set; }
        public string Degrees { get; set; }
        public string Direction { get; set; }
    }
}
