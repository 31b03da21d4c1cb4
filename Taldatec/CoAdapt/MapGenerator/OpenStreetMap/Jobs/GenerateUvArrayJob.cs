/*
 * Gives every vertex a UV equal to its x and z position, so textures project from above in world
 * units.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap.Jobs
{
	[BurstCompile(CompileSynchronously = true)]
	public struct GenerateUvArrayJob : IJobFor
	{
		public NativeList<Vector3> VerticesList;
		public NativeArray<Vector2> UvArray;
		
		public void Execute(int index)
		{
			UvArray[index] = new Vector2(VerticesList[index].x, VerticesList[index].z);
		}
	}
}
