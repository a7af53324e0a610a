using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

namespace Weather.Tests;

/// <summary>
/// Serves the example's page and the tests' own pages through example/start.sh, from a site folder
/// of its own, and stops everything when the tests are done.
/// </summary>
public sealed class Site : IDisposable
{
    public const string Address = "http://127.0.0.1:8480/";
    private readonly string _dir = Directory.CreateTempSubdirectory("weather-site").FullName;
    private readonly string _run = Directory.CreateTempSubdirectory("weather-run").FullName;
    private readonly Process _host;

    public Site()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Weather.slnx")))
            root = Path.GetDirectoryName(root)!;
        foreach (string page in Directory.GetFiles(Path.Combine(root, "tests", "Weather.Tests", "Pages"))
            .Concat(new[] { Path.Combine(root, "example", "Default.aspx"), Path.Combine(root, "example", "Web.config") }))
            File.Copy(page, Path.Combine(_dir, Path.GetFileName(page)));

        var start = new ProcessStartInfo("bash", new[] { Path.Combine(root, "example", "start.sh"), _dir });
        start.Environment["RUN_DIR"] = _run;
        _host = Process.Start(start)!;

        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            for (var until = DateTime.Now.AddMinutes(4); ; Thread.Sleep(1000))
            {
                Assert.False(_host.HasExited, "example/start.sh ended");
                Assert.True(DateTime.Now < until, "the example site did not answer");
                try
                {
                    if (client.GetAsync(Address + "Default.aspx").Result.IsSuccessStatusCode)
                        break;
                }
                catch (AggregateException) { }
            }
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>The requests that reached the stand-in feed so far, e.g. "GET /search/search?where=spring".</summary>
    public string[] FeedRequests() =>
        File.ReadAllLines(Path.Combine(_run, "feed.log")).Where(l => l.StartsWith("GET ")).ToArray();

    public void Dispose()
    {
        Process.Start("kill", new[] { "-TERM", _host.Id.ToString() })!.WaitForExit();
        _host.WaitForExit(30000);
        Directory.Delete(_dir, true);
        Directory.Delete(_run, true);
    }
}

/// <summary>
/// One visitor: keeps the session cookie and the page last shown, and posts its form back with
/// the page's hidden fields, as a browser does.
/// </summary>
public sealed class Browser
{
    private readonly HttpClient _client = new(new HttpClientHandler { CookieContainer = new CookieContainer() })
        { BaseAddress = new Uri(Site.Address), Timeout = TimeSpan.FromSeconds(60) };
    private string _path = "";

    public string Html { get; private set; } = "";

    public string Open(string path)
    {
        _path = path;
        return Html = _client.GetStringAsync(path).Result;
    }

    /// <summary>Posts the form with its hidden fields, the units chosen on the page, and the given fields.</summary>
    public string PostBack(params (string Name, string Value)[] fields)
    {
        var form = Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        var units = Regex.Match(Html, "name=\"Weather1\\$rblDisplayUnits\" value=\"(\\w+)\" checked");
        form["Weather1$rblDisplayUnits"] = units.Groups[1].Value;
        foreach (var (name, value) in fields)
            form[name] = value;
        var answer = _client.PostAsync(_path, new FormUrlEncodedContent(form)).Result;
        return Html = answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
    }

    /// <summary>Fetches a URL as the page writes it (HTML-encoded) and gives its status, content type and body.</summary>
    public (HttpStatusCode Status, string? Type, byte[] Body) Fetch(string pageUrl)
    {
        var answer = _client.GetAsync(WebUtility.HtmlDecode(pageUrl)).Result;
        return (answer.StatusCode, answer.Content.Headers.ContentType?.MediaType, answer.Content.ReadAsByteArrayAsync().Result);
    }
}
