/*
 * Mutable holder pairing a location with an integer score starting at zero.
 */
using com.kbs.empire.common.game.map;

namespace WB400Utils
{
	public class TempLocValueStruct
	{
		public readonly CLoc loc_;
		public int value_ = 0;

		public TempLocValueStruct (CLoc loc)
		{
			loc_ = loc.copy ();
		}
	}
}
