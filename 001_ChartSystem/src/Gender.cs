/// <summary>
/// A patient's sex. The gender dropdowns list the options in this order, their index being cast
/// to and from this enum; UNKNOWN, index 0, is what a reset form shows.
/// </summary>
public enum Gender
{
    UNKNOWN = 0,
    MAN,
    WOMAN
}
