/*
 * Reorders and trims generic lists and computes an axis-aligned box around TriangleNet vertices.
 * Both Move overloads take the item out before inserting it. If the target lay after the old slot,
 * they lower it by one, so the item lands just before the element that originally held newIndex.
 * RemoveBetween treats the list as circular and keeps both end elements.
 */
using System.Collections.Generic;
using Taldatec.CoAdapt.MapGenerator.Data;
using TriangleNet.Geometry;

namespace Taldatec.CoAdapt.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Moving index 0 to 2 in [a,b,c,d] removes a, lowers the target to 1 and gives [b,a,c,d].
        /// </summary>
        public static void Move<T>(this List<T> list, int oldIndex, int newIndex)
        {
            T item = list[oldIndex];
            list.RemoveAt(oldIndex);
            if (newIndex > oldIndex)
            {
                newIndex--;
            }
            list.Insert(newIndex, item);
        }

        public static void Move<T>(this List<T> list, T item, int newIndex)
        {
            if (item != null)
            {
                int oldIndex = list.IndexOf(item);
                // An item not found in the list leaves the list unchanged.
                if (oldIndex > -1)
                {
                    list.RemoveAt(oldIndex);
                    if (newIndex > oldIndex)
                        newIndex--;
                    list.Insert(newIndex, item);
                }
            }
        }

        /// <summary>
        /// Removes the elements strictly between startIndex and endIndex, walking forward and
        /// wrapping past the end. With count 5, start 3 and end 1, it removes the original indices
        /// 4 and 0.
        /// </summary>
        public static void RemoveBetween<T>(this List<T> list, int startIndex, int endIndex)
        {
            // When startIndex is the last slot, the walk begins at index 0.
            int current = startIndex < list.Count - 1 ? startIndex + 1 : 0;

            while (current != endIndex)
            {
                list.RemoveAt(current);
                // A removal before endIndex shifts the end element down, so endIndex drops by one
                // to keep naming it.
                if (current < endIndex)
                    endIndex--;
                // Running past the last index wraps the walk to the front.
                if (current > list.Count - 1)
                {
                    current = 0;
                    if (endIndex == 0)
                        break;
                }
            }
        }

        /// <summary>
        /// An empty list returns the new BoundingBox untouched. Coordinates are cast to float.
        /// </summary>
        public static BoundingBox GetBoundingBox(this List<Vertex> list)
        {
            BoundingBox bb = new BoundingBox();
            for (int i = 0; i < list.Count; i++)
            {
                // The first vertex seeds all four sides.
                if (i == 0)
                {
                    bb.Left = bb.Right = (float)list[i].X;
                    bb.Bottom = bb.Top = (float)list[i].Y;
                }
                else
                {
                    // An else-if is enough, because Left never exceeds Right, so a value below
                    // Left cannot be above Right.
                    if (bb.Left > (float)list[i].X)
                    {
                        bb.Left = (float)list[i].X;
                    }
                    else if (bb.Right < (float)list[i].X)
                    {
                        bb.Right = (float)list[i].X;
                    }

                    if (bb.Bottom > (float)list[i].Y)
                    {
                        bb.Bottom = (float)list[i].Y;
                    }
                    else if (bb.Top < (float)list[i].Y)
                    {
                        bb.Top = (float)list[i].Y;
                    }
                }
            }
            return bb;
        }
    }
}
