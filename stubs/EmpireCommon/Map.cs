// Stand-in for the game's map-maker API (the game is not here): locations, map squares and the
// map geometry.
namespace com.kbs.empire.common.game.map
{
	public class CLoc
	{
		public int x;
		public int y;

		public CLoc(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public CLoc(CLoc loc) : this(loc.x, loc.y)
		{
		}

		public CLoc copy()
		{
			return new CLoc(this);
		}

		/// <summary>
		/// A string unique to the square.
		/// </summary>
		public string getKey()
		{
			return x + "," + y;
		}
	}

	public class CMapSquare
	{
		public string terrainType_;
		public uint resources_;
	}

	public class CMapUtil
	{
		public readonly int width_;
		public readonly int height_;
		public readonly bool hwrap_;
		public readonly bool vwrap_;

		// Directions 0..7 run round the compass from north; 8 is the square itself.
		private static readonly int[] XDIRS = { 0, 1, 1, 1, 0, -1, -1, -1, 0 };
		private static readonly int[] YDIRS = { -1, -1, 0, 1, 1, 1, 0, -1, 0 };

		public CMapUtil(int width, bool hwrap, int height, bool vwrap)
		{
			width_ = width;
			hwrap_ = hwrap;
			height_ = height;
			vwrap_ = vwrap;
		}

		public static int XDir(int d)
		{
			return XDIRS[d];
		}

		public static int YDir(int d)
		{
			return YDIRS[d];
		}

		public int XY2MAP(int x, int y)
		{
			return x + y * width_;
		}

		public CLoc MAP2XY(int index)
		{
			return new CLoc(index % width_, index / width_);
		}

		/// <summary>
		/// Moves loc by (dx, dy) in place, wrapping on a wrapping axis. Returns false, loc unchanged,
		/// where the move leaves a non-wrapping axis.
		/// </summary>
		public bool validLoc(CLoc loc, int dx, int dy)
		{
			int nx = loc.x + dx;
			int ny = loc.y + dy;
			if (hwrap_) nx = ((nx % width_) + width_) % width_;
			else if (nx < 0 || nx >= width_) return false;
			if (vwrap_) ny = ((ny % height_) + height_) % height_;
			else if (ny < 0 || ny >= height_) return false;
			loc.x = nx;
			loc.y = ny;
			return true;
		}

		/// <summary>
		/// The square (dx, dy) from loc, or null off the map.
		/// </summary>
		public CLoc getLocationFromAdjustment(CLoc loc, int dx, int dy)
		{
			CLoc moved = loc.copy();
			return validLoc(moved, dx, dy) ? moved : null;
		}

		/// <summary>
		/// Distance in moves, each axis the short way round where it wraps.
		/// </summary>
		public int getLocRange(CLoc a, CLoc b)
		{
			int dx = System.Math.Abs(a.x - b.x);
			int dy = System.Math.Abs(a.y - b.y);
			if (hwrap_) dx = System.Math.Min(dx, width_ - dx);
			if (vwrap_) dy = System.Math.Min(dy, height_ - dy);
			return System.Math.Max(dx, dy);
		}
	}
}
