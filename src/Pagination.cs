/// <summary>
/// The selected page, which PageController turns into a click on the matching child (0 for "One"
/// up to 4 for "Five"). Nothing changes it yet, so it keeps the default 0.
/// </summary>
public class Pagination
{
    public static int counter;
}
