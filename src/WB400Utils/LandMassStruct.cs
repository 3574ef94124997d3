/*
 * Groups map locations and the cities on them into one body whose land-or-water flag is fixed at
 * construction, identified by one or more integer ids. Each new instance takes the next value of a
 * counter shared by all instances as its first id. Ids appended to m_id later are also matched by
 * IsId, while GetId returns only the first.
 */
using System.Collections.Generic;
using com.kbs.empire.common.game.map;

namespace WB400Utils
{
	public class LandMassStruct
	{
		public readonly bool m_land_type;

		public readonly List<int> m_id = new List<int> ();

		public readonly List<CityStruct> cities_ = new List<CityStruct> ();

		public readonly Dictionary<string,bool> locs_ = new Dictionary<string, bool> ();

		public readonly Dictionary<string,bool> m_land = new Dictionary<string, bool> ();

		/// <summary>
		/// Shared by all instances and never reset here, so ids keep rising for the life of the
		/// process.
		/// </summary>
		private static int next_id = 0;

		public LandMassStruct (bool lt)
		{
			m_id.Add (next_id++);
			m_land_type = lt;
		}


		public bool IsId (int id)
		{
			for (int i = 0; i < m_id.Count; i++) {
				if (id == m_id [i])
					return true;
			}
			return false;
		}

		public int GetId ()
		{
			return m_id [0];
		}

		public bool HasLand (CLoc L)
		{
			return m_land.ContainsKey (L.getKey ());
		}

		public void AddLand (CLoc L)
		{
			// Dictionary.Add throws if this location's key is already present, so call HasLand
			// first when a location may repeat.
			m_land.Add (L.getKey (), true);

		}

		public void AddCity (CityStruct cs)
		{
			// A city whose cid_ is already listed is ignored, so adding the same city twice leaves
			// one entry.
			foreach (CityStruct c in cities_) {
				if (c.cid_ == cs.cid_)
					return;
			}
			cities_.Add (cs);
		}
	}
}
