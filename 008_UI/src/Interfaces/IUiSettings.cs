namespace UI.Interfaces;

/// <summary>
/// The application settings as the shared UI sees them; the Studio registers its settings under
/// this interface.
/// </summary>
public interface IUiSettings
{
}
