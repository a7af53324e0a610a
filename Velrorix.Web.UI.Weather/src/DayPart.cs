/*
 * Day or night half of a forecast day, mapped by Forecast.GetDayChar.
 */
namespace Velrorix.Web.UI
{
    enum DayPart
    {
        Day,
        Night
    }
}
