// Stand-in for the game's map-maker API (the game is not here): random numbers, the log file and
// reading setting values.
using System;
using System.Globalization;
using System.IO;

namespace com.kbs.empire.common.util.random
{
	public class CMTRandom
	{
		private readonly Random random_;

		public CMTRandom(int seed)
		{
			random_ = new Random(seed);
		}

		/// <summary>
		/// 0..n-1; n must be positive, as there is no draw from an empty range.
		/// </summary>
		public int nextInt(int n)
		{
			if (n <= 0) throw new ArgumentOutOfRangeException(nameof(n), n, "must be positive");
			return random_.Next(n);
		}
	}
}

namespace com.kbs.empire.common.util.log
{
	public class CLogger
	{
		private readonly string path_;

		public CLogger(string path)
		{
			path_ = path;
		}

		/// <summary>
		/// Appends a line to the log file; an exception is written with its stack trace.
		/// </summary>
		public void info(object message)
		{
			File.AppendAllText(path_, message + Environment.NewLine);
		}
	}
}

namespace com.kbs.empire.common.util.xml
{
	/// <summary>
	/// Reads setting values as CDLLHints holds them.
	/// </summary>
	public static class EncodeUtil
	{
		public static bool fromBoolString(string value)
		{
			return bool.Parse(value);
		}

		public static int parseInt(string value)
		{
			return int.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
