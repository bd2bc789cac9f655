/*
 * Builds a collision outline from a texture's alpha. GetEdges collects boundary pixels of the area
 * at or above alpha 0.15, either by walking the edge pixel to pixel with backtracking or by taking
 * the lowest and highest such pixel in each column. It scales them into a local space of size
 * scaleSize and thins them against a tolerance equal to eight pixels' width. It then removes exact
 * duplicates, reverses the list and runs it through ClipperLib's CleanPolygon on integer
 * coordinates before converting back to Vector2.
 */
using System.Collections.Generic;
using ClipperLib;
using UnityEngine;
using Utility;

namespace Systems.Collision
{
    public class CollisionGenerator
    {
        /// <summary>
        /// Coordinates run from 0 toward scaleSize on each axis, with pixel (0,0) at the origin; an
        /// image with nothing at or above the cutoff yields no path points.
        /// </summary>
        public static Vector2[] GetEdges(Texture2D image, Vector2 scaleSize, EdgeDetection detectionType = EdgeDetection.EdgeFollowing)
        {
            List<Vector2Int> edgePath = new List<Vector2Int>();
            // Pixels abandoned during backtracking; they are kept so the walk never re-enters a
            // branch it already found to lead nowhere.
            List<Vector2Int> deadEnds = new List<Vector2Int>();
            if (detectionType == EdgeDetection.EdgeFollowing)
            {
                // start on left-most pixel with alpha >= 0.15f
                for (int x = 0; x < image.width && edgePath.Count == 0; ++x)
                {
                    // Each column is scanned from y = 0 upward, so the start pixel's left
                    // neighbour is transparent or outside the image, which means the start always
                    // lies on an edge.
                    for (int y = 0; y < image.height; ++y)
                    {
                        if (image.GetPixel(x, y).a >= 0.15f)
                        {
                            edgePath.Add(new Vector2Int(x, y));
                            break;
                        }
                    }
                }

                // go through images searching for edge pixels
                // if last pixel has no neighbors, backtrack to try a different angle 
                int pathIndex = edgePath.Count - 1;
                // pathIndex always points at the last path element, so the walk ends only by
                // closing the loop or by emptying the path; it is skipped entirely when no start
                // pixel exists, because pathIndex then begins at -1.
                while (pathIndex >= 0)
                {
                    Vector2Int pixel = edgePath[pathIndex];
                    Vector2Int nextPixel;
                    if (FindNextEdgePixel(image, edgePath, deadEnds, pixel, alphaCutoff: 0.15f, out nextPixel))
                    {
                        edgePath.Add(nextPixel);
                        pathIndex = edgePath.Count - 1;
                    }
                    else
                    {
                        // finish path if we can close the loop 
                        if (edgePath.Count > 2)
                        {
                            // The start pixel is already in the path and cannot be chosen again,
                            // so the loop closes by ending within about three pixels of it. For
                            // example, an offset of (2,2), at 2.83, qualifies, while (3,1), at
                            // 3.16, does not; the 0.01 allows for float error at exactly 3.
                            float distFromStart = (pixel - edgePath[0]).magnitude;
                            if (distFromStart <= 3.0f + 0.01f)
                            {
                                break;
                            }
                        }

                        // step back if we failed to find a next edge pixel, leaving the dead end out of the path
                        deadEnds.Add(pixel);
                        edgePath.RemoveAt(pathIndex);
                        pathIndex -= 1;

                        // Reaching here means every branch from the start pixel was exhausted, and
                        // the path is now empty.
                        if (pathIndex < 0)
                        {
                            Debug.LogError("Path could not be completed.");
                            break;
                        }
                    }
                }
            }
            else if (detectionType == EdgeDetection.VerticalCast)
            {
                // in each column, from left to right, add the lowest pixel with alpha >= 0.15f
                for (int x = 0; x < image.width; ++x)
                {
                    // Columns with no pixel at or above the cutoff add nothing. The two passes
                    // trace the bottom edge left to right and then the top edge back, giving a
                    // closed loop.
                    for (int y = 0; y < image.height; ++y)
                    {
                        if (image.GetPixel(x, y).a >= 0.15f)
                        {
                            edgePath.Add(new Vector2Int(x, y));
                            break;
                        }
                    }
                }

                // in each column, from right to left, add the highest pixel with alpha >= 0.15f
                for (int x = image.width - 1; x >= 0; --x)
                {
                    // A column with a single such pixel contributes the same point in both passes,
                    // and duplicate removal later drops one of them.
                    for (int y = image.height - 1; y >= 0; --y)
                    {
                        if (image.GetPixel(x, y).a >= 0.15f)
                        {
                            edgePath.Add(new Vector2Int(x, y));
                            break;
                        }
                    }
                }
            }
            else
            {
                throw new System.ArgumentOutOfRangeException("detectionType", "Invalid detection type!");
            }

            // convert pixel coordinates to local space 
            List<Vector2> localPath = new List<Vector2>(edgePath.Count);
            for (int i = 0; i < edgePath.Count; ++i)
            {
                // Example: pixel x = 128 in a 256-wide image with scaleSize.x = 2 maps to 1.0;
                // values reach at most (width-1)/width of scaleSize.
                localPath.Add(new Vector2(((float)edgePath[i].x / image.width) * scaleSize.x,
                                    ((float)edgePath[i].y / image.height) * scaleSize.y));
            }

            // mark points that are adjacent to a line formed by other points for removal 
            float maxDistToClosestPoint = 8.0f / image.width * scaleSize.x;
            // The tolerance is the local width of eight pixels (for example 8 / 256 * 2 = 0.0625),
            // based on x only, and is reused for Clipper below. previousIndex is the anchor that
            // the current segment starts from.
            int previousIndex = 0;
            for (int pathIndex = 0; pathIndex < localPath.Count; ++pathIndex)
            {
                // The segment from the anchor to pathIndex is tested only once at least one point
                // lies between them.
                if ((previousIndex + 1) < pathIndex)
                {
                    Vector2 startOfSegment = localPath[previousIndex];
                    Vector2 endOfSegment = localPath[pathIndex];

                    bool containsSignificantPoint = false;
                    for (int checkingIndex = previousIndex + 1; checkingIndex < pathIndex; ++checkingIndex)
                    {
                        // Each in-between point's distance to the anchor-to-current segment
                        // decides whether that run is still close to a straight line.
                        Vector2 closestPoint = localPath[checkingIndex].GetClosestPointToSegment(startOfSegment, endOfSegment);
                        float dist = (localPath[checkingIndex] - closestPoint).magnitude;
                        if (dist >= maxDistToClosestPoint)
                        {
                            containsSignificantPoint = true;
                            break;                            
                        }
                    }

                    // Once a point strays, every in-between point except the one just before
                    // pathIndex is removed, and that kept point becomes the next anchor. Example:
                    // anchor 0 and pathIndex 5 remove indices 1 to 3, then pathIndex becomes 2
                    // (still the same point) and the anchor becomes 1.
                    if (containsSignificantPoint)
                    {
                        // remove points between 
                        for (int j = previousIndex + 1; j < pathIndex - 1; ++j)
                        {
                            localPath.RemoveAt(previousIndex + 1);
                        }
                        pathIndex -= (pathIndex - previousIndex - 2);
                        previousIndex = pathIndex - 1;
                    }
                }
            }

            // remove duplicates 
            for (int pathIndex = 0; pathIndex < localPath.Count; ++pathIndex)
            {
                for (int checkIndex = pathIndex + 1; checkIndex < localPath.Count; ++checkIndex)
                {
                    // Uses exact float equality; the earlier occurrence is removed, and the
                    // post-decrement rechecks the element that shifts into its slot, so the last
                    // occurrence of each point is kept.
                    if (localPath[pathIndex].x == localPath[checkIndex].x &&
                        localPath[pathIndex].y == localPath[checkIndex].y)
                    {
                        localPath.RemoveAt(pathIndex--);
                        break;
                    }
                }
            }

            // reverse the path order before cleaning it
            localPath.Reverse();

            // Clipper works on integer coordinates, so points are scaled by 1000, keeping about
            // three decimal places of local units; the tolerance below is scaled to match.
            var intermediate = new List<IntPoint>(localPath.Count);
            for (int pathIndex = 0; pathIndex < localPath.Count; ++pathIndex)
            {
                intermediate.Add(new IntPoint(localPath[pathIndex].x * 1000.0f, localPath[pathIndex].y * 1000.0f));
            }

            List<IntPoint> cleaned = Clipper.CleanPolygon(intermediate, maxDistToClosestPoint * 1000.0f);
            
            // convert back to Vector2 
            var result = new List<Vector2>(cleaned.Count);
            for (int pathIndex = 0; pathIndex < cleaned.Count; ++pathIndex)
            {
                result.Add(new Vector2(cleaned[pathIndex].X / 1000.0f, cleaned[pathIndex].Y / 1000.0f));
            }

            return result.ToArray();
        }

