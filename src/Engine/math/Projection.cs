using System;
namespace NowherePatrol.Engine.math
{
    /// <summary>
    /// Represents a projection on a one-dimensional axis.
    /// </summary>
    public class Projection
    {
        public float max;
        public float min;

        /// <summary>
        /// Creates a new instance of the Projection class.
        /// </summary>
        public Projection()
        {
            max = min = 0;
        }

        /// <summary>
        /// Returns whether this projection overlaps another.
        /// </summary>
        /// <param name="other">The other Projection instance.</param>
        public bool overlaps(Projection other)
        {
            // Touching edges count as overlapping, since both comparisons are strict; [0,2] and
            // [2,4] overlap.
            return !(min > other.max || max < other.min);
        }

        /// <summary>
        /// Returns the amount that another projection overlaps this one.
        /// </summary>
        /// <param name="other">The other Projection instance.</param>
        public float getOverlap(Projection other)
        {
            // For two projections that partly overlap this is the length they share; [0,2] and
            // [1,4] give 2 - 1 = 1 either way round.
            if (max > other.max)
                return other.max - min;
            else
                return max - other.min;
        }

        /// <summary>
        /// Returns the debug string of the Projection instance.
        /// </summary>
        public String toString()
        {
            return "[ " + min + ", " + max + " ]";
        }
    }
}
