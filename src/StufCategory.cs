/// <summary>
/// Store tabs; the UI passes the tab as an int, so the order is wired into the scene.
/// </summary>
public enum StufCategory
{
    Character,
    Skin,
    Boost,
    Case,
    Money
}