        // finds the first adjacent pixel above the alpha cutoff that lies
        // on an edge and hasn't already been used in the path 
        private static bool FindNextEdgePixel(Texture2D image, List<Vector2Int> edgePath, List<Vector2Int> deadEnds,
                                              Vector2Int lastEdgePixel, float alphaCutoff,
                                              out Vector2Int edgePixel)
        {
            // The first neighbour in GetAdjacentPixel order that passes every check is taken, so
            // straight neighbours are preferred over diagonal ones.
            for (int directionIndex = 0; directionIndex < 8; ++directionIndex)
            {
                // start right of position 
                Vector2Int pixelToCheck = GetAdjacentPixel(lastEdgePixel, directionIndex);

                // bounds check 
                if ((pixelToCheck.x < 0) ||
                    (pixelToCheck.x >= image.width) ||
                    (pixelToCheck.y < 0) ||
                    (pixelToCheck.y >= image.height))
                {
                    continue;
                }

                // check that the pixel has alpha above cutoff  
                if (image.GetPixel(pixelToCheck.x, pixelToCheck.y).a < alphaCutoff)
                {
                    continue;
                }

                // check that a pixel next to this edge has alpha below cutoff 
                if (!HasAlphaAdjacentPixel(image, pixelToCheck, alphaCutoff))
                {
                    continue;
                }

                // Both lists are searched linearly, so each step grows costlier as the path and
                // dead ends grow; excluding these pixels keeps the walk from doubling back.
                if (edgePath.Contains(pixelToCheck) || deadEnds.Contains(pixelToCheck))
                {
                    continue;
                }

                // we've found a valid edge pixel 
                edgePixel = pixelToCheck;
                return true;
            }

            edgePixel = Vector2Int.zero;
            return false;
        }

