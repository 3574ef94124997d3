/*
 * Wraps an int-to-int dictionary with overwrite, accumulate and lookup operations plus a text
 * dump, so callers can tally totals per integer key.
 */
using System.Collections.Generic;
using System.Text;

namespace WB400Utils
{
	public class WBIntMap
	{
		private readonly Dictionary<int, int> dict_ = new Dictionary<int, int> ();

		public bool ContainsKey (int k)
		{
			return dict_.ContainsKey (k);
		}

		public void SetValue (int k, int v)
		{
			if (!dict_.ContainsKey (k))
				dict_.Add (k, v);
			else {
				dict_ [k] = v;
			}
		}

		public void AddValue (int k, int v)
		{
			if (!dict_.ContainsKey (k))
				dict_.Add (k, v);
			else {
				// Adds v to the stored total: AddValue(3,2) stores 2, then AddValue(3,5) leaves 7
				// under key 3.
				dict_ [k] = v + dict_ [k];
			}
		}

		public int valueOf (int k)
		{
			// Throws KeyNotFoundException for an absent key, so check ContainsKey first.
			return dict_ [k];
		}

		public List<int> getKeys ()
		{
			// Returns a new list, so the map can be changed while looping over it.
			List<int> keys = new List<int> ();
			foreach (int k in dict_.Keys)
				keys.Add (k);
			return keys;
		}

		public int Count ()
		{
			return dict_.Count;
		}

		public override string ToString ()
		{
			if (dict_.Count == 0)
				return "empty\n";

			StringBuilder sb = new StringBuilder ();

			foreach (KeyValuePair<int, int> kvp in dict_) {
				// Each entry becomes one line, such as "K :3 V:7".
				sb.Append ("K :").Append (kvp.Key).Append (" V:").Append (kvp.Value).Append ("\n");
			}

			return sb.ToString ();
		}

	}
}
