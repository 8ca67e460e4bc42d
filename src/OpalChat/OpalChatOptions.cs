using System.ComponentModel.DataAnnotations;

namespace Dalnonix.Cms.OpalChat;

/// <summary>
/// Options for the Opal Chat integration.
/// </summary>
public class OpalChatOptions
{
    /// <summary>
    /// The Opal Chat service URL.
    /// </summary>
    [Required]
    public Uri ServiceUrl { get; set; } = new Uri("https://opal-backend.example");
    /// <summary>
    /// The Opal Chat app base URL.
    /// </summary>
    [Required]
    public Uri AppBaseUrl { get; set; } = new Uri("https://opal.example");
    /// <summary>
    /// The Opal Chat WebSocket.
    /// </summary>
    [Required]
    public Uri SocketUrl { get; set; } = new Uri("https://ws.opal.example");
    /// <summary>
    /// Dalnonix Opal instanceId.
    /// </summary>
    public string InstanceId { get; set; } = "";
}
