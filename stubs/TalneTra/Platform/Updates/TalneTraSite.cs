// Stand-in for the maker's TalneTra library: only the members Quaremex calls.
using System.Net.Http.Headers;

namespace TalneTra.Platform.Updates;

/// <summary>
/// The maker's site. Its address is read from the environment variable TALNETRA_SITE, so a run can
/// point it at a feed served on this machine; without it the public address is used.
/// </summary>
public static class TalneTraSite
{
    public const string AddressVariable = "TALNETRA_SITE";

    public static Uri Address
    {
        get
        {
            var site = Environment.GetEnvironmentVariable(AddressVariable);
            if (string.IsNullOrWhiteSpace(site)) site = "https://talnetra.example/";
            // A base address without the closing slash would drop its last segment in relative URIs.
            return new Uri(site.EndsWith('/') ? site : site + "/");
        }
    }

    /// <summary>A client addressed at the site that names the program in its User-Agent.</summary>
    public static HttpClient CreateClient(string product, string version)
    {
        var client = new HttpClient { BaseAddress = Address };
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(product, version));
        return client;
    }
}
