/*
 * Saves upgrade progress as a map from entity id to node id to Upgrade and moves each Upgrade from
 * started to completed. InitUpgrade stores an entry that is either idle or timed to finish at
 * server time plus the node's upgradeTime. RunUpgrade starts a timed entry and forces an Update
 * pass. Update asks each unfinished Upgrade to check its timer and raises onUpgradeCompleted for
 * any that just finished. completePlayed then stays false, which lets GetJustCompletedUpgrade find
 * them. The summary methods fold a tree's completed nodes into a fresh node object.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.RuntimeDataProtection;

public class UpgradesSave : BaseSave<UpgradesSave, UpgradesSave.Controller>
{
	/// <summary>
	/// With hasBeenStartedContinuous set, the upgrade runs on a timer ending at finishTime in UTC
	/// ticks; otherwise it stays idle until Complete finishes it directly.
	/// </summary>
	public class Upgrade
	{
		public string treeId;
		public string nodeId;
		public bool completed;
		public long finishTime;
		public int numAttempts;

		public bool hasAwardedHP = false;

		//For Continuous upgrades
		//     or upgrades that have been bought, but not upgrading.
		public bool hasBeenStartedContinuous = true;

		//This is done, because the "Finish Time" cannot take into account
		//     the time between, when it's completed and when the player is
		//     given the satisfaction of the completion.
		private DateTime _completedSafeTime = DateTime.MinValue;

		//XmlIgnore because we do not want this in the save file, but we do in the true data holder.
		[XmlIgnore] public bool completePlayed = true;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor; completePlayed is not serialized, so
		/// loaded upgrades have it true.
		/// </summary>
		public Upgrade() {}

		public Upgrade(string treeId, string nodeId, long finishTime, bool runContinuous)
		{
			this.treeId = treeId;
			this.nodeId = nodeId;
			this.finishTime = finishTime;
			this.hasBeenStartedContinuous = runContinuous;
			_completedSafeTime = DateTime.MinValue;
		}

		/// <summary>
		/// Returns zero when completed or idle. Without server time it returns TimeSpan.MaxValue,
		/// so a running upgrade cannot finish until server time is available.
		/// </summary>
		public TimeSpan GetUpgradeTimeLeft()
		{
			if (completed || !hasBeenStartedContinuous)
				return TimeSpan.Zero;

			return (Util.IsServerTimeAvailable()) ? new DateTime(finishTime) - Util.ReliableUtcNow : TimeSpan.MaxValue;
		}

		public bool IsUpgrading()
		{
			return this.hasBeenStartedContinuous && !completed && GetUpgradeTimeLeft().Ticks > 0;
		}

		public void Attempt()
		{
			numAttempts++;
		}

		/// <summary>
		/// A running upgrade gets finishTime 0, which UpdateState treats as done on its next pass;
		/// an idle one completes at once. Quest events fire in both cases.
		/// </summary>
		public void Complete()
		{
			if (this.hasBeenStartedContinuous)
				this.finishTime = 0L;
			else
				CompleteEndUpgrade();

			GQuestWrapper.Instance.QuestEventOccured("general_upgrade", 1);
			if (GQuestWrapper.Instance.WeaponUpgrade)
				GQuestWrapper.Instance.QuestEventOccured("weapon_upgrade", 1);
			else
				GQuestWrapper.Instance.QuestEventOccured("suit_upgrade", 1);

			GQuestWrapper.Instance.HasBeenUpgraded = true;
		}

		/// <summary>
		/// Returns true only on the call that moves a running upgrade to completed, either because
		/// its timer ran out or because Complete zeroed finishTime.
		/// </summary>
		public bool UpdateState()
		{
			if (this.hasBeenStartedContinuous && !completed)
			{
				if (GetUpgradeTimeLeft().Ticks <= 0 || finishTime == 0)
					return CompleteEndUpgrade();
			}
			return false;
		}

		private bool CompleteEndUpgrade()
		{
			completed = true;
			completePlayed = false;
			return completed;
		}
		
		public UpgradeTreeData.NodeData GetNodeData()
		{
			return Singleton.data.upgradeTrees[treeId].GetNode(nodeId);
		}
	}
	
	public class Controller : BaseSave<UpgradesSave, Controller>.BaseController
	{
		public Controller() : base() {}
		
		// helpers
		
		public bool IsUpgraded(string entityId, UpgradeTreeData.NodeData node)
		{
			Upgrade up = GetUpgrade(entityId, node);
            
			if (up != null && up.completed)	
				return true;
         
			return false;
		}
		
		/// <summary>
		/// Returns the longest remaining time, not a sum: upgrades with 5 and 12 minutes left give
		/// 12, and none running gives 0.
		/// </summary>
		public float GetTotalUpgradeTimeLeftInMinutes()
		{
			//We use minutes instead of seconds, because of rounding
			float longestUpgradeTime = 0.0f;

			foreach (string key in _save.upgrades.Keys)
			{
				var valueDict = _save.upgrades[key];
				foreach (var subValue in valueDict.Values)
				{
					if (subValue.IsUpgrading())
					{
						TimeSpan timeLeft = subValue.GetUpgradeTimeLeft();
						float minutes = (float) timeLeft.TotalMinutes;

						if (longestUpgradeTime < minutes)
							longestUpgradeTime = minutes;
					}
				}
			}
			return longestUpgradeTime;
		}

		/// <summary>
		/// Writes the entity key into entityId only when an upgrade is found; entityId is unchanged
		/// when the method returns null.
		/// </summary>
		public Upgrade GetJustCompletedUpgrade(ref string entityId)
		{
			foreach (var keyValue in _save.upgrades)
			{
				foreach (Upgrade upgrade in keyValue.Value.Values)
				{
					if (upgrade.completed && !upgrade.completePlayed)
					{
						entityId = keyValue.Key;
						return upgrade;
					}
				}
			}

			return null;
		}
		
		public int GetTotalUpgradesInProcessCount()
		{
			int count = 0;
			foreach (var value in _save.upgrades.Values)
				foreach (var subValue in value.Values)
					if (subValue.IsUpgrading())
						count++;

			return count;
		}
		
		public int GetUpgradesInProcessCount(string entityId)
		{
			XmlDictionary<string, Upgrade> entityUpgrades = null;
			if (_save.upgrades.TryGetValue(entityId, out entityUpgrades) && entityUpgrades != null)
			{
				return entityUpgrades.Count(u => u.Value.IsUpgrading());
			}
			
			return 0;
		}

		public Upgrade GetUpgrade(string entityId, UpgradeTreeData.NodeData node)
		{
			XmlDictionary<string, Upgrade> entityUpgrades = null;
			if (_save.upgrades.TryGetValue(entityId, out entityUpgrades) && entityUpgrades != null)
			{
				Upgrade u = null;
				
				// Entries are keyed by node id alone, so the stored tree and node ids must also
				// match the requested node.
				if (entityUpgrades.TryGetValue(node.nodeId, out u) && u != null && u.nodeId == node.nodeId && u.treeId == node.treeId)	
				{
					return u;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Replaces any existing entry for the node, which resets completion and attempts. With
		/// doRun, an upgradeTime of 90 finishes 90 seconds from now; otherwise finishTime is 0 and
		/// the upgrade is idle.
		/// </summary>
		public Upgrade InitUpgrade(string entityId, UpgradeTreeData.NodeData node, bool doRun = false)
		{
            XmlDictionary<string, Upgrade> entityUpgrades = null;
			if (!_save.upgrades.TryGetValue(entityId, out entityUpgrades) || entityUpgrades == null)
			{
				entityUpgrades = new XmlDictionary<string, Upgrade>();
				_save.upgrades.Add(entityId, entityUpgrades);
			}

			long finishTime = (doRun)
				? (Util.ReliableUtcNow + new TimeSpan(0, 0, node.upgradeTime)).Ticks
				: 0L;

			Upgrade u = new Upgrade(node.treeId, node.nodeId, finishTime, doRun);
            
			entityUpgrades[node.nodeId] = u;
			flush = true;
			return u;
		}

		public Upgrade RunUpgrade(string entityId, UpgradeTreeData.NodeData node)
		{
			Upgrade u = InitUpgrade(entityId, node, true);
			// The forced pass completes an upgrade with upgradeTime 0 at once and raises
			// onUpgradeCompleted before returning.
			Update(true);
			flush = true;
			return u;
		}
		
		public void Update(bool force)
		{
			if (!force && !Util.DoRarely(this, "updating_upgrades", 1))
				return;
			
			foreach (var entityUpgrades in _save.upgrades)
			{
				foreach (var upgradePair in entityUpgrades.Value)
				{
					Upgrade u = upgradePair.Value;
					
					if (!u.completed)
					{
						if (u.UpdateState())
						{
							flush = true;
							Singleton.events.onUpgradeCompleted(entityUpgrades.Key, u);
						}
					}
				}
			}
			
		}

		/// <summary>
		/// BreakThrough nodes are skipped. Counted nodes raise summedNodesMax, and completed nodes
		/// are summed into the result. An unknown treeId returns the empty T.
		/// </summary>
		public T GetSummaryUpgrade<T>(string treeId, string entityId) where T : UpgradeTreeData.NodeData, new()
		{
			T summaryStat = new T();
			
			UpgradeTreeData persistentTree;
			Singleton.data.upgradeTrees.TryGetValue(treeId, out persistentTree);
			
			if (persistentTree != null)
			{
				List<UpgradeTreeData.NodeData> allNodes = persistentTree.GetAllNodes().ToList();
				foreach (var node in allNodes)
				{
					if (node.GetUpgradeType() == UpgradeTreeData.UpgradeType.BreakThrough)
						continue;
					
					if (node.ShouldCountThisNode())
						summaryStat.summedNodesMax++;
						
					if (node.IsCompleted(entityId))
					{
						summaryStat.Sum(node);
					}
				}
				
				
			}
			
			return summaryStat;
			
		}

		public UpgradeTreeData.WeaponNodeData GetSummaryWeaponUpgrade(string weaponId)
		{
			return GetSummaryUpgrade<UpgradeTreeData.WeaponNodeData>(Singleton.data.weapons[weaponId].upgradeTreeId, weaponId);
		}

		public UpgradeTreeData.CostumeNodeData GetSummaryCostumeUpgrade(string costumeId)
		{
			return GetSummaryUpgrade<UpgradeTreeData.CostumeNodeData>(Singleton.data.costumes[costumeId].upgradeTreeId, costumeId);
		}

		public UpgradeTreeData.StatNodeData GetSummaryStatsUpgrade()
		{
			return GetSummaryUpgrade<UpgradeTreeData.StatNodeData>("stats", "player");
		}

		public int GetSuitUpgradesLevel()
		{
			return Singleton.data.statsUpgradeSumNode.summedNodes;
		}

		//These are needed to clean the save xml for legacy saves that contain stats that have been reset/removed.
		public void CheckPersistance()
		{
			// Keys are collected per entity and removed after enumeration, because removing during
			// enumeration would throw. An entry is removed when its tree is missing or no longer
			// has that node.
			List<string> forDeleting = new List<string>();
			foreach (XmlDictionary<string, Upgrade> entityUpgrades in _save.upgrades.Values)
			{
				foreach (KeyValuePair<string, Upgrade> kv in entityUpgrades)
				{
					UpgradeTreeData data = null;
					if (!Singleton.data.upgradeTrees.TryGetValue(kv.Value.treeId, out data) || data == null || !data.HasNode(kv.Key))
						forDeleting.Add(kv.Key);
				}
				
				for (int i = 0; i < forDeleting.Count; i++)
					entityUpgrades.Remove(forDeleting[i]);
				
				forDeleting.Clear();
			}
		}
	}

	// save file

	public XmlDictionary<string, XmlDictionary<string, Upgrade>> upgrades = new XmlDictionary<string, XmlDictionary<string, Upgrade>>();
}
