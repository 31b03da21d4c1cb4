/*
 * Merges touching area elements that share the same ElementData into one area per connected group.
 * Input is grouped by data, then each group is split by flood fill into connected clusters, where
 * two areas connect when their bounds overlap and a vertex of one lies within 0.02 units of a
 * vertex of the other. For each cluster of two or more, map data totals are taken off, the meshes
 * are combined into the first element, the other elements are destroyed, and elements that sat on
 * them and the totals are carried back onto the merged area. Usage-finished is raised once after
 * all groups are done.
 */
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Data.MapElements;
using Taldatec.CoAdapt.Extensions;
using Taldatec.CoAdapt.MapEditor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Taldatec.CoAdapt.MapEditor.Tools
{
	public class MergingTool : EditorTool
	{
		/// <summary>
		/// The array is grouped by data before merging, so areas with different data never merge
		/// even when they touch.
		/// </summary>
		public void MergeAreasInList(AreaElement[] areaElements)
		{
			var splitted = SplitByType(areaElements);
			MergeByType(splitted);
			InvokeUsageFinishedEvent();
		}

		/// <summary>
		/// Merges every AreaElement that FindObjectsOfType returns in the loaded scenes.
		/// </summary>
		public void MergeAllAreas()
		{
			AreaElement[] areaElements = FindObjectsOfType<AreaElement>();
			MergeAreasInList(areaElements);
		}

		/// <summary>
		/// Merging has no cost.
		/// </summary>
		protected override float GetOperationCost()
		{
			return 0f;
		}

		/// <summary>
		/// Groups are keyed by each element's Data, so two areas fall in one group only when the
		/// dictionary finds their Data equal.
		/// </summary>
		private Dictionary<ElementData, List<AreaElement>> SplitByType(AreaElement[] areaElements)
		{
			Dictionary<ElementData, List<AreaElement>> splittedByData = new Dictionary<ElementData, List<AreaElement>>();
			for (int i = 0; i < areaElements.Length; i++)
			{
				if (splittedByData.ContainsKey(areaElements[i].Data) == false) { splittedByData.Add(areaElements[i].Data, new List<AreaElement>()); }
				splittedByData[areaElements[i].Data].Add(areaElements[i]);
			}

			return splittedByData;
		}

		private void MergeByType(Dictionary<ElementData, List<AreaElement>> areaElements)
		{
			foreach (var areaElementsByType in areaElements)
			{
				MergeConnectedAreas(areaElementsByType.Value, areaElementsByType.Key);				
			}
		}

		/// <summary>
		/// Consumes the list: each pass takes the first remaining area as a seed, pulls everything
		/// connected to it out of the list, and merges that cluster. A cluster of one is left
		/// unchanged.
		/// </summary>
		private void MergeConnectedAreas(List<AreaElement> areaElements, ElementData data)
		{
			while (areaElements.Count > 0)
			{
				List<AreaElement> connected = new List<AreaElement>();
				connected.Add(areaElements[0]);
				areaElements.RemoveAt(0);

				HandleConnectionCheck(ref areaElements, ref connected);

				if (connected.Count > 1)
				{
					// Gathering and subtracting must come before the merge, because
					// MergeAreasInList sets the first element's size to zero and removes it from
					// the list.
					GetElementsOnTop(connected, out List<MapElement>[] elementsOnTop, out float[] sizes);
					RemoveFromMapData(connected, sizes);

					AreaElement mergedArea = MergeAreasInList(connected);
					mergedArea.FinishConstruction(null);

					DestroyUnnessesaryAreas(connected);

					AddElementsOnTop(mergedArea, elementsOnTop);

					AddToMapData(mergedArea, sizes);
				}
			}
		}

		/// <summary>
		/// The outer loop reads connectedElements.Count on each pass, so areas added during the
		/// scan are checked in turn, which makes connection transitive. For example, with A
		/// touching B and B touching C, C joins through B.
		/// </summary>
		private void HandleConnectionCheck(ref List<AreaElement> areaElements, ref List<AreaElement> connectedElements)
		{
			for (int i = 0; i < connectedElements.Count; i++)
			{
				for (int j = 0; j < areaElements.Count; j++)
				{
					if (IsColliding(connectedElements[i], areaElements[j]))
					{
						connectedElements.Add(areaElements[j]);
						areaElements.RemoveAt(j);
						// Steps back so the element that shifted into the removed slot is still
						// checked.
						j--;
					}
				}
			}
		}

		/// <summary>
		/// sizes has one entry per element. elementsOnTop skips element 0, whose GameObject becomes
		/// the merged area, so entry i - 1 holds element i's list.
		/// </summary>
		private void GetElementsOnTop(List<AreaElement> elements, out List<MapElement>[] elementsOnTop, out float[] sizes)
		{
			elementsOnTop = new List<MapElement>[elements.Count - 1];
			sizes = new float[elements.Count];

			for (int i = 0; i < elements.Count; i++)
			{
				AreaColisionHelper colisionHelper = elements[i].GetComponent<AreaColisionHelper>();
				sizes[i] = colisionHelper.CarvingElementsSize();

				if (i > 0)
				{
					elementsOnTop[i - 1] = colisionHelper.GetElementsOnTop;
				}
			}
		}

		/// <summary>
		/// Areas still under construction never count as connected.
		/// </summary>
		private bool IsColliding(AreaElement firstArea, AreaElement secondArea)
		{
			if (firstArea.InConstruction || secondArea.InConstruction) { return false; }

			MeshFilter firstMeshFilter = firstArea.GetComponent<MeshFilter>();
			MeshFilter secondMeshFilter = secondArea.GetComponent<MeshFilter>();

			// Bounds overlap is a cheap early rejection before the vertex-by-vertex comparison.
			if (firstArea.GetComponent<MeshCollider>().bounds.Intersects(secondArea.GetComponent<MeshCollider>().bounds) == false) { return false; }

			// Vertices are moved to world space and de-duplicated, so areas with different
			// transforms can be compared.
			Vector3[] firstVertices = firstMeshFilter.mesh.vertices.Select(firstArea.transform.TransformPoint).Distinct().ToArray();
			Vector3[] secondVertices = secondMeshFilter.mesh.vertices.Select(secondArea.transform.TransformPoint).Distinct().ToArray();

			for (int i = 0; i < firstVertices.Length; i++)
			{
				for (int j = 0; j < secondVertices.Length; j++)
				{
					if (Vector3.Distance(firstVertices[i], secondVertices[j]) < 0.02f) { return true; }
				}
			}

			return false;
		}

		private void AddElementsOnTop(AreaElement element, List<MapElement>[] elementsOnTop)
		{
			AreaColisionHelper colision = element.gameObject.GetComponent<AreaColisionHelper>();

			foreach (var elList in elementsOnTop)
			{
				colision.AddElementOnTop(elList);
			}
		}

		/// <summary>
		/// Takes each area's size minus its carved size out of the map data. For example, sizes 10
		/// and 6 with carved 2 and 1 remove 8 and 5.
		/// </summary>
		private void RemoveFromMapData(List<AreaElement> connectedElements, float[] sizes)
		{
			for (int i = 0; i < connectedElements.Count; i++)
			{
				UpdateMapData(connectedElements[i].Data, -(connectedElements[i].Size - sizes[i]));
			}
		}

		/// <summary>
		/// Every mesh is combined with its localToWorldMatrix, so the result is in world space.
		/// That is why the surviving first element's transform is reset afterwards. Only the first
		/// material is kept.
		/// </summary>
		private AreaElement MergeAreasInList(List<AreaElement> connectedElements)
		{
			CombineInstance[] combine = new CombineInstance[connectedElements.Count];

			for (int i = 0; i < connectedElements.Count; i++)
			{
				combine[i].mesh = connectedElements[i].GetComponent<MeshFilter>().sharedMesh;
				combine[i].transform = connectedElements[i].transform.localToWorldMatrix;
			}

			Mesh optimizedMesh = new Mesh();
			optimizedMesh.CombineMeshes(combine);
			optimizedMesh.Optimize();
			optimizedMesh = MeshOptimizer.OptimizeForAreaElement(optimizedMesh);

			connectedElements[0].GetComponent<MeshFilter>().sharedMesh = optimizedMesh;
			connectedElements[0].SetSize(0f);
			// The collider gets a double-sided copy of the merged mesh, while the filter keeps the
			// single-sided one.
			connectedElements[0].GetComponent<MeshCollider>().sharedMesh = optimizedMesh.MakeDoubleSided();

			MeshRenderer connectedRenderer = connectedElements[0].GetComponent<MeshRenderer>();
			Material[] materials = connectedRenderer.materials;

			Array.Resize(ref materials, 1);
			connectedRenderer.materials = materials;

			AreaElement firstArea = connectedElements[0];
			connectedElements.RemoveAt(0);

			firstArea.transform.ResetTransform();

			return firstArea;
		}

		private void DestroyUnnessesaryAreas(List<AreaElement> connectedElements)
		{
			foreach (var element in connectedElements)
			{
				Destroy(element.gameObject);
			}
		}

		/// <summary>
		/// Adds the merged size minus the summed carved sizes. In the example above, a merged size
		/// of 16 adds 16 - 3 = 13, matching the 13 removed.
		/// </summary>
		private void AddToMapData(AreaElement element, float[] sizes)
		{
			float carvedSize = 0f;
			foreach (var size in sizes)
			{
				carvedSize += size;
			}
			
			UpdateMapData(element.Data, element.Size - carvedSize);
			element.InvokeRemovedEvent();
		}
	}
}
