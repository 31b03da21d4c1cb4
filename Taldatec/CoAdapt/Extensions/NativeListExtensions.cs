/*
 * Converts a NativeList of Vector2 to TriangleNet vertices and reorders its elements in place,
 * using the same target-index rule as List Move.
 */
using System.Collections.Generic;
using TriangleNet.Geometry;
using Unity.Collections;
using UnityEngine;

namespace Taldatec.CoAdapt.Extensions
{

    public static class NativeListExtensions
    {
        public static List<Vertex> ToVertexList(this NativeList<Vector2> vector2List)
        {
            var vertexList = new List<Vertex>();
            foreach (var vector2 in vector2List)
            {
                vertexList.Add(new Vertex(vector2.x, vector2.y));
            }

            return vertexList;
        }

        public static void Move(this NativeList<Vector2> vector2List, int oldIndex, int newIndex)
        {
            Vector2 item = vector2List[oldIndex];
            vector2List.RemoveAt(oldIndex);
            if (newIndex > oldIndex)
            {
                newIndex--;
            }
            // InsertRange opens one slot at newIndex by shifting later items right, and the next
            // line fills that slot with the saved item.
            vector2List.InsertRange(newIndex, 1);
            vector2List[newIndex] = item;
        }
    }
}
