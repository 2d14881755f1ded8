/*
 * Collects pen vertices for a signature and encodes them into a compact byte stream. AddVertex
 * appends each point with its pen-down flag and widens the running bounding box. ToBinary shifts
 * all points relative to that box's corner, scales them into 0-255 when needed, and writes each
 * stroke as a start point followed by nibble-packed moves.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Taxi.Data.Fare
{
    public class SignatureImage
    {
        /// <summary>
        /// Draw is true when the move from the previous vertex to this one is drawn with the pen
        /// down.
        /// </summary>
        private class Vertex
        {
            public bool Draw;
            public int X;
            public int Y;
            
            public Vertex(bool aDraw, int aX, int aY)
            {
                Draw = aDraw;
                X = aX;
                Y = aY;
            }
        }

        private List<Vertex> iVertices = new List<Vertex>();
        /// <summary>
        /// The bounds start inverted so the first AddVertex sets all four of them.
        /// </summary>
        private int iMinX = int.MaxValue;
        private int iMinY = int.MaxValue;
        private int iMaxX = int.MinValue;
        private int iMaxY = int.MinValue;        

        public void AddVertex(bool aDraw, int aX, int aY)
        {
            iVertices.Add(new Vertex(aDraw, aX, aY));
            
            if (iMinX > aX)
            {
                iMinX = aX;
            }
            
            if (iMinY > aY)
            {
                iMinY = aY;
            }
            
            if (iMaxX < aX)
            {
                iMaxX = aX;
            }
            
            if (iMaxY < aY)
            {
                iMaxY = aY;
            }
        }
        
        public byte[] ToBinary()
        {
            List<byte> binaryImage = new List<byte>();
            
            // Output is empty when no vertices were added or all points share an X or a Y, since
            // both extents must be positive.
            if (iMinX < iMaxX && iMinY < iMaxY)
            {
                // The larger extent scales both axes, which keeps proportions. For example, a 510
                // by 100 box scales by 255/510, so X 510 becomes 255 and Y 100 becomes 50.
                int scale = Math.Max(iMaxX - iMinX, iMaxY - iMinY);

                int prevX = 0;
                int prevY = 0;
                bool prevDraw = false;

                foreach (Vertex vertex in iVertices)
                {
                    int normalisedX = vertex.X - iMinX;
                    int normalisedY = vertex.Y - iMinY;

                    if (scale > 255)
                    {
                        normalisedX = normalisedX * 255 / scale;
                        normalisedY = normalisedY * 255 / scale;
                    }

                    if (vertex.Draw == true)
                    {
                        // A drawn vertex after a pen-up starts a stroke: a 0 byte separates it
                        // from earlier output, then the previous position is written as two bytes.
                        // That position is (0,0) when the first vertex draws.
                        if (prevDraw == false)
                        {
                            if (binaryImage.Count > 0)
                            {
                                binaryImage.Add((byte)0);
                            }
                            
                            binaryImage.Add((byte)prevX);
                            binaryImage.Add((byte)prevY);
                        }

                        // Interpolate the x and y coordinates
                        int interpolations = Math.Max(Math.Abs(normalisedX - prevX), Math.Abs(normalisedY - prevY));
                        // Each move is split into ceil(n/7) steps so every step fits a signed
                        // nibble. Example from (0,0) to (10,3): n is 10, giving 2 steps. Step 1
                        // gives 10*1/2-0=5 and 3*1/2-0=1, byte 0x51; step 2 gives 10-5=5 and
                        // 3-1=2, byte 0x52, totalling (10,3). A move of zero length produces no
                        // bytes.
                        int maxPackets = (interpolations + 6) / 7; // 7 interpolations max per packet
                        int accumInterpX = 0;
                        int accumInterpY = 0;
                                                                            
                        for (int c = 1; c <= maxPackets; c++)
                        {
                            // Subtracting the accumulated steps stops rounding from drifting.
                            // Integer division truncates toward zero for negative moves too, and
                            // masking keeps two's complement, so a step of -3 is stored as nibble
                            // 0xD.
                            int interpX = (normalisedX - prevX) * c / maxPackets - accumInterpX;
                            int interpY = (normalisedY - prevY) * c / maxPackets - accumInterpY;
                            // Convert the interpolated x and y into 2 nibbles, a byte - interpX goes in upper nibble
                            binaryImage.Add((byte)((interpX & 0x0F) << 4 | (interpY & 0x0F)));          
                            accumInterpX += interpX;
                            accumInterpY += interpY;
                        }                        
                    }
                    
                    // Pen-up vertices emit nothing but still move the previous position, so the
                    // next stroke starts from them.
                    prevX = normalisedX;
                    prevY = normalisedY;
                    prevDraw = vertex.Draw;
                }
            }
            
            return binaryImage.ToArray();
        }
    }
}
