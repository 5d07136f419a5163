using System;
using UnityEngine;

/// <summary>
/// The player's wallet. It holds the hard-currency balance (the profile only keeps a copy) and a
/// mirror of the soft currency, and stores both in its own file in the data folder. The wallet
/// service behind it is a local one here.
/// </summary>
public static class GWalletHelper
{
	public class Wallet
	{
		public int hardBalance;
		public int softBalance;
	}

	private const string FileName = "wallet.xml";

	private static Wallet _wallet;
	private static string _loadedFrom;
	private static GameObject _listener;

	/// <summary>
	/// The listener gets "onGWalletBalanceChanged" whenever the balance changes.
	/// </summary>
	public static void Init(GameObject listener)
	{
		_listener = listener;
		Load();
	}

	public static int GetBalance()
	{
		return wallet.hardBalance;
	}

	public static void AddCurrency(int amount, string type, string source)
	{
		wallet.hardBalance += amount;
		Changed();
	}

	/// <summary>
	/// The caller checks the balance first.
	/// </summary>
	public static void SubtractCurrency(int amount, string type, string reason)
	{
		wallet.hardBalance -= amount;
		Changed();
	}

	public static void AddSoftCurrency(int amount, string type, string source)
	{
		wallet.softBalance += amount;
		Store();
	}

	public static void SubtractSoftCurrency(int amount, string type, string reason)
	{
		wallet.softBalance -= amount;
		Store();
	}

	private static Wallet wallet
	{
		get
		{
			// A new data folder (a new profile location) has its own wallet.
			if (_wallet == null || _loadedFrom != StorageManager.PersistentDataPath)
				Load();
			return _wallet;
		}
	}

	private static void Load()
	{
		_loadedFrom = StorageManager.PersistentDataPath;
		try
		{
			_wallet = (Wallet)StorageManager.ReadXml(FileName, typeof(Wallet));
		}
		catch (Exception)
		{
			_wallet = new Wallet();
		}
	}

	private static void Store()
	{
		StorageManager.WriteXml(FileName, _wallet);
	}

	private static void Changed()
	{
		Store();
		if (_listener != null)
			_listener.SendMessage("onGWalletBalanceChanged", SendMessageOptions.DontRequireReceiver);
	}
}
