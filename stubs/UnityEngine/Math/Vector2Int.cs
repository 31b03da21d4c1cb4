// Stand-in for UnityEngine.Vector2Int (Unity is not available here): integer grid cells as the game uses them (public fields x, y).
using System;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Vector2Int, there are no == or != operators and no zero, one or direction
    /// constants, so values are compared with Equals.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        [DataMember] public int x;
        [DataMember] public int y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2Int RoundToInt(Vector2 v) => new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));

        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
        public static Vector2Int operator -(Vector2Int a, Vector2Int b) => new Vector2Int(a.x - b.x, a.y - b.y);
        public static Vector2Int operator *(Vector2Int a, Vector2Int b) => new Vector2Int(a.x * b.x, a.y * b.y);

        public static implicit operator Vector2(Vector2Int v) => new Vector2(v.x, v.y);

        public bool Equals(Vector2Int other) => x == other.x && y == other.y;
        public override bool Equals(object other) => other is Vector2Int v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override string ToString() => "(" + x + ", " + y + ")";
    }
}
