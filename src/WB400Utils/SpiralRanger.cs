using com.kbs.empire.common.util.random;

namespace WB400Utils
{
	/// <summary>
	/// Draws offsets from the centre one square ring at a time: all of ring cur_ in random order
	/// before any of ring cur_ + 1.
	/// </summary>
	public class SpiralRanger
	{
		private readonly CMTRandom random_;
		private readonly int range_;
		private int[][] rands_ = null;
		private int total_left_ = 1;
		private int cur_ = 0;

		/// <summary>
		///  the -inf to inf range is the definition of valid for that round anything else
		/// is null then
		/// </summary>
		public SpiralRanger (int range, CMTRandom random)
		{
			random_ = random;
			range_ = range;
			// Ring 0 is only the centre (0,0), so total_left_ starts at 1.
			rands_ = new int[1][];
			rands_ [0] = new int[2];
			//order of output does not matter
			//could build this in a fancy ring method but
			//it was easier to describe in a loop
		}//end constructor

		public int[] getValue ()
		{
			// Past range_, every call returns null.
			if (cur_ > range_)
				return null;

			int[] rval = getSubValue ();
			if (rval != null)
				return rval;
			cur_++;

			//make sure after incrementing that we are valid
			if (cur_ > range_)
				return null;

			//to prevent and aweful lot of calculations later just
			//this only once for the first number, after you run through!
			total_left_ = 2 * (1 + 2 * cur_) + 2 * (1 + 2 * (cur_ - 1));
			rands_ = new int[total_left_][];

			//this is a dumb, but simple, don't worry about performance way of doing this
			int index = 0;
			for (int i = -1 * cur_; i <= cur_; i++) {
				for (int j = -1 * cur_; j <= cur_; j++) {
					// The top and bottom rows are taken whole here; the next branch adds only the
					// side columns, so corners are not counted twice.
					if (j == -1 * cur_ || j == cur_) {
						rands_ [index] = new int[]{ i, j };
						index++;
					} else if (j != -1 * cur_ && j != cur_ && (i == -1 * cur_ || i == cur_)) {
						rands_ [index] = new int[]{ i, j };
						index++;
					}//end if
				}//end for
			}//end for
			return getSubValue ();
		}

		/// <summary>
		/// Returns the next-th remaining slot of the current ring and nulls it. Each draw scans the
		/// whole array.
		/// </summary>
		private int[] getSubValue ()
		{
			if (total_left_ <= 0)
				return null;
			int next = random_.nextInt (total_left_);
			total_left_--;
			for (int i = 0; i < rands_.Length; i++) {
				if (rands_ [i] != null) {
					if (next == 0) {
						int[] rval = rands_ [i];
						rands_ [i] = null;

						return rval;
					}//end if
					next--;
				}//end if
			}//end for
			return null;
		}//end method

		
	}//end class
}//end namespace
