using SytaRia.Model.Sortables;
using System.Collections.Generic;
using System.Numerics;

namespace SytaRia.Model.Outputs
{
    /// <summary>
    /// Boundary edge in two dimensions that can be reversed so that its ends join up with
    /// neighbouring edges.
    /// </summary>
    public class BoundaryEdge : ISortable2, IReversable
    {
        /** ISortable2:
         * The boundary edges need to be aligned together. The points that they need to align on
         * are the start and end points. 
        */

        public BoundaryEdge(Vector2? startPoint, Vector2 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        #region IReversable
        /// <summary>
        /// Reverses the boundary edge by switching the start and end points. 
        /// Marks the boundary as reversed so that it no longer matches with the boundary edge
        /// used to link both layers together. 
        /// </summary>
        public void Reverse()
        {
            (StartPoint, EndPoint) = (EndPoint, StartPoint.GetValueOrDefault());
            // A missing start point becomes the zero vector at the end, so a second reversal does
            // not bring back null.
            Reversed = !Reversed; //Mark as reversed so that it no longer matches with the boundary edge on other side
        }


        #endregion

        #region ISortable2 Properties

        public Vector2? StartPoint { get; private set; }

        public Vector2 EndPoint { get; private set; }
        public bool Reversed { get; private set; }

        #endregion
    }
}
