// Stands in for the CMS host: marks a product's own menu provider.
namespace EPiServer.Shell.Navigation.Internal;

public interface IEPiProductMenuProvider;
