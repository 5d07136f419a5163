/*
 * A hostage swaps the plain Staying state for Feared, playing a fear animation while feared and
 * calling for help at random. It takes no damage. When rescued, it reports to the score, thanks
 * the player and walks to a point 3 units behind the player against the mission's fighting
 * direction.
 */
using UnityEngine;
using Zenmetor.Localization;

public class Hostage : Human {
	
	protected class Feared : Staying {}
	
	protected override CharState Specify(CharState state) {
		// An exact type match, so Feared and other Staying subclasses go to the base.
		if (state.GetType() == typeof(Staying)) {
			return new Feared();
		}
		return base.Specify(state);
	}
	
	protected override void OnEnter(CharState state) {
		if (state is Feared) {
			StartAnimatorAction(AnimatorActions.Fear);
		}
		
		base.OnEnter(state);
	}
	
	protected override void OnUpdate(CharState state) {
		if (state is Feared) {
			var texts = new string[] { Strings.GetString("Help!"), Strings.GetString("Help me!"), Strings.GetString("Save me!") };
			// One localized line is reported when Util.ChancePerTime passes for the "on_hurt_text"
			// key.
			if (Util.ChancePerTime(20, this, "on_hurt_text", 1)) {
				Report(Util.RandomFrom(texts));
			}
		}
		
		base.OnUpdate(state);		
	}

	protected override void OnLeave(CharState state) {
		if (state is Feared) {
			FinishAnimatorAction();
		}
		
		base.OnLeave(state);
	}
	
	public void OnWasRescued() {
		Scene.Score.OnHostageWasRescued(this);
		var texts = new string[] { Strings.GetString("Thanks!"), Strings.GetString("I am free!"), Strings.GetString("Freedom!"), Strings.GetString("Thanks for rescuing me!"), Strings.GetString("Thanks for saving me!"), Strings.GetString("Finally, I am free!") };
		Report(Util.RandomFrom(texts));
		MoveTo(Scene.Player.transform.position - 3 * Scene.Mission.FightingDir());
	}
	
	/// <summary>
	/// Returning 0 makes every hit harmless.
	/// </summary>
	protected override float ModifyDamage(float damage, DamageInfo info) {
		return 0;
	}
}
