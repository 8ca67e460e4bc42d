/*
 * Supplies a single menu entry for the assistant, and only when the instance checker reports a
 * configured instance. Otherwise the sequence is empty and no entry appears.
 */
using System.Runtime.CompilerServices;
using EPiServer.Framework.Localization;
using EPiServer.Shell.Navigation;
using EPiServer.Shell.Navigation.Internal;

namespace Dalnonix.Cms.OpalChat;

#pragma warning restore EPSD2003

/// <summary>
/// Main menu
/// </summary>
internal class MenuProvider(
    LocalizationService localizationService,
    IOpalInstanceChecker opalInstanceChecker) : IMenuProvider, IEPiProductMenuProvider
{
    private const string MenuPath = "/global/dalnonix.opalchat";
    private readonly LocalizationService _localizationService = localizationService;
    private readonly IOpalInstanceChecker _opalInstanceChecker = opalInstanceChecker;

    public async virtual IAsyncEnumerable<MenuItem> GetMenuItemsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var hasOpalInstance = await _opalInstanceChecker.HasOpalInstanceAsync(cancellationToken);
        if (hasOpalInstance == false)
        {
            // Breaking before any yield leaves the enumeration empty, so the menu shows nothing
            // rather than a disabled entry.
            yield break;
        }

        // Both labels fall back to the given default text when no translation exists. The edit
        // policy hides the entry from users lacking CMS edit rights, and the low sort index places
        // it ahead of entries with higher indices.
        yield return new UrlMenuItem(
            _localizationService.GetString("/opalchat/menuitem/label", "Ask Mark"),
            MenuPath,
            "#dalnonix-opalchat")
        {
            SortIndex = -1000,
            AuthorizationPolicy = "episerver:cmsedit",
            IconName = "folders",
            Alignment = MenuItemAlignment.Right,
            ToolTip = _localizationService.GetString("/opalchat/menuitem/tooltip", "Ask Mark Anything")
        };
    }
}
