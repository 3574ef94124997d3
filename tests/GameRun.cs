using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.kbs.empire.common.game;
using com.kbs.empire.common.game.hints;
using com.kbs.empire.common.game.proc;
using com.kbs.empire.worldbuild.common.proc;
using Example;

// LandMassStruct numbers masses from one static counter, so builds must not run side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MapMaker400Tests
{
	/// <summary>
	/// One build as the game runs it: settings set by attribute, then getMapMaker, prepare and run,
	/// with the example's host classes as the game's part.
	/// </summary>
	public class GameRun
	{
		public int width_ = 40;
		public int height_ = 30;
		public bool hwrap_;
		public bool vwrap_;
		public readonly CDLLHints hints_ = new MapMaker400().getMapHints();
		public readonly CGameMapParameters mparams_ = new CGameMapParameters { numPositions_ = 4, needCapitals_ = true };
		public readonly Poller poller_ = new Poller(TextWriter.Null);
		public readonly MapCallback callback_ = new MapCallback();
		public readonly string logpath_ = Path.Combine(AppContext.BaseDirectory, "logs");
		public readonly string logname_ = Guid.NewGuid() + ".log";

		public GameRun(params string[] settings)
		{
			foreach (string setting in settings)
			{
				string[] kv = setting.Split('=');
				hints_.setValue(kv[0], kv[1]);
			}
		}

		public GameRun build()
		{
			Directory.CreateDirectory(logpath_);
			CMapMaker maker = new MapMaker400().getMapMaker();
			maker.prepare(width_, hwrap_, height_, vwrap_, hints_, mparams_, new UnitData(), poller_, callback_,
				logpath_, logname_, 0);
			maker.run();
			return this;
		}

		public string terrain(int x, int y)
		{
			return callback_.map_[x + y * width_].terrainType_;
		}

		public string log()
		{
			return File.ReadAllText(Path.Combine(logpath_, logname_));
		}

		public List<TempUnitStruct> cities()
		{
			return callback_.cities_;
		}

		public List<TempUnitStruct> nonCapitals()
		{
			return callback_.cities_.Where(c => !c.is_capital_).ToList();
		}

		public int important()
		{
			return callback_.cities_.Count(c => c.is_important_);
		}

		/// <summary>
		/// Amounts of the squares that hold resources, with their locations.
		/// </summary>
		public List<(int x, int y, uint amount)> resources()
		{
			var found = new List<(int x, int y, uint amount)>();
			for (int i = 0; i < callback_.map_.Count; i++)
				if (callback_.map_[i].resources_ > 0)
					found.Add((i % width_, i / width_, callback_.map_[i].resources_));
			return found;
		}
	}
}
