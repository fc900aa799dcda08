/*
 * Holds the numeric priorities that order intents, which SimulationRunner resolves from the lowest
 * value up, and a rank table for item types. GetPriority returns the rank registered for a type,
 * or 0 otherwise. The lookup matches the exact type, so a subclass of a listed item gets 0.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Objects.Items;

namespace BrivoRo.Animo.Simulation.Intents
{
	public static class IntentPriority
	{
		static IntentPriority()
		{
			ItemPrioritiesByType[typeof(AxeItem)] = 1;
			ItemPrioritiesByType[typeof(BatItem)] = 1;
			ItemPrioritiesByType[typeof(BallItem)] = 1;
			ItemPrioritiesByType[typeof(BlockMakerItem)] = 1;
			ItemPrioritiesByType[typeof(FireGunItem)] = 1;
			ItemPrioritiesByType[typeof(WaterGunItem)] = 1;
			ItemPrioritiesByType[typeof(ShovelItem)] = 1;
			ItemPrioritiesByType[typeof(FakeAgentItem)] = 2;
			ItemPrioritiesByType[typeof(FluteItem)] = 2;
			ItemPrioritiesByType[typeof(CrystalItem)] = 2;
			ItemPrioritiesByType[typeof(TreeItem)] = 2;
			ItemPrioritiesByType[typeof(AppleItem)] = 2;
			ItemPrioritiesByType[typeof(FlowerSeedItem)] = 2;
			ItemPrioritiesByType[typeof(FlowerItem)] = 3;
			ItemPrioritiesByType[typeof(FireItem)] = 100;
		}

		public static int GetPriority(Type type)
		{
			int priority;
			if (ItemPrioritiesByType.TryGetValue(type, out priority))
			{
				return priority;
			}
			return 0;
		}

		public const int MoveObject = 0;

		public const int CreateObject = 1000;

		/// <summary>
		/// Equal to CreateObject and GrabObject, so these intents share one bucket in the runner
		/// and are checked against each other for shared positions.
		/// </summary>
		public const int DeleteObject = 1000;

		public const int GrabObject = 1000;

		public const int UseItem = 2000;

		public const int NeverConflict = 100000;

		private static Dictionary<Type, int> ItemPrioritiesByType = new Dictionary<Type, int>();
	}
}
