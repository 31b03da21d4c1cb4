using System.Xml;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// Gera malhas de Elementos Areia no terreno.
    /// </summary>
    public class SandElementsBuilder : FlatSurfaceElementsBuilder
    {
        /// <summary>
        /// Matches on value alone, whatever the tag key.
        /// </summary>
        private const string XPATH_SAND_TAGS = "@v=\"sand\"or @v=\"playground\"or @v=\"beach_resort\"";

        private void Awake()
        {
            _flatElementHeightOffset = 0.1f;
        }

        /// <summary>
        /// Carrega os dados do mapa.
        /// </summary>
        /// <param name="data">Dados no formato XmlDocument.</param>
        /// <param name="cancelationTokenSource">Token para desligar a operação.</param>
        public void LoadData(XmlDocument data, System.Threading.CancellationTokenSource cancelationTokenSource)
        {
            // Ways tagged highway are skipped, and relations count only with type multipolygon.
            // The query runs on a pool thread, so data must stay unchanged meanwhile.
            _loadDataTask = System.Threading.Tasks.Task.Run(() => 
                LoadData(data.SelectNodes("//way[tag[" + XPATH_SAND_TAGS + "] and not(tag[@k=\"highway\"])]| //relation[tag[@k=\"type\"][@v=\"multipolygon\"] and tag[" + XPATH_SAND_TAGS + "]]"),
                    cancelationTokenSource)
            );
        }
    }
}
