/*
 * Holds the current barometer reading and direction text from /weather/cc/bar.
 */
namespace Velrorix.Web.UI
{
    class Barometer
    {
        public string Reading { get; set; }
        public string Direction { get; set; }
    }
}
