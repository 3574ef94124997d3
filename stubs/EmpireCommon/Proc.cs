// Stand-in for the game's map-maker API (the game is not here): the factory, the generator's
// base class and the callback that gets the finished map.
using System;
using System.Collections.Generic;
using System.IO;
using com.kbs.common.thread;
using com.kbs.empire.common.game;
using com.kbs.empire.common.game.hints;
using com.kbs.empire.common.game.map;
using com.kbs.empire.common.game.proc;
using com.kbs.empire.common.util.log;
using com.kbs.empire.common.util.random;
using EmpireCommon.com.kbs.empire.worldbuild.common.proc;

namespace com.kbs.empire.worldbuild.common.proc
{
	/// <summary>
	/// What the game loads from the plug-in: its settings and a new generator.
	/// </summary>
	public abstract class CWorldBuilderFactory
	{
		public abstract CDLLHints getMapHints();

		public abstract CMapMaker getMapMaker();
	}

	public abstract class CMapMaker
	{
		protected CLogger logger_;
		protected CGameMapParameters mparams_;
		protected CMapUtil mapUtil_;
		protected List<CMapSquare> mapLocs_;
		protected List<TempUnitStruct> cities_;
		protected List<TempUnitStruct> units_;
		protected StringPollerI distributor_;
		protected MapCallbackI callback_;
		protected WBQueryI unitData_;
		protected CMTRandom random_;

		/// <summary>
		/// Stores the game's values and makes an empty map of mapWidth * mapHeight squares, row by row.
		/// </summary>
		public virtual void prepare(int mapWidth, bool horzWrap, int mapHeight, bool vertWrap
			, CDLLHints hints, CGameMapParameters mparams, WBQueryI unitData, StringPollerI distributor
				, MapCallbackI callback, string logpath, string logname, int logLevel)
		{
			mparams_ = mparams;
			unitData_ = unitData;
			distributor_ = distributor;
			callback_ = callback;
			mapUtil_ = new CMapUtil(mapWidth, horzWrap, mapHeight, vertWrap);
			mapLocs_ = new List<CMapSquare>();
			for (int i = 0; i < mapWidth * mapHeight; i++)
				mapLocs_.Add(new CMapSquare());
			logger_ = new CLogger(Path.Combine(logpath, logname));
			random_ = new CMTRandom(unchecked((int)DateTime.Now.Ticks));
			cities_ = new List<TempUnitStruct>();
			units_ = new List<TempUnitStruct>();
		}

		protected abstract void buildWorld();

		/// <summary>
		/// Called by the game to build the world.
		/// </summary>
		public void run()
		{
			buildWorld();
		}
	}
}

namespace EmpireCommon.com.kbs.empire.worldbuild.common.proc
{
	/// <summary>
	/// The game's side: gets the finished map squares, cities and units.
	/// </summary>
	public interface MapCallbackI
	{
		void gotMapAndCities(List<CMapSquare> map, List<TempUnitStruct> cities, List<TempUnitStruct> units,
			StringPollerI distributor);
	}
}