        // right, left, top, bottom, then the diagonals 
        private static Vector2Int GetAdjacentPixel(Vector2Int pixel, int index)
        {
            Vector2Int result = Vector2Int.zero;

            // Indices outside 0 to 7 fall through and return (0,0).
            switch (index)
            {
                case 0: // right
                    result = new Vector2Int(pixel.x + 1, pixel.y);
                    break;
                case 1: // left
                    result = new Vector2Int(pixel.x - 1, pixel.y);
                    break;
                case 2: // top
                    result = new Vector2Int(pixel.x, pixel.y + 1);
                    break;
                case 3: // bottom 
                    result = new Vector2Int(pixel.x, pixel.y - 1);
                    break;
                case 4:
                    result = new Vector2Int(pixel.x - 1, pixel.y - 1);
                    break;
                case 5:
                    result = new Vector2Int(pixel.x - 1, pixel.y + 1);
                    break;
                case 6:
                    result = new Vector2Int(pixel.x + 1, pixel.y - 1);
                    break;
                case 7:
                    result = new Vector2Int(pixel.x + 1, pixel.y + 1);
                    break;
            }

            return result;
        }

        private static bool HasAlphaAdjacentPixel(Texture2D image, Vector2Int pixel, float alphaCutoff)
        {
            // Returns true at the first of the eight neighbours that is outside the image or below
            // the cutoff, so pixels on the image border always count as edges.
            for (int adjacentIndex = 0; adjacentIndex < 8; ++adjacentIndex)
            {
                Vector2Int adjacentPixel = GetAdjacentPixel(pixel, adjacentIndex);

                // pixels outside the border count as pixels with 0 alpha 
                if ((adjacentPixel.x < 0) ||
                    (adjacentPixel.x >= image.width))
                {
                    return true;
                }
                if ((adjacentPixel.y < 0) ||
                     (adjacentPixel.y >= image.height))
                {
                    return true;
                }

                if (image.GetPixel(adjacentPixel.x, adjacentPixel.y).a < alphaCutoff)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
