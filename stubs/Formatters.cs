// Stands in for the CMS host: the JSON settings the host serializes with.
using System.Text.Json;

namespace EPiServer.Formatters;

public class SystemTextJsonSettingsOptions
{
    public SystemTextJsonSerializerSettings SerializerOptions { get; } = new();
}

public class SystemTextJsonSerializerSettings
{
    public JsonSerializerOptions JsonSerializerOptions { get; } = new(JsonSerializerDefaults.Web);
}
