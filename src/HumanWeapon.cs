using System.Collections.Generic;
using UnityEngine;

// The model of the weapon a human holds: one model per hand ("weapon1" and "weapon2" parts of the
// weapon model), put on the hand dummies (aim1, aim2) or the character itself. Muzzles are the
// models' "muzzle" children, or the dummies when there is no model.
public class HumanWeapon : MonoBehaviour
{
	private readonly List<GameObject> _models = new List<GameObject>();
	private GameObject _instance;

	public void Attach(Weapon weapon)
	{
		DropWeapon();
		if (weapon.model == null)
		{
			return;
		}

		_instance = weapon.InstantiateModel();
		Transform hand = Dummy(0);
		_instance.transform.parent = hand;
		_instance.transform.localPosition = Vector3.zero;
		_instance.transform.localRotation = Quaternion.identity;

		GameObject first = Util.FindChildInHierarchy(_instance, "weapon1");
		GameObject second = Util.FindChildInHierarchy(_instance, "weapon2");
		_models.Add(first ? first : _instance);
		if (second)
		{
			_models.Add(second);
			second.transform.parent = Dummy(1);
			second.transform.localPosition = Vector3.zero;
		}
		weapon.SetupModel(first, second);
	}

	private Transform Dummy(int barrel)
	{
		GameObject dummy = Util.FindChildInHierarchy(gameObject, barrel == 0 ? "aim1" : "aim2");
		if (!dummy && barrel != 0)
		{
			dummy = Util.FindChildInHierarchy(gameObject, "aim1");
		}
		return dummy ? dummy.transform : transform;
	}

	public int GetNumWeapons()
	{
		return _models.Count;
	}

	public GameObject GetWeaponModel(int i)
	{
		return _models[i];
	}

	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		if (_models.Count == 0)
		{
			return Dummy(barrel);
		}
		GameObject model = _models[Mathf.Clamp(barrel, 0, _models.Count - 1)];
		GameObject muzzle = Util.FindChildInHierarchy(model, "muzzle");
		return muzzle ? muzzle.transform : model.transform;
	}

	// The held models fall away from the hands, as a dying character lets go of them.
	public void DropWeapon()
	{
		foreach (var model in _models)
		{
			if (model && model.transform.parent != null)
			{
				model.transform.parent = null;
				Rigidbody body = Util.GetOrAddComponent<Rigidbody>(model);
				body.isKinematic = false;
				Destroy(model, 5);
			}
		}
		_models.Clear();
		_instance = null;
	}
}
