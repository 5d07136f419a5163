/*
 * Loads global mission tuning from name/value option rows into static lists and numbers that every
 * mission shares. Process switches on the row's name and parses its value, and it ignores names it
 * does not know. A later row with the same name replaces the earlier result.
 * MissionData.powerRatiosList falls back to powerRatios when a mission has no ratios of its own.
 */
using System.Globalization;
using System.Linq;
using System.Collections.Generic;

public class MissionOption : BaseOption {
	public override void Process() {
		switch (name) {
		// Float lists use the invariant culture, so decimal points parse the same under any
		// locale.
		case "powerRatios":			powerRatios = Util.HumanListToList(value).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); break;
		case "durationPenalties":	durationPenalties = Util.HumanListToList(value).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); break;
		case "intensityMods":		intensityMods = Util.HumanListToList(value).Select(s => int.Parse(s)).ToList(); break;
		case "healthMods":			healthMods = Util.HumanListToList(value).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); break;
		case "tPreShootMod":		tPreShootMod = Util.HumanListToList(value).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); break;
		case "tSniperPreShootMod":	tSniperPreShootMod = Util.HumanListToList(value).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList(); break;

		case "modCapFrom":			modCapFrom = Util.ConvertGeneric<float>(value); break;
		case "modCapTo":			modCapTo = Util.ConvertGeneric<float>(value); break;
		case "modCapLow":			modCapLow = Util.ConvertGeneric<float>(value); break;
		}
	}

	/// <summary>
	/// These stay null, or zero for the floats, until a matching option row is processed.
	/// </summary>
	public static List<float> powerRatios { get; private set; }
	public static List<float> durationPenalties { get; private set; }
	public static List<int> intensityMods { get; private set; }
	public static List<float> healthMods { get; private set; }
	public static List<float> tPreShootMod { get; private set; }
	public static List<float> tSniperPreShootMod { get; private set; }
	public static float modCapFrom { get; private set; }
	public static float modCapTo { get; private set; }
	public static float modCapLow { get; private set; }
}
