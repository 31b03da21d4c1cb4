using System.Xml;
using UnityEngine;

namespace Taldatec.CoAdapt.MapGenerator.OpenStreetMap
{
    /// <summary>
    /// Gera malhas de Elementos de Estacionamento no terreno.
    /// </summary>
    public class ParkingElementsBuilder : FlatSurfaceElementsBuilder
    {
        /// <summary>
        /// The key must be amenity; the parentheses apply it to both values, parking and
        /// parking_space.
        /// </summary>
        private const string XPATH_PARKING_TAGS = "@k=\"amenity\" and (@v=\"parking\"or @v=\"parking_space\")";

        private void Awake()
        {
            _flatElementHeightOffset = -0.1f;
        }

        /// <summary>
        /// Carrega os dados do mapa.
        /// </summary>
        /// <param name="data">Dados no formato XmlDocument.</param>
        /// <param name="cancelationTokenSource">Token para desligar a operação.</param>
        public void LoadData(XmlDocument data, System.Threading.CancellationTokenSource cancelationTokenSource)
        {
            // The query runs on a pool thread, so data must stay unchanged until _loadDataTask
            // completes.
            _loadDataTask = System.Threading.Tasks.Task.Run(() => 
                LoadData(data.SelectNodes("//way[tag[" + XPATH_PARKING_TAGS + "]]"),
                    cancelationTokenSource)
            );
        }
    }
}
