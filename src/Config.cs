/*
 * Holds the API base URL and its bare host name.
 */
using System.Text.RegularExpressions;

namespace CalvoLia
{
    public static class Config
    {
        public static string ApiUrl = "https://api.example";
        public static string ApiHostName => Regex.Replace(ApiUrl, "^(?:http(?:s)?://)?(?:www(?:[0-9]+)?\\.)?", string.Empty, RegexOptions.IgnoreCase).Replace("/",string.Empty);
    }
}
