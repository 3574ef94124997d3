/*
 * Orders cities by their map range from one fixed reference location, nearest first, for use when
 * sorting lists of CityStruct.
 */
using System.Collections.Generic;
using com.kbs.empire.common.game.map;

namespace WB400Utils
{
	public class CityStructLocSort : IComparer<CityStruct>
	{
		private readonly CLoc loc_;
		private readonly CMapUtil map_;

		public CityStructLocSort (CLoc loc, CMapUtil map)
		{
			loc_ = new CLoc (loc);
			map_ = map;
		}

		public int Compare (CityStruct X, CityStruct Y)
		{
			int xval = map_.getLocRange (loc_, X.loc_);
			int yval = map_.getLocRange (loc_, Y.loc_);
			// Equal ranges return 0, and List.Sort is not stable, so tied cities may end up in any
			// order.
			if (xval < yval) return -1;
			else if (xval > yval) return 1;

			return 0;
		}
	}
}
