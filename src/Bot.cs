// A human enemy (or friend) spawned by the hive. Informants ("informant" mod) are worth
// capturing: scanned before the kill they score instead of being wasted.
public class Bot : Human
{
	public bool IsInformant()
	{
		return data.HasMod("informant");
	}
}
