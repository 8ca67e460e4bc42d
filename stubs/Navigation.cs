// Stands in for the CMS host: the menu that add-ons extend.
namespace EPiServer.Shell.Navigation;

public interface IMenuProvider
{
    IAsyncEnumerable<MenuItem> GetMenuItemsAsync(CancellationToken cancellationToken);
}

public enum MenuItemAlignment
{
    Left,
    Right
}

public class MenuItem(string text, string path)
{
    public string Text { get; set; } = text;

    public string Path { get; set; } = path;

    public string? Url { get; set; }

    public int SortIndex { get; set; }

    public string? AuthorizationPolicy { get; set; }

    public string? IconName { get; set; }

    public MenuItemAlignment Alignment { get; set; }

    public string? ToolTip { get; set; }
}

public class UrlMenuItem : MenuItem
{
    public UrlMenuItem(string text, string path, string url) : base(text, path)
    {
        Url = url;
    }
}
