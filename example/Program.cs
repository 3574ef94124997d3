/*
 * Runs the map plug-in from the command line. It prints the plug-in's identity and its settings
 * tree, then applies key=value arguments either to the map parameters or to the plug-in's hints.
 * Next it prepares and runs a map maker. The callback collects the finished squares and cities,
 * and the poller collects progress messages. After run returns, a null map means failure and the
 * last "Map Error" message is printed; otherwise the terrain grid, the cities and every square
 * with resources are printed.
 */
using System;
using System.IO;
using System.Text;
using com.kbs.empire.common.game;
using com.kbs.empire.common.game.hints;
using com.kbs.empire.common.game.proc;
using com.kbs.empire.worldbuild.common.proc;
using EmpireCommon.com.kbs.empire.common.game.hints;

namespace Example
{
	/// <summary>
	/// Does the game's part with the plug-in: shows its settings, sets them from the command line
	/// (key=value), builds a map and prints it.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			// The factory supplies both the settings (hints) and the map maker that later reads
			// them.
			MapMaker400 factory = new MapMaker400();
			CDLLHints hints = factory.getMapHints();
			CDLLInfo info = hints.getInfo();
			Console.WriteLine(info.id_ + " " + info.name_ + " " + info.version_);
			Console.WriteLine(info.description_);
			foreach (CDLLHintInfo hint in hints.getHints())
				printHint(hint, "");

			// Defaults used when no argument overrides them: a 100 x 60 map with four players and
			// no important cities.
			int width = 100, height = 60, players = 4, important = 0;
			bool hwrap = false, vwrap = false, capitals = true;
			string starts = null;
			foreach (string arg in args)
			{
				// Splitting into at most two parts keeps any '=' inside the value. A bare key gets
				// an empty value, which int.Parse and bool.Parse reject with an exception.
				string[] kv = arg.Split(new[] { '=' }, 2);
				string value = kv.Length > 1 ? kv[1] : "";
				switch (kv[0])
				{
					case "width": width = int.Parse(value); break;
					case "height": height = int.Parse(value); break;
					case "hwrap": hwrap = bool.Parse(value); break;
					case "vwrap": vwrap = bool.Parse(value); break;
					case "players": players = int.Parse(value); break;
					case "starts": starts = value; break;
					case "capitals": capitals = bool.Parse(value); break;
					case "important": important = int.Parse(value); break;
					// Any other key is treated as a plug-in setting. setValue throws
					// ArgumentException for a name it does not know, so a misspelt key ends the
					// run with exit code 1.
					default:
						try
						{
							hints.setValue(kv[0], value);
						}
						catch (ArgumentException)
						{
							Console.Error.WriteLine("Unknown setting: " + kv[0]);
							return 1;
						}
						break;
				}
			}

			CGameMapParameters mparams = new CGameMapParameters();
			mparams.numPositions_ = players;
			// Every player gets the same number of starting cities. The array is sized after all
			// arguments are read, so "players" and "starts" may come in either order.
			if (starts != null)
			{
				mparams.numStartingCities_ = new int[players];
				Array.Fill(mparams.numStartingCities_, int.Parse(starts));
			}
			mparams.needCapitals_ = capitals;
			mparams.needImportant_ = important > 0;
			mparams.numImportant_ = important;

			CMapMaker maker = factory.getMapMaker();
			Poller poller = new Poller(Console.Error);
			MapCallback callback = new MapCallback();
			// prepare must come before run. Results arrive only through the callback and the
			// poller.
			maker.prepare(width, hwrap, height, vwrap, hints, mparams, new UnitData(), poller, callback,
				Directory.GetCurrentDirectory(), "MapMaker400.log", 0);
			maker.run();

			if (callback.map_ == null)
			{
				Console.WriteLine(poller.messages_.FindLast(m => m.StartsWith("Map Error")));
				return 1;
			}

			for (int y = 0; y < height; y++)
			{
				StringBuilder row = new StringBuilder();
				for (int x = 0; x < width; x++)
					row.Append(callback.map_[x + y * width].terrainType_);
				Console.WriteLine(row);
			}
			foreach (TempUnitStruct city in callback.cities_)
				Console.WriteLine("City " + city.lx_ + " " + city.ly_ + " owner " + city.owner_ + " capital " +
					city.is_capital_ + " important " + city.is_important_ + " efficiency " + city.prod_eff_ +
					" spec " + city.spec_);
			for (int i = 0; i < callback.map_.Count; i++)
			{
				if (callback.map_[i].resources_ > 0)
					Console.WriteLine("Resource " + (i % width) + " " + (i / width) + " " + callback.map_[i].resources_);
			}
			return 0;
		}

		private static void printHint(CDLLHintInfo hint, string indent)
		{
			Console.WriteLine(indent + hint.attr_ + " (" + hint.name_ + ")" +
				(hint.value_ == null ? "" : " = " + hint.value_));
			// Radio containers also list their choices, each shown with the index that selects it.
			CDLLRadioContainerHintInfo radio = hint as CDLLRadioContainerHintInfo;
			if (radio != null)
			{
				for (int i = 0; i < radio.switchNames_.Count; i++)
					Console.WriteLine(indent + "  " + hint.attr_ + "=" + i + ": " + radio.switchNames_[i]);
			}
			// Children are printed recursively, each level indented two more spaces.
			foreach (CDLLHintInfo child in hint.children_)
				printHint(child, indent + "  ");
		}
	}
}
