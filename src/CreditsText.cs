/// <summary>
/// Holds the credit strings as static fields filled from ResourceStrings when the class is first
/// used; CreditsScreen draws CreditsLines one per row.
/// </summary>
internal sealed class CreditsText
{
    public CreditsText()
    {

    }

	public static string CreditsTitle = ResourceStrings.GetString(-921619546);
    public static string[] SongNames = new string[] 
    {
        ResourceStrings.GetString(-921619569),
        ResourceStrings.GetString(-921619462)
    };

	/// <summary>
	/// Order here is the on-screen order. Each string.Empty entry is a blank row that still takes
	/// spacing and counts toward CreditsScreen's wrap length.
	/// </summary>
	public static string[] CreditsLines = new string[] 
    {
        ResourceStrings.GetString(-921619480),
        string.Empty,
        ResourceStrings.GetString(-921619498),
        ResourceStrings.GetString(-921619516),
        string.Empty,
        ResourceStrings.GetString(-921619423),
        ResourceStrings.GetString(-921619430),
        string.Empty,
        ResourceStrings.GetString(-921619454),
        ResourceStrings.GetString(-921619343),
        string.Empty,
        ResourceStrings.GetString(-921619366),
        ResourceStrings.GetString(-921619383),
        ResourceStrings.GetString(-921619277),
        string.Empty,
        ResourceStrings.GetString(-921619301),
        ResourceStrings.GetString(-921619306)
    };
}
