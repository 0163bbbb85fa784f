using System;

namespace Ralvavik.Belnetix.Services.ArrayExtensions
{
    /// <summary>
    ///  For a multidimensional array it can be useful to be able to walk the array in one step. 
    /// </summary>
    class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        /// <summary>
        /// Constructor for any system.array array
        /// </summary>
        /// <param name="array"></param>
        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                // Last valid index per dimension; a zero-length dimension gives -1, so Step
                // returns false at once.
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        /// <summary>
        /// Advances in odometer order with dimension 0 fastest: a 2x3 array goes (0,0), (1,0),
        /// (0,1), (1,1), (0,2), (1,2). Returns false after the last cell and leaves Position there.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
