/*
 * Selects grass-like OpenStreetMap areas and loads them on a thread-pool task, keeping the task in
 * _loadDataTask. Parsing and mesh building are inherited from FlatSurfaceElementsBuilder and its
 * base.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Taldatec.CoAdapt.MapGenerator.Data;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
	public class GrassElementsBuilder : FlatSurfaceElementsBuilder
	{
		/// <summary>
		/// Only tag values are tested, so an element matches whatever key carries one of these
		/// values.
		/// </summary>
		private const string XPATH_GRASS_TAGS = "@v=\"grass\"" +
		                                        "or @v=\"meadow\"" +
		                                        "or @v=\"wood\"" +
		                                        "or @v=\"garden\"" +
		                                        "or @v=\"forest\"" +
		                                        "or @v=\"pitch\"" +
		                                        "or @v=\"park\"" +
		                                        "or @v=\"nature_reserve\"" +
		                                        "or @v=\"golf_course\"" +
		                                        "or @v=\"dog_park\"" +
		                                        "or @v=\"recreation_ground\"";

		public void LoadData(XmlDocument data, CancellationTokenSource cancelationTokenSource)
		{
			// Ways that also carry a highway tag are excluded. Relations must be multipolygons
			// with a matching value.
			_loadDataTask = Task.Run(() => LoadData(data.SelectNodes("//way[tag[" + XPATH_GRASS_TAGS + "] and not(tag[@k=\"highway\"])]" +
			                                   $"| //relation[tag[@k=\"type\"][@v=\"multipolygon\"] and tag[{XPATH_GRASS_TAGS}]]"), cancelationTokenSource));
		}
	}
}
