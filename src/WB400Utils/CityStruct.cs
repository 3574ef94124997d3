/*
 * Immutable record pairing a city id with its map location and a peff_ value.
 */
using com.kbs.empire.common.game.map;

namespace WB400Utils
{
	public class CityStruct
	{
		public readonly CLoc loc_;
		public readonly int peff_;

		public readonly int cid_;

		public CityStruct (int cid, CLoc loc, int peff)
		{
			cid_ = cid;
			loc_ = loc;
			peff_ = peff;
		}
	}
}
