// Stand-in for the weather.com XML feed (XOAP), which can't be had here. It answers the two
// requests the weather control makes, from the locations in locations.xml, and writes each
// request it receives to standard output, so that what the control asked can be read back.
// It takes whatever partner id and key the page sends and checks neither.
using System.Globalization;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var data = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "locations.xml")).Root!;
var inv = CultureInfo.InvariantCulture;

app.Use(async (context, next) =>
{
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
    await next();
});

// Current conditions, links and dayf days of forecast, in imperial units or, for unit=m, metric.
app.MapGet("/weather/local/{id}", (string id, string? dayf, string? unit) =>
{
    var loc = data.Elements("loc").FirstOrDefault(l => (string?)l.Attribute("id") == id);
    if (loc == null)
        return Xml(new XElement("error", new XElement("err", new XAttribute("type", "2"), "Invalid location provided.")));

    bool metric = unit == "m";
    // Values that are not numbers, such as a high of "N/A", pass unchanged.
    string Convert(string? value, Func<double, double> toMetric, string format) =>
        metric && double.TryParse(value, NumberStyles.Float, inv, out var v) ? toMetric(v).ToString(format, inv) : value ?? "";
    string Temp(string? f) => Convert(f, v => (v - 32) * 5 / 9, "0");
    string Speed(string? mph) => Convert(mph, v => v * 1.609, "0");

    var now = DateTime.UtcNow.AddHours(double.Parse((string)loc.Attribute("zone")!, inv));
    var days = loc.Elements("day").ToList();
    int.TryParse(dayf, out int dayCount);

    XElement Part(XElement day, string p)
    {
        var v = ((string)day.Attribute(p)!).Split('|');
        return new XElement("part", new XAttribute("p", p),
            new XElement("icon", v[0]), new XElement("t", v[1]), new XElement("hmid", v[2]), new XElement("ppcp", v[3]));
    }

    return Xml(new XElement("weather", new XAttribute("ver", "2.0"),
        new XElement("head",
            new XElement("ut", metric ? "C" : "F"), new XElement("ud", metric ? "km" : "mi"),
            new XElement("us", metric ? "km/h" : "mph"), new XElement("up", metric ? "mb" : "in")),
        new XElement("loc", new XAttribute("id", id),
            new XElement("dnam", (string?)loc.Attribute("dnam")),
            new XElement("tm", now.ToString("h:mm tt", inv)),
            new XElement("sunr", (string?)days[0].Attribute("sunr")),
            new XElement("suns", (string?)days[0].Attribute("suns"))),
        new XElement("lnks", new XAttribute("type", "prmo"), data.Elements("link").Select((l, i) =>
            new XElement("link", new XAttribute("pos", i + 1),
                new XElement("l", string.Format((string)l.Attribute("l")!, id)), new XElement("t", (string?)l.Attribute("t"))))),
        new XElement("cc",
            new XElement("tmp", Temp((string?)loc.Attribute("tmp"))),
            new XElement("flik", Temp((string?)loc.Attribute("flik"))),
            new XElement("t", (string?)loc.Attribute("t")),
            new XElement("icon", (string?)loc.Attribute("icon")),
            new XElement("bar",
                new XElement("r", Convert((string?)loc.Attribute("bar"), v => v * 33.864, "0.0")),
                new XElement("d", (string?)loc.Attribute("bard"))),
            new XElement("wind", new XElement("s", Speed((string?)loc.Attribute("wind"))), new XElement("t", (string?)loc.Attribute("windt"))),
            new XElement("hmid", (string?)loc.Attribute("hmid")),
            new XElement("vis", Convert((string?)loc.Attribute("vis"), v => v * 1.609, "0.0")),
            new XElement("uv", new XElement("i", (string?)loc.Attribute("uv")), new XElement("t", (string?)loc.Attribute("uvt"))),
            new XElement("dewp", Temp((string?)loc.Attribute("dewp")))),
        new XElement("dayf", days.Take(dayCount).Select((day, d) =>
            new XElement("day", new XAttribute("d", d),
                new XAttribute("t", now.AddDays(d).ToString("dddd", inv)), new XAttribute("dt", now.AddDays(d).ToString("MMM d", inv)),
                new XElement("hi", Temp((string?)day.Attribute("hi"))), new XElement("low", Temp((string?)day.Attribute("low"))),
                new XElement("sunr", (string?)day.Attribute("sunr")), new XElement("suns", (string?)day.Attribute("suns")),
                Part(day, "d"), Part(day, "n"))))));
});

// Every location whose name holds the text, case aside, with its id as the first attribute. A
// blank text is refused with an error document.
app.MapGet("/search/search", (string? where) => string.IsNullOrWhiteSpace(where)
    ? Xml(new XElement("error", new XElement("err", new XAttribute("type", "1"), "No search text provided.")))
    : Xml(new XElement("search", new XAttribute("ver", "3.0"), data.Elements("loc")
        .Where(l => ((string)l.Attribute("dnam")!).Contains(where, StringComparison.OrdinalIgnoreCase))
        .Select(l => new XElement("loc", new XAttribute("id", (string)l.Attribute("id")!), new XAttribute("type", "1"), (string?)l.Attribute("dnam"))))));

app.Run();

static IResult Xml(XElement root) => Results.Content(root.ToString(), "text/xml");
