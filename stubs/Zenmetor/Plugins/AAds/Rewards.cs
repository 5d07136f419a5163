// Stand-in for the maker's ad plugin rewards (Zenmetor.Plugins.AAds): the reward records the ad and
// offer-wall stand-ins would hand out. They hand out none unless a test simulates one.
using System;
using System.Collections.Generic;

namespace Zenmetor.Plugins.AAds
{
	public interface IReward
	{
		int Amount { get; }
		string Source { get; }
		string Type { get; }
		void Confirm();
	}

	public class RewardsReceivedEventArgs : EventArgs
	{
		public bool Successful;
		public List<IReward> Rewards = new List<IReward>();

		class Reward : IReward
		{
			public int Amount { get; set; }
			public string Source { get; set; }
			public string Type { get; set; }
			public void Confirm() { }
		}

		// Test hook: one successful reward of the given amount, source and currency type.
		public static RewardsReceivedEventArgs ForTest(int amount, string source, string type)
		{
			RewardsReceivedEventArgs e = new RewardsReceivedEventArgs { Successful = true };
			e.Rewards.Add(new Reward { Amount = amount, Source = source, Type = type });
			return e;
		}
	}
}
