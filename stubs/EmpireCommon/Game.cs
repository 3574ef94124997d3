// Stand-in for the game's map-maker API (the game is not here): the game's values, its unit data
// and its progress display, all answered by the game.
using System.Collections.Generic;

namespace com.kbs.common.thread
{
	/// <summary>
	/// Takes the progress lines that the game shows.
	/// </summary>
	public interface StringPollerI
	{
		void addMessage(string message);
	}
}

namespace com.kbs.empire.common.game
{
	/// <summary>
	/// A unit placed on the map; owner_ -1 is nobody.
	/// </summary>
	public class TempUnitStruct
	{
		public string utype_;
		public int lx_;
		public int ly_;
		public int owner_ = -1;
		public bool is_important_;
		public bool is_capital_;
		public int prod_eff_;
		public string spec_;
	}
}

namespace com.kbs.empire.common.game.proc
{
	public class CGameMapParameters
	{
		/// <summary>
		/// Number of players.
		/// </summary>
		public int numPositions_;
		/// <summary>
		/// Cities each player starts with, or null for one each.
		/// </summary>
		public int[] numStartingCities_;
		public bool needCapitals_;
		public bool needImportant_;
		public int numImportant_;
	}

	public interface WBQueryI
	{
		UnitQueryI getUnitInfo(string unitType);
	}

	public interface UnitQueryI
	{
		/// <summary>
		/// The unit types this unit builds.
		/// </summary>
		List<string> produceables();
	}
}
