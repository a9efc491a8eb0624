/// <summary>
/// Enumerates four focus categories, each with an explicit integer value from zero.
/// </summary>
public enum FocusTarget
{
    Riche = 0,
    Militaire = 1,
    Croyant = 2,
    Pauvre = 3,
}
