/*
 * Public option enums for image size, unit system and colour skin, plus a pair holding a location
 * id and name.
 */
namespace Velrorix.Web.UI
{
    public enum ImageSize
    {
        Small,
        Medium,
        Large,
        ExtraLarge
    }

    public enum Units
    {
        Imperial,
        Metric
    }

    public enum WeatherSkin
    {
        Blue,
        Green,
        Red,
        Slate,
        Yellow
    }

    public class LocationDetail
    {
        public string LocationId { get; set; }
        public string LocationName { get; set; }
    }
}
