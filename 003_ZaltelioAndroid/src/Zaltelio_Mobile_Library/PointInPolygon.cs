/*
 * Tests whether an integer point lies inside a polygon in two ways. cn_PnPoly counts crossings of
 * a horizontal ray running right from the point, while wn_PnPoly sums a winding number using
 * isLeft. Both walk the edges V[i] to V[i+1] only up to Count − 1, so V must repeat its first
 * vertex at the end to close the polygon.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Zaltelio.Core.Geometry {
    class PointInPolygon
    {
        /// <summary>
        /// Returns twice the signed area of the triangle: positive when P2 is left of the line
        /// P0→P1, negative when it is right, and zero when it lies on the line.
        /// </summary>
        internal static int isLeft(Point P0, Point P1, Point P2)
        {
            return ((P1.X - P0.X) * (P2.Y - P0.Y) - (P2.X - P0.X) * (P1.Y - P0.Y));
        }

        //Function to calculate whether a point is in the polygon
        internal static bool cn_PnPoly(Point P, List<Point> V)
        {
            int numberOfPoints = V.Count - 1;
            int idx = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                float u; 

                // Half-open test: an edge counts only when one end is at or below P.Y and the
                // other is above. This stops a shared vertex being counted twice, and horizontal
                // edges, which would divide by zero, never qualify.
                if (((V[i].Y <= P.Y) && (V[i+1].Y > P.Y))    //Upward Crossing
                  || ((V[i].Y > P.Y) && (V[i+1].Y <= P.Y)))    //Downward Crossing
                {
                    u = (float)(P.Y - V[i].Y) / (float)(V[i+1].Y - V[i].Y);

                    if (P.X < V[i].X + u * (V[i+1].X - V[i].X))
                    {
                        idx++;
                    }
                } 
            }

            // An odd count means inside. For the closed square (0,0),(10,0),(10,10),(0,10),(0,0)
            // and P (5,5), only the edge at x = 10 crosses to the right of P, giving 1.
            if ((idx % 2) == 0)
            {
                return false;                
            }
            else
            {
                return true;
            }
        }

        //Function to calculate whether a point is in the polygon
        internal static bool wn_PnPoly(Point P, List<Point> V)
        {
            int numberOfPoints = V.Count-1;
            int windingNumber = 0;

            for (int i = 0; i < numberOfPoints; i++)
            {
                if (V[i].Y <= P.Y)
                {
                    // An upward edge with P strictly to its left adds one; a downward edge with P
                    // strictly to its right subtracts one.
                    if (V[i+1].Y > P.Y && isLeft(V[i], V[i+1], P) > 0)
                    {
                        windingNumber++;
                    }
                }
                else
                {
                    if (V[i+1].Y <= P.Y && isLeft(V[i], V[i+1], P) < 0){
                        windingNumber--;
                    }               
                }
            }

            // Any nonzero winding counts as inside. For the counter-clockwise square above and P
            // (5,5), the edge at x = 10 adds one, giving 1.
            if (windingNumber != 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
