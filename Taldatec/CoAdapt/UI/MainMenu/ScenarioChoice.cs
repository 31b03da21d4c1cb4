/*
 * Builds a clickable row on Start for every scenario in the serialized list, after destroying any
 * rows already in the container. Clicking a row records that scenario as ActiveScenario and then
 * raises ScenarioChosen.
 */
using System.Collections.Generic;
using Taldatec.CoAdapt.StoryMode;
using UnityEngine;
using UnityEngine.Events;

namespace Taldatec.CoAdapt.UI.MainMenu
{
    public class ScenarioChoice : MonoBehaviour
    {
        /// <summary>
        /// The event carries no data; listeners read ActiveScenario after it fires.
        /// </summary>
        public delegate void ScenarioChosenEvent();
        public ScenarioChosenEvent ScenarioChosen;
        
        #region Fields

        [SerializeField]
        private List<ScenarioDataHolder> _scenarios;

        [SerializeField]
        private ScenarioRow _rowPrefab;

        [SerializeField]
        private RectTransform _scenariosContainer;

        private List<ScenarioRow> _rows;

        private ScenarioDataHolder _activeScenario;

        #endregion

        #region Properties

        public ScenarioDataHolder ActiveScenario { get => _activeScenario; }

        #endregion

        #region Unity

        private void Start()
        {
            DestroyAllElements();
            SpawnElements();
        }

        #endregion


        private void SpawnElements()
        {
            foreach (var scenario in _scenarios)
            {
                var row = Instantiate(_rowPrefab, _scenariosContainer);
                // Duration is formatted with no decimals, so 12.6 shows as 13. The lambda captures
                // this iteration's scenario, giving each row its own target.
                row.Setup(scenario.ID, scenario._scenarioDuration.ToString("F0"), () => OnScenarioChoose(scenario));
            }
        }

        private void OnScenarioChoose(ScenarioDataHolder scenario)
        {
            // Set before the event fires so listeners see the new choice.
            _activeScenario = scenario;
            ScenarioChosen.Invoke();
        }

        private void DestroyAllElements()
        {
            foreach (Transform child in _scenariosContainer)
                Destroy(child.gameObject);
        }
    }
}
