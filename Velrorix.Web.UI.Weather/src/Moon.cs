/*
 * Moon phase text and icon code read from /weather/cc/moon.
 */
namespace Velrorix.Web.UI
{
    class Moon
    {
        public string Icon { get; set; }
        public string Description { get; set; }
    }
}
