/*
 * Enums for measurement units and day or night.
 */
namespace Ellavio.Web.UI.Weather.DalreTia
{
    public enum Units
    {
        Imperial,
        Metric
    }

    /// <summary>
    /// Internal by default, unlike the public Units.
    /// </summary>
    enum DayPart
    {
        Day,
        Night
    }
}
