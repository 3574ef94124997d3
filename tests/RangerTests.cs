/*
 * Checks the helpers used during placement: random and spiral rangers hand out each position once
 * and then null, cities sort by distance the short way round a wrapping map, and a land mass keeps
 * one entry per city id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.kbs.empire.common.game.map;
using com.kbs.empire.common.util.random;
using WB400Utils;
using Xunit;

namespace MapMaker400Tests
{
	public class RangerTests
	{
		/// <summary>
		/// Seeded from the tick count, so every run differs; the tests assert only properties that
		/// do not depend on the order.
		/// </summary>
		private static readonly CMTRandom RANDOM = new CMTRandom(Environment.TickCount);

		[Fact]
		public void RandomRangerGivesEachCellOnceThenNull()
		{
			// The ranges are inclusive: x from 0 to 2 and y from 0 to 1 give six cells.
			RandomRanger ranger = new RandomRanger(0, 2, 0, 1, RANDOM);
			var cells = new List<(int, int)>();
			for (int i = 0; i < 6; i++)
			{
				int[] cell = ranger.getValue();
				cells.Add((cell[0], cell[1]));
			}

			// The cells are sorted before comparing, because the ranger returns them in random
			// order.
			Assert.Equal(new[] { (0, 0), (0, 1), (1, 0), (1, 1), (2, 0), (2, 1) }, cells.OrderBy(c => c));
			Assert.Null(ranger.getValue());
		}

		[Fact]
		public void CityStructLocSortPutsNearestFirstTheShortWayRound()
		{
			var cities = new List<CityStruct>
			{
				new CityStruct(0, new CLoc(5, 5), 100),
				new CityStruct(1, new CLoc(3, 5), 100),
				new CityStruct(2, new CLoc(9, 5), 100)
			};

			// From x 0 on a 10-wide map that wraps horizontally, x 9 is 1 step away, x 3 is 3 and
			// x 5 is 5, giving the order 2, 1, 0.
			cities.Sort(new CityStructLocSort(new CLoc(0, 5), new CMapUtil(10, true, 10, false)));

			Assert.Equal(new[] { 2, 1, 0 }, cities.Select(c => c.cid_));
		}

		[Fact]
		public void SpiralRangerGivesRingsInOrderWithinItsRange()
		{
			// Radius 2 covers a 5 x 5 block, 25 offsets in all, returned ring by ring outward from
			// the centre.
			SpiralRanger ranger = new SpiralRanger(2, RANDOM);
			var offsets = new List<(int x, int y)>();
			for (int[] value = ranger.getValue(); value != null; value = ranger.getValue())
				offsets.Add((value[0], value[1]));
			var rings = offsets.Select(o => Math.Max(Math.Abs(o.x), Math.Abs(o.y))).ToList();

			Assert.Equal(25, offsets.Distinct().Count());
			Assert.Equal(25, offsets.Count);
			Assert.Equal(rings.OrderBy(r => r), rings);
			Assert.Equal(2, rings.Max());
			Assert.Null(ranger.getValue());
		}

		[Fact]
		public void LandMassIgnoresACityItHolds()
		{
			LandMassStruct mass = new LandMassStruct(true);
			mass.AddCity(new CityStruct(7, new CLoc(1, 1), 100));
			mass.AddCity(new CityStruct(7, new CLoc(2, 2), 90));

			// A second city with the same id 7 does not add a second entry.
			Assert.Single(mass.cities_);
		}
	}
}
