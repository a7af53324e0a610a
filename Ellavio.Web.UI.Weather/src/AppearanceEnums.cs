namespace Ellavio.Web.UI.Weather
{
    /// <summary>
    /// Skin of weather control.
    /// </summary>
    public enum WeatherSkin
    {
        /// <summary>
        /// Blue is value 0, so it is the default skin.
        /// </summary>
        Blue,
        Green,
        Red,
        Slate,
        Yellow
    }

    /// <summary>
    /// Image size.
    /// </summary>
    public enum ImageSize
    {
        /// <summary>
        /// Values run 0 to 3 in listed order; Small is default.
        /// </summary>
        Small,
        Medium,
        Large,
        ExtraLarge
    }
}
