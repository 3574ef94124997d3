using System.Collections.Generic;
using System.IO;
using com.kbs.common.thread;
using com.kbs.empire.common.game;
using com.kbs.empire.common.game.map;
using com.kbs.empire.common.game.proc;
using EmpireCommon.com.kbs.empire.worldbuild.common.proc;

namespace Example
{
	/// <summary>
	/// The game's progress display: keeps every line and writes it to out_.
	/// </summary>
	public class Poller : StringPollerI
	{
		public readonly List<string> messages_ = new List<string>();
		private readonly TextWriter out_;

		public Poller(TextWriter output)
		{
			out_ = output;
		}

		public void addMessage(string message)
		{
			messages_.Add(message);
			out_.WriteLine(message);
		}
	}

	/// <summary>
	/// The game's side of the hand-over: keeps the finished map and cities.
	/// </summary>
	public class MapCallback : MapCallbackI
	{
		public List<CMapSquare> map_;
		public List<TempUnitStruct> cities_;

		public void gotMapAndCities(List<CMapSquare> map, List<TempUnitStruct> cities, List<TempUnitStruct> units,
			StringPollerI distributor)
		{
			map_ = map;
			cities_ = cities;
		}
	}

	/// <summary>
	/// The game's unit data: the city ("CI") builds a short list of unit types.
	/// </summary>
	public class UnitData : WBQueryI, UnitQueryI
	{
		public static readonly List<string> CITY_PRODUCEABLES = new List<string> { "A", "F", "D", "T", "S", "B" };

		public UnitQueryI getUnitInfo(string unitType)
		{
			return this;
		}

		public List<string> produceables()
		{
			return CITY_PRODUCEABLES;
		}
	}
}
