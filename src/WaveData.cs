/// <summary>
/// A wave of a mission: the stage it belongs to and its number within the stage.
/// </summary>
public class WaveData : BaseData {
	public int stage;
	public int wave;
}
