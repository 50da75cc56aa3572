/// <summary>
/// Eleven standard user folders, from Contacts through Videos.
/// </summary>
public enum KnownFolder
{
	Contacts,
	Desktop,
	Documents,
	Downloads,
	Favorites,
	Links,
	Music,
	Pictures,
	SavedGames,
	SavedSearches,
	Videos,
}
