// Stands in for the CMS host: translations by key.
namespace EPiServer.Framework.Localization;

public class LocalizationService
{
    public Dictionary<string, string> Strings { get; } = [];

    public string GetString(string resourceKey, string fallback)
    {
        return Strings.GetValueOrDefault(resourceKey, fallback);
    }
}
