using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.MapEditor.Tools;
using System.Collections;
using UnityEngine;


namespace Taldatec.CoAdapt.Simulator
{
    /// <summary>
    /// Turns map edits into money changes, and works out starting money and periodic income from
    /// map areas minus maintenance costs.
    /// </summary>
    public class GeneralDataCalculator : MonoBehaviour
    {
        // the script holding all the relevant information
        [SerializeField] private GeneralData _generalData;
        [SerializeField] private GeneralDataCalculationData _generalDataCalculationData;
        // this number holds the overall increase and is used for setting this as static only,
        // if the number is set to more than 0 it will be used as monthly income, if number lower than dynamic evaluation of areas is used for calculating monthly income
        private int _overallMonthyIncrease = 0;
        [SerializeField] private EditorTool[] _tools;
        [SerializeField] private MapData _mapData;
        [SerializeField] private SimulationData _simulationData;

        // indirect subscribe to the game information so the edditor can work with the hook on demand provided by the team leader later
        private IEnumerator Start()
        {
            _generalData.GenerateGameID();
            foreach (EditorTool tool in _tools)
            {
                // Each tool edit now runs UpdateGeneralData, which charges or refunds through
                // GeneralData.
                tool.OnMapDataUpdated += UpdateGeneralData;
            }
            // we are not sure when this script is going to get inicialized so i better delay it so scriot execution order is sent in would not matter
            yield return new WaitForSeconds(1f);
        }

        public void SetGameID(long gameID)
        {
            _generalData.GameID = gameID;
        }


        public void InitializeWithStaticMoney(int money)
        {
            _generalData.Money = money;


        }

        public bool HasEnught(int cost)
        {
            return _generalData.HasEnoughMoneyForOperation(cost);
        }
        public void OverrideMonthlyIncreae(int value)
        {
            _overallMonthyIncrease = value;
        }
        /// <summary>
        /// Point-type elements use their flat build or demolish cost per event, whatever the
        /// quantity. Other elements scale the cost by the quantity difference. For non-point
        /// elements a zero difference falls through to the sale branch and moves 0.
        /// </summary>
        public void UpdateGeneralData(ElementData data, float quantityDifference)
        {
            if (data.IsPointType)
            {
                if (quantityDifference > 0) {
                    BuyItemForValue(Mathf.CeilToInt(data.BuildCost));
                    return;
                }
                ItemSold(Mathf.CeilToInt(Mathf.Abs(data.DemolishCost)));
                return;
            }
            if (quantityDifference > 0)
            {
                // Rounds up, so 2.5 units at cost 3 charge 8 rather than 7.5.
                BuyItemForValue(Mathf.CeilToInt(data.BuildCost * quantityDifference));
                return;
            }
            // Abs makes the amount positive whatever the sign of the difference or the demolish
            // cost. For example, -2 units at cost 1.2 gives 3.
            ItemSold(Mathf.CeilToInt(Mathf.Abs(data.DemolishCost * quantityDifference)));
        }


        public void CalculateStartingMoney()
        {
            (float buildingAreas, float greenbuildingAreas, float areas) buildings;
            _mapData.SplitToBuildingAndNonBuildingAreas(out buildings);
            // Rounded up. For example, 10.1 building area at multiplier 5 plus 4 area at
            // multiplier 2 is 58.5, which becomes 59.
            _generalData.Money = Mathf.CeilToInt(buildings.buildingAreas * _generalDataCalculationData.StartingBuildingMultiplier + buildings.areas * _generalDataCalculationData.StartingAreaMultiplier);
        }
        public void AddAnnualIncrease()
        {
            // A positive override replaces the area-based income. The net is split over 365 and
            // floored at zero, so costs above the override never take money. For example, 36500
            // with costs 0 adds 100 per call.
            if (_overallMonthyIncrease > 0)
            {
                _generalData.AddMoney(Mathf.Max(0, Mathf.CeilToInt((_overallMonthyIncrease - CalculateAnnualCosts()) / 365f)), "annualIncome");
                return; 
            }
            (float buildingAreas, float greenbuildingAreas,float areas) buildings;
            _mapData.SplitToBuildingAndNonBuildingAreas(out buildings);
            // This path has no zero floor, so when maintenance exceeds area income the call
            // subtracts money.
            _generalData.AddMoney(Mathf.CeilToInt((buildings.buildingAreas * _generalDataCalculationData.AnnualBuildingMultiplier + buildings.areas * _generalDataCalculationData.AnnualAreaMultiplier - CalculateAnnualCosts()) / 365f), "annualIncome");
        }
        public void BuyItemForValue(int cost)
        {
            _generalData.AddMoney(-cost, "itemBought");
        }
        public void ItemSold(int cost)
        {
            _generalData.AddMoney(-cost, "itemSold");
        }

        // For events
        public void MoneyFromHost(int amount)
        {
            _generalData.AddMoney(amount, "fromHost");
        }

        public void SetCoordinates(float latMin, float longMin, float latMax, float longMax)
        {
            var box = new GeneralData.BoundingBox();
            box.Bottom = latMin;
            box.Top = latMax;
            box.Left = longMin;
            box.Right = longMax;

            _generalData.Coordinates = box;
        }
        /// <summary>
        /// Takes one object argument and ignores it, forwarding to the parameterless overload.
        /// </summary>
        private void AddAnnualIncrease(object parameters)
        {
            AddAnnualIncrease();
        }
        private int CalculateAnnualCosts()
        {
            // Floors the maintenance total, so costs below 1 count as zero.
            return Mathf.FloorToInt(_simulationData.TotalMaintanceCosts);
        }
    }
}
