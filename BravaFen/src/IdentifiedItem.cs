/*
 * A plain record of grid position, flags, offset, direction and numeric settings, with each
 * instance numbered from a static counter.
 */
namespace BravaFen
{
    internal class IdentifiedItem
    {
        private static int counter_ID_source = 1;

        public int Row;
        public int Column;
        public bool IsActive;
        public bool IsSelected;
        public bool IsLocked;
        public int Id;
        public double[] Offset;
        public double Weight;
        public double[] Direction;
        public double Scale;
        public double Limit;

        internal static void SetNextId(int value)
        {
            counter_ID_source = value;
        }
        /// <summary>
        /// Each construction takes the counter's current value as its Id and then increments it;
        /// SetNextId moves that counter.
        /// </summary>
        public IdentifiedItem()
        {
            Id = counter_ID_source;
            counter_ID_source++;
        }


    }
}
