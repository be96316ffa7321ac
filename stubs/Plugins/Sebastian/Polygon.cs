// Stand-in for Sebastian.Geometry.Polygon (Sebastian Lague's shape triangulation): a hull with optional holes.
using System;
using UnityEngine;

namespace Sebastian.Geometry
{
    public class Polygon
    {
        // All points: the hull's first, then each hole's, each in the order given.
        public readonly Vector2[] points;
        public readonly int numPoints;
        public readonly int numHullPoints;
        public readonly int numHoles;
        public readonly int[] numPointsPerHole;
        private readonly int[] holeStartIndices;

        public Polygon(Vector2[] hull, Vector2[][] holes)
        {
            if (hull == null)
                throw new ArgumentNullException(nameof(hull));
            // In this stub, null holes or a null hole count as empty; the library's Polygon reads
            // their lengths directly, so null there throws instead.
            if (holes == null)
                holes = new Vector2[0][];

            numHullPoints = hull.Length;
            numHoles = holes.Length;
            numPointsPerHole = new int[numHoles];
            holeStartIndices = new int[numHoles];

            int next = numHullPoints;
            for (int i = 0; i < numHoles; i++)
            {
                numPointsPerHole[i] = holes[i] == null ? 0 : holes[i].Length;
                holeStartIndices[i] = next;
                next += numPointsPerHole[i];
            }
            numPoints = next;

            points = new Vector2[numPoints];
            Array.Copy(hull, points, numHullPoints);
            for (int i = 0; i < numHoles; i++)
                if (numPointsPerHole[i] > 0)
                    Array.Copy(holes[i], 0, points, holeStartIndices[i], numPointsPerHole[i]);
        }

        public Polygon(Vector2[] hull) : this(hull, new Vector2[0][])
        {
        }

        // Index in points of the hole's first point.

        public int IndexOfPointInHole(int index, int holeIndex)
        {
            return holeStartIndices[holeIndex] + index;
        }

    }
}
