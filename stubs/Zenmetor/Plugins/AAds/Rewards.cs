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
	}
}
