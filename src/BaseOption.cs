/// <summary>
/// A name/value row; each subclass turns its rows into static settings in Process.
/// </summary>
public class BaseOption : BaseData {
	public string name;
	public string value;
}
