using System;
using com.kbs.empire.common.util.random;

namespace WB400Utils
{
	/// <summary>
	/// Draws every cell of the rectangle exactly once, in random order, and then returns null.
	/// </summary>
	public class RandomRanger
	{
		private readonly CMTRandom random_;
		private readonly int[][] rands_;
		private int total_left_ = 0;

		public RandomRanger (int xlow, int xhigh, int ylow, int yhigh, CMTRandom random)
		{
			random_ = random;

			// Bounds are inclusive: x 0..2 and y 0..1 give 3 * 2 = 6 cells.
			int x = Math.Abs (xhigh - xlow) + 1;
			int y = Math.Abs (yhigh - ylow) + 1;
			total_left_ = x * y;
			rands_ = new int[total_left_][];

			//set values
			int c = 0;
			for (int i = xlow; i <= xhigh; i++)
				for (int j = ylow; j <= yhigh; j++) {
					rands_ [c] = new int[]{ i, j } ;
					c++;
				}
		}

		/// <summary>
		/// sample - note, won't do a second sample would have to loop on the outside
		/// until total_left_ == 0
		/// </summary>
		public int[] getValue ()
		{
			if (total_left_ == 0)
				return null;
			// Picks the lookat-th cell not yet drawn, then nulls that slot so it cannot come back.
			int lookat = random_.nextInt (total_left_);
			total_left_--;

			for (int i = 0; i < rands_.Length; i++) {
				if (rands_ [i] != null) {
					if (lookat == 0) {
						int[] rval = rands_ [i];
						rands_ [i] = null;
						return rval;
					}
					lookat--;
				}
			}//end for
			return null;
		}//end retrun
	}//end class
}
