/*
 * Unit labels for temperature, distance, speed, pressure and precipitation, read from
 * /weather/head.
 */
namespace Velrorix.Web.UI
{
    class Metrics
    {
        public string Temperature { get; set; }
        public string Distance { get; set; }
        public string Speed { get; set; }
        public string Pressure { get; set; }
        public string Precipitation { get; set; }
    }
}
