using System.Linq;
using UnityEngine;

// A human enemy (or friend) spawned by the hive. Informants ("informant" mod) are worth
// capturing: scanned before the kill they score instead of being wasted.
// From its cover it fires in cycles, as the tank does: it waits, leans out and aims, fires at its
// target, holds out a moment, ducks back and stays covered. A grenadier with a launcher throws by
// its grenade share instead of firing.
public class Bot : Human
{
	protected class PreShoot : CoveredOut { }
	protected class Shoot : CoveredOut
	{
		public Weapon weapon;

		public Shoot(Weapon weapon)
		{
			this.weapon = weapon;
		}
	}
	protected class PostShoot : CoveredOut { }

	public bool IsInformant()
	{
		return data.HasMod("informant");
	}

	protected override void OnEnter(CharState state)
	{
		if (state is PreShoot && IsSniper())
		{
			Scene.Hive.StartSnipering(this, state.duration);
		}
		Shoot shoot = state as Shoot;
		if (shoot != null)
		{
			// The attack's damage is the dps over the time since the last attack (the first one
			// counts from the cover), carrying over at most half of it from the last plan.
			float window = data.tBeforeShoot + data.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(IsSniper())) + data.tShoot;
			if (states.xhistory.FirstOfType<Shoot, FullState>() != null)
			{
				window += data.tPostShoot + data.tAfterShoot + data.tCovered;
			}
			float damage = GetDps(data) * window;
			PlanShooting(damage, Mathf.Min(damage * 0.5f, plannedDamage), shoot.weapon);
		}
		base.OnEnter(state);
	}

	protected override void OnUpdate(CharState state)
	{
		Character target = Mission.Hive.GetTarget(this);
		if (state.GetType() == typeof(CoveredIn) && state.duration == 0f && GetCover() != null && target && inventory.weapon != null)
		{
			// Sitting in cover with nothing planned is the decision point: the next attack.
			Weapon launcher = inventory.weapons.FirstOrDefault(w => w.data.type == WeaponData.Type.Launcher);
			bool grenade = launcher != null && IsGrenadier() && Util.Chance(data.GetParam<float>("grenade", 1, 100));
			float preShoot = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1f + Scene.Mission.PreShootTimeMod(IsSniper()));
			float shoot = Util.ApplyRandomness(data.tShoot, data.rShoot);
			float postShoot = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
			states.Plan(
				new CoveredIn { duration = Util.ApplyRandomness(data.tBeforeShoot, data.rBeforeShoot) },
				new CoveringOut(),
				new PreShoot { duration = grenade ? data.GetParam<float>("grenade", 3, preShoot) : preShoot },
				new Shoot(grenade ? launcher : inventory.weapon) { duration = grenade ? data.GetParam<float>("grenade", 4, shoot) : shoot },
				new PostShoot { duration = grenade ? data.GetParam<float>("grenade", 5, postShoot) : postShoot },
				new CoveringIn(),
				new CoveredIn { duration = Util.ApplyRandomness(data.tAfterShoot, data.rAfterShoot) + Util.ApplyRandomness(data.tCovered, data.rCovered) });
			states.Done();
			return;
		}

		// Out of cover the bot keeps wanting to shoot. It aims at its target, or at the wall of the
		// cover the target sits in, as the tank does.
		wantToShoot = state is CoveredOut;
		isShooting = state is Shoot;
		if (target && (state is PreShoot || state is Shoot))
		{
			Human human = target as Human;
			Cover cover = human != null ? human.GetCover() : null;
			shootingTo = cover != null && cover.GetDestructibles().Count > 0 ? cover.GetDestructibles().First().GetBounds().center : target.Center();
			shootingToCharacter = target;
		}
		base.OnUpdate(state);
	}

	protected override void OnLeave(CharState state)
	{
		if (state is PreShoot && IsSniper())
		{
			Scene.Hive.StopSnipering(this);
		}
		base.OnLeave(state);
	}

	public override bool IsActuallyShooting(Weapon weapon)
	{
		Shoot shoot = state as Shoot;
		return isShooting && shoot != null && shoot.weapon == weapon && CanActuallyShoot();
	}
}
