using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Weather.Tests;

/// <summary>
/// Each job of the control, on pages served as the example is, reading the stand-in feed.
/// 72745 (Lowell, zone -6) is the default location; Days.aspx shows 99501 (Anchorage, zone -9),
/// whose first high is "N/A", without caching.
/// </summary>
public class WeatherPageTests : IClassFixture<Site>
{
    /// <summary>
    /// The shared fixture, used here only for its feed log.
    /// </summary>
    private readonly Site _site;

    public WeatherPageTests(Site site)
    {
        _site = site;
    }

    /// <summary>What one control on the page wrote.</summary>
    private static string Control(string html, string id) =>
        Regex.Match(html, $"<span id=\"{id}\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;

    /// <summary>The cells of one forecast row: 0 days, 1 icons, 2 highs, 3 lows.</summary>
    private static List<string> Cells(string html, int row) =>
        Regex.Match(html, $"VelrorixWcForecastRow{row}\">(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value
            .Split("<td>", StringSplitOptions.RemoveEmptyEntries).Select(c => c.Replace("</td>", "")).ToList();

    /// <summary>
    /// Image sources in page order; the icon test relies on today's icon coming first and the first
    /// forecast icon second.
    /// </summary>
    private static List<string> Sources(string html) =>
        Regex.Matches(html, "<img src=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Gives the id of each result link in page order, each followed by a space, so two matches
    /// read "65802 62701 " and no links read "". The quotes in __doPostBack are HTML-encoded as
    /// &amp;#39;.
    /// </summary>
    private static string ResultLinks(string html) =>
        string.Concat(Regex.Matches(html, "__doPostBack\\(&#39;Weather1\\$(\\d+)&#39;").Select(m => m.Groups[1].Value + " "));

    /// <summary>
    /// Counts by substring, so a bare path such as "/weather/local/10001" matches every query
    /// string on that id.
    /// </summary>
    private int FeedRequestsFor(string query) => _site.FeedRequests().Count(r => r.Contains(query));

    [Fact]
    public void CurrentConditionsShowForTheLocation()
    {
        string html = new Browser().Open("Default.aspx");

        Assert.Contains("<b>Weather in Lowell, AR (72745)</b>", html);
        Assert.Contains("<div class=\"BlueVelrorixWcCurrentTemp\">72&deg; F</div>", html);
        Assert.Contains("<div class=\"BlueVelrorixWcCurrentDescription\">Partly Cloudy</div>", html);
        foreach (string line in new[] { "Feels Like: 72&deg;", "Wind: SSW 10mph", "Dewpoint: 54&deg;", "Humidity: 54%",
            "UV Index: 5 (Moderate)", "Visibility: 10.0mi", "Pressure: 30.02in and rising", "Chance for precipitation: " })
            Assert.Contains(line, html);
    }

    [Fact]
    public void ShowSettingsHideTheirLines()
    {
        string html = new Browser().Open("Hidden.aspx");
        // Weather1 has its show settings off, and Weather2 has an empty day-name row while its
        // highs row still holds four cells.
        string hidden = Control(html, "Weather1"), noDays = Control(html, "Weather2");

        Assert.Contains("Weather in Lowell, AR (72745)", hidden);
        foreach (string part in new[] { "Feels Like", "Wind", "Dewpoint", "Humidity", "UV Index", "Visibility", "Pressure",
            "Chance for precipitation", "CurrentProperties", "ForecastTable", "Footer", "Data provided by" })
            Assert.DoesNotContain(part, hidden);
        Assert.Empty(Cells(noDays, 0));
        Assert.Equal(4, Cells(noDays, 2).Count);
    }

    [Fact]
    public void ForecastShowsEachDayWithDayZeroAtNightAfterTwoPm()
    {
        // Default.aspx asks the feed for dayf=5, as the metric test's query shows, and shows five
        // day cells.
        Assert.Equal(5, Cells(new Browser().Open("Default.aspx"), 0).Count);

        string html = new Browser().Open("Days.aspx");
        // Computed as the stub computes its own time, UtcNow plus the zone of -9, so the day names
        // and dates match the feed's.
        var local = DateTime.UtcNow.AddHours(-9);
        Assert.Equal(Enumerable.Range(0, 4).Select(d => string.Format(CultureInfo.InvariantCulture,
            "<div title=\"{0:MMM d}\">{0:ddd}</div>", local.AddDays(d))), Cells(html, 0));
        var icons = Cells(html, 1);
        // From 14:00 local time, day zero shows its night part (80%) instead of its day part
        // (60%); the second day is checked the same way at either hour.
        bool night = local.Hour >= 14;
        Assert.Contains(night
            ? "title=\"Snow\r\nSunrise: 10:13 AM\r\nSunset: 3:42 PM\r\nHumidity: 90%\r\nChance for precipitation: 80%\""
            : "title=\"Light Snow\r\nSunrise: 10:13 AM\r\nSunset: 3:42 PM\r\nHumidity: 85%\r\nChance for precipitation: 60%\"", icons[0]);
        Assert.Contains("title=\"Snow Showers\r\n", icons[1]);
        Assert.Contains($"Chance for precipitation: {(night ? 80 : 60)}%", html);
        Assert.Equal(new[] { "12&deg;", "15&deg;", "18&deg;", "20&deg;" }, Cells(html, 3));
    }

    [Fact]
    public void DaysOutOfRangeShowAndAskFour()
    {
        string html = new Browser().Open("Days.aspx");

        Assert.Equal(4, Cells(html, 1).Count);
        // Last picks this page's own request, since earlier tests also asked for 99501.
        Assert.Contains("&dayf=4&", _site.FeedRequests().Last(r => r.Contains("/weather/local/99501?")));
    }

    [Fact]
    public void NotAvailableHighHasNoDegreeSign()
    {
        // The stub passes "N/A" through unchanged, and the control writes it without a degree
        // sign.
        Assert.Equal(new[] { "N/A", "25&deg;", "28&deg;", "30&deg;" }, Cells(new Browser().Open("Days.aspx"), 2));
    }

    [Fact]
    public void MetricAsksTheFeedInMetricAndShowsItsValues()
    {
        var browser = new Browser();
        browser.Open("Default.aspx");
        // Naming the second radio item as the event target, and overriding the checked value taken
        // from the page, posts the switch to Metric.
        string html = browser.PostBack(("__EVENTTARGET", "Weather1$rblDisplayUnits$1"), ("Weather1$rblDisplayUnits", "Metric"));

        Assert.Equal(1, FeedRequestsFor("/weather/local/72745?cc=*&par=YOUR-PARTNER-ID&prod=xoap&key=YOUR-LICENSE-KEY&dayf=5&link=xoap&unit=m"));
        Assert.Contains("value=\"Metric\" checked=\"checked\"", html);
        // Stub conversions of the imperial values: (72-32)*5/9 = 22.2 gives "22", 10 mph*1.609 =
        // 16.09 gives "16", 10.0 mi gives "16.1", and 30.02 in*33.864 = 1016.597 gives "1016.6".
        foreach (string line in new[] { "22&deg; C", "Wind: SSW 16km/h", "Visibility: 16.1km", "Pressure: 1016.6mb" })
            Assert.Contains(line, html);
    }

    [Fact]
    public void SearchListsSeveralMatchesAndAClickOnOneSwitchesToIt()
    {
        var browser = new Browser();
        browser.Open("Default.aspx");
        // "spring" matches two names regardless of case, so the control lists both and stays on
        // Lowell.
        string html = browser.PostBack(("Weather1$txtSearch", "spring"), ("Weather1$btnSearch", "Go"));

        Assert.Equal("65802 62701 ", ResultLinks(html));
        Assert.Contains("<br />Springfield, IL (62701)</a>", html);
        Assert.Contains("Weather in Lowell, AR (72745)", html);

        // Clicking a result posts back with the target Weather1$<id>, which switches the location
        // and drops the list.
        html = browser.PostBack(("__EVENTTARGET", "Weather1$62701"));
        Assert.Contains("Weather in Springfield, IL (62701)", html);
        Assert.Equal("", ResultLinks(html));

        // A later units postback still shows Springfield, so the chosen location outlasts the
        // search.
        html = browser.PostBack(("__EVENTTARGET", "Weather1$rblDisplayUnits$0"));
        Assert.Contains("Weather in Springfield, IL (62701)", html);
    }

    [Fact]
    public void SearchWithOneMatchSwitchesAtOnce()
    {
        var browser = new Browser();
        browser.Open("Default.aspx");
        // Upper case still matches, because the stub compares ignoring case, and a single match
        // switches without a list.
        string html = browser.PostBack(("Weather1$txtSearch", "ANCHOR"), ("Weather1$btnSearch", "Go"));

        Assert.Contains("Weather in Anchorage, AK (99501)", html);
        Assert.Equal("", ResultLinks(html));
    }

    [Fact]
    public void EmptySearchDoesNothingAndARefusedOneShowsNoResults()
    {
        var browser = new Browser();
        browser.Open("Default.aspx");
        // Taken first, because the log holds every search made so far.
        int searches = FeedRequestsFor("/search/search");
        string html = browser.PostBack(("Weather1$txtSearch", ""), ("Weather1$btnSearch", "Go"));

        Assert.Equal(searches, FeedRequestsFor("/search/search"));
        Assert.Contains("Weather in Lowell, AR (72745)", html);
        Assert.Equal("", ResultLinks(html));

        // The feed answers a blank text with an error document, which holds no search root.
        html = browser.PostBack(("Weather1$txtSearch", " "), ("Weather1$btnSearch", "Go"));
        // A single space is not treated as empty and is sent to the feed, so the count rises by
        // one.
        Assert.Equal(searches + 1, FeedRequestsFor("/search/search"));
        Assert.Contains("Weather in Lowell, AR (72745)", html);
        Assert.Equal("", ResultLinks(html));
    }

    [Fact]
    public void FooterLinksOnlyWebAddressesAndShowsTheLogo()
    {
        var browser = new Browser();
        string html = browser.Open("Default.aspx");

        Assert.Contains("<a href=\"http://www.weather.com/weather/today/72745\">Today&#39;s forecast</a><br />", html);
        // This entry shows as bare text between breaks, with no anchor.
        Assert.Contains("<br />Mobile alerts<br />", html);
        Assert.DoesNotContain("javascript:void", html);
        Assert.Contains("Data provided by", html);
        // Fetch decodes the HTML-encoded address before requesting it.
        var logo = browser.Fetch(Regex.Match(html, "<img src=\"([^\"]+)\" alt=\"Weather.com\"").Groups[1].Value);
        Assert.Equal((HttpStatusCode.OK, "image/png"), (logo.Status, logo.Type));
    }

    [Fact]
    public void EachEmbeddedSkinIsLinkedOnceAndServedAndCustomSkinsLinkNone()
    {
        var browser = new Browser();
        string html = browser.Open("Skins.aspx");
        var links = Regex.Matches(html, "<link rel=\"stylesheet\" text=\"text/css\" href=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();

        // Five links; the loop below checks that each skin's location class appears in exactly one
        // of the served sheets.
        Assert.Equal(5, links.Count);
        var sheets = links.Select(browser.Fetch).ToList();
        Assert.All(sheets, s => Assert.Equal((HttpStatusCode.OK, "text/css"), (s.Status, s.Type)));
        foreach (string skin in new[] { "Blue", "Green", "Red", "Slate", "Yellow" })
        {
            Assert.Contains($"<div class=\"{skin}VelrorixWcLocation\">", Control(html, skin));
            Assert.Single(sheets, s => System.Text.Encoding.UTF8.GetString(s.Body).Contains($".{skin}VelrorixWcLocation"));
        }

        html = browser.Open("Hidden.aspx");
        // Hidden.aspx uses the Plain class prefix and links no stylesheet.
        Assert.Contains("<div class=\"PlainVelrorixWcLocation\">", html);
        Assert.DoesNotContain("stylesheet", html);
    }

    [Fact]
    public void WeatherIconsAreServedInEachSize()
    {
        var browser = new Browser();
        var widths = new List<int>();
        foreach (string page in new[] { "Default.aspx", "Days.aspx" })
        {
            var images = Sources(browser.Open(page)).Take(2).Select(browser.Fetch).ToList();
            Assert.All(images, i => Assert.Equal((HttpStatusCode.OK, "image/png"), (i.Status, i.Type)));
            // A PNG holds its width big-endian in bytes 16 to 19; reading bytes 18 and 19 is
            // enough below 65536, e.g. 0x00 and 0x80 give 128.
            widths.AddRange(images.Select(i => i.Body[19] | i.Body[18] << 8));
        }

        // Today's icon and the first forecast icon of each page: ExtraLarge and Small, then Large and Medium.
        Assert.Equal(new[] { 128, 32, 96, 64 }, widths);
    }

    [Fact]
    public void CachingKeepsTheFeedDocumentAndWithoutItEveryRequestAsks()
    {
        // This first open puts 72745 in the cache before the counts are taken.
        new Browser().Open("Default.aspx");
        int cached = FeedRequestsFor("/weather/local/72745?"), uncached = FeedRequestsFor("/weather/local/99501?");
        new Browser().Open("Default.aspx");
        new Browser().Open("Days.aspx");
        new Browser().Open("Days.aspx");

        Assert.Equal(cached, FeedRequestsFor("/weather/local/72745?"));
        // Days.aspx does not cache, so two opens add two requests.
        Assert.Equal(uncached + 2, FeedRequestsFor("/weather/local/99501?"));
    }

    [Fact]
    public void MissingCredentialsShowTheErrorAndAskTheFeedNothing()
    {
        string html = Control(new Browser().Open("Errors.aspx"), "NoCredentials");

        Assert.Contains("Weather.com requires a valid LicenseKey and PartnerId.", html);
        Assert.Equal(0, FeedRequestsFor("/weather/local/10001"));
    }

    [Fact]
    public void UnknownLocationIsNotFound()
    {
        string html = Control(new Browser().Open("Errors.aspx"), "Unknown");

        // Everything before the first table must be exactly the not-found message.
        Assert.Equal("<br /><center><b>Location not found. Please try again.</b></center><br />", html.Substring(0, html.IndexOf("<table")));
    }

    [Fact]
    public void FailingFeedShowsTheProblemWithItsDetails()
    {
        string html = Control(new Browser().Open("Errors.aspx"), "Failing");

        Assert.StartsWith("<br /><br />There was a problem loading the weather data.<br /><br />", html);
        // The failure's details include the 404 status.
        Assert.Contains("404", html);
        Assert.DoesNotContain("Weather in", html);
    }
}
