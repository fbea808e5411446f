// Stand-in for the project's hidden string table, which is not part of the source. It decodes
// nothing: every id gives a fixed label made from the id itself, "R" followed by its eight hex
// digits (-921619641 gives "RC9113347"). Asset, cue, variable and XML names follow from these labels.
internal static class ResourceStrings
{
    public static string GetString(int id)
    {
        return "R" + id.ToString("X8");
    }
}
