/// <summary>
/// Data record pairing a text id and a state text id with a chance value.
/// </summary>
public class BreakthroughChancesText : BaseData
{
    public string textId = string.Empty;
    public string stateTextId = string.Empty;
    public float chance;
}
