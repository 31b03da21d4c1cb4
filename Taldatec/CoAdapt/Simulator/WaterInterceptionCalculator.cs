/*
 * Estimates, for each rain-water measure on a map, how much water it keeps per year by running a
 * day-by-day water balance over the asset's meteorological series. Each method reads surface areas
 * from the map by element ID, where a missing ID reads as area 0, and most return 0 early when
 * their own measure has no area. They share one pattern: daily rain above a starting loss becomes
 * inflow, and a store fills, drains or evaporates and spills past its capacity. Each returns
 * yearly inflow minus yearly spill and rejected inflow, with every total divided by rows/365. The
 * methods keep no state between calls.
 */
using System;
using System.Collections.Generic;
using Taldatec.CoAdapt.Data;
using Taldatec.CoAdapt.Simulator.WaterInterception;
using Taldatec.Extensions;
using UnityEngine;

namespace Taldatec.CoAdapt.Simulator
{
    public partial class WaterInterceptionCalculator:MonoBehaviour
    {
        /// <summary>
        /// Source of all parameters and the daily series; it must be assigned before any
        /// calculation runs.
        /// </summary>
        [SerializeField]
        WaterInterceptionDataHolder _waterInterceptionDataHolder;
                         
        /// <summary>
        /// Supplies element areas through SimpleList() and the drainage entries. List.Find returns
        /// a default tuple for a missing ID, so that area reads as 0.
        /// </summary>
        [SerializeField]
        MapData _mapData;

        public float CalculateDrainage()
        {
            //Pole povodí A s retencí [ha]: zbytkový úbytek srážek
            float drainageArea_A_ha = 0;
            //Odtokový koeficient
            float drainageCoeficient = 0;
            // Each entry pairs an element with its area, and the element's WaterInterceptionGroup
            // selects its starting rain loss.
            KeyValuePair<ElementData, float>[] drainageData = _mapData._drainageData;
            for (int i = 0; i < drainageData.Length; i++)
            {
                drainageArea_A_ha += drainageData[i].Value;
                // Area-weighted sum: areas 2 and 3 with losses 1 and 4 give 14, and dividing by
                // the total area 5 gives an average loss of 2.8.
                drainageCoeficient += drainageData[i].Value * _waterInterceptionDataHolder.StartingRainLoss[drainageData[i].Key.WaterInterceptionGroup];
            }
            // With no area the average would be 0/0, so the coefficient is set to 0 instead.
            drainageCoeficient = drainageArea_A_ha == 0 ? 0 : drainageCoeficient / drainageArea_A_ha;
            float retention = 0;
            for (int i = 0; i < _waterInterceptionDataHolder.MeterologicalData.Length; i++)
            {
                // Only rain above the average loss counts; drier days add nothing rather than a
                // negative amount.
                retention += Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - drainageCoeficient);
            }
            //Extrapoluje sa na ročné zadžanie a prepočíta na m3
            retention = retention*.001f*drainageArea_A_ha/ (_waterInterceptionDataHolder.MeterologicalData.Length / 365f);

            // With an empty meteorological series the yearly divisor above is zero, so the
            // returned float is NaN rather than 0.
            return retention;
        }

        /// <summary>
        /// Simulates a barrel filled by excess rain from the impervious area and emptied by
        /// watering grass and plant areas every third day of the watering season. Returns yearly
        /// excess rain from that area minus the yearly volume that spills from a full barrel.
        /// </summary>
        public float CalculateWaterBarrels()
        {
            // Barrel capacity is Quantity times the summed shrub and tree area; with neither on
            // the map the capacity is 0 and the method returns 0.
            var potWatering = _waterInterceptionDataHolder.WaterBarrelData.Quantity * ((_mapData.SimpleList().Find((element) => element.Item1 == ID.ShrubsAndBushes)).Item2 + (_mapData.SimpleList().Find((element) => element.Item1 == ID.Trees)).Item2);
            if(potWatering==0)
            {
                return 0;
            }
            var waterBarrelArea = (_mapData.SimpleList().Find((element) => element.Item1 == ID.ImpervSurface)).Item2;
            // GetPlantsArea is added to the grass area here, so watering demand covers both.
            var grassArea = GetGrassArea() + GetPlantsArea();
            float spentWartering = 0;
            float retention = 0;
            float barrelContent = 0;
            for (int i = 0; i < _waterInterceptionDataHolder.MeterologicalData.Length; i++)
            {
                // Ten-day period of the year, 0 to 36, checked against the watering season bounds.
                int week = Mathf.FloorToInt((i % 365) / 10f);
                var newRetantion = Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[1]);
                float lastRetention = 0;
                // A three-day rain sum is formed only from the third day on; on days 0 and 1 it
                // stays 0, so those days count as dry.
                if (i > 1)
                {
                    lastRetention = _waterInterceptionDataHolder.MeterologicalData[i - 2].rain + _waterInterceptionDataHolder.MeterologicalData[i - 1].rain + _waterInterceptionDataHolder.MeterologicalData[i].rain;
                }
                float barrelRefilPerTriDay = 0;
                // Watering happens only on days divisible by 3, inside the season, after a
                // three-day rain sum below BorderlineValue. For example, day 120 falls in period
                // 12 and is watered if the season spans 10 to 20 and the sum is below the
                // threshold.
                if (week >=_waterInterceptionDataHolder.WaterBarrelData.WateringSeasonStart && week <= _waterInterceptionDataHolder.WaterBarrelData.WateringSeasonEnd && i % 3==0 && lastRetention < _waterInterceptionDataHolder.WaterBarrelData.BorderlineValue)
                {
                    barrelRefilPerTriDay = _waterInterceptionDataHolder.WaterBarrelData.WateringAmount;
                }
                var newWatring = .001f * barrelRefilPerTriDay * grassArea;
                retention += newRetantion;

                // Watering is drawn first and the content is clamped at 0, so demand beyond what
                // the barrel holds is simply not met; inflow is added afterwards.
                var barrelRequest = barrelContent - newWatring;
                var newBarrelContent = Mathf.Max(0, barrelRequest) + .001f * newRetantion * waterBarrelArea;
                // Content above capacity spills: capacity 2, content 1.5, watering 0.5 and inflow
                // 1.2 give 2.2, so 0.2 spills and the barrel stays at 2.
                if (newBarrelContent > potWatering)
                {
                    spentWartering += newBarrelContent - potWatering;
                    newBarrelContent = potWatering;
                }
                barrelContent = newBarrelContent;
            }
            spentWartering /= _waterInterceptionDataHolder.MeterologicalData.Length / 365f;
            return .001f * retention * waterBarrelArea / (_waterInterceptionDataHolder.MeterologicalData.Length / 365f)-spentWartering;
        }

        /// <summary>
        /// Treats the green roof layer as a store holding thickness times porosity. It gains daily
        /// rain minus weighted evaporation, is clamped between empty and full, and spills the rest.
        /// Returns yearly excess rain from the roof minus yearly spill.
        /// </summary>
        public float CalculateGreenRoofs(bool IsIntensive)
        {
            //green roofs
            var roofType = IsIntensive ? ID.GreenRoofIntensiv : ID.GreenRoofExtensiv;
            // IsIntensive selects the intensive or extensive parameters; without that roof type on
            // the map the method returns 0.
            var greenRoofArea = (_mapData.SimpleList().Find((el) => el.Item1 == roofType)).Item2;
            if (greenRoofArea == 0)
            {
                return 0;
            }
            var V = .001f * greenRoofArea * (
                IsIntensive ? _waterInterceptionDataHolder.GreenRoofsIntensive._thickness * _waterInterceptionDataHolder.GreenRoofsIntensive._porosity :
                _waterInterceptionDataHolder.GreenRoofsExtensive._thickness * _waterInterceptionDataHolder.GreenRoofsExtensive._porosity);

            var content = V * (IsIntensive? _waterInterceptionDataHolder.GreenRoofsIntensive._startingFillness :_waterInterceptionDataHolder.GreenRoofsExtensive._startingFillness);
            float retention = 0;
            float barrelOverflow = 0;
            for (int i = 0; i < _waterInterceptionDataHolder.MeterologicalData.Length; i++)
            {
                int week = Mathf.FloorToInt((i % 365) / 10f);
                var newRetantion = Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[1]);
                // Daily evaporation is scaled by the ten-day seasonal factor for green roofs.
                var evaporation = _waterInterceptionDataHolder.MeterologicalData[i].evaporation * _waterInterceptionDataHolder.GreenWoofWeeklyParameter[week];
                retention += newRetantion;
                // The store gains the full daily rain, while the retention total above uses only
                // rain beyond the starting loss.
                var newContent = content + .001f * (_waterInterceptionDataHolder.MeterologicalData[i].rain - evaporation) * greenRoofArea;
                // A day with more evaporation than water empties the store to 0, never below.
                var newBarrelContent = Mathf.Max(Mathf.Min(V, newContent), 0);

                if(newContent>V)
                {
                    // Only the part above the store volume counts as spill, and it is added before
                    // the content is clamped.
                    barrelOverflow += Mathf.Max(0, newContent - V);
                }
                content = newBarrelContent;
            }
            barrelOverflow /= _waterInterceptionDataHolder.MeterologicalData.Length /365f;

            return .001f * retention *greenRoofArea / (_waterInterceptionDataHolder.MeterologicalData.Length / 365f)- barrelOverflow;

        }

        /// <summary>
        /// Picks parameters by ID. RetentionGrove uses the absorption ditch pack and RainGarden the
        /// isolated rain garden pack. Every other ID uses the non-isolated pack while still reading
        /// the RainGarden area and the rain garden seasonal factors.
        /// </summary>
        public float CalculateAbsorbtoinDirchAndGardens(ID type)
        {
            if (type == ID.RetentionGrove)
            {
                return CalculateDirchGarden(_waterInterceptionDataHolder.AbsorbtionDitchData, _waterInterceptionDataHolder.AbsorbtionDitchWeeklyParameter, ID.RetentionGrove);
            }
            if (type == ID.RainGarden)
            {
                return CalculateDirchGarden(_waterInterceptionDataHolder.RainGardenDataIsolated, _waterInterceptionDataHolder.RainGardenWeeklyParameter, ID.RainGarden);
            }
            return CalculateDirchGarden(_waterInterceptionDataHolder.RainGardenDataNotisolated, _waterInterceptionDataHolder.RainGardenWeeklyParameter, ID.RainGarden);
        }

        /// <summary>
        /// Models a ditch or garden as a trough whose water depth decays exponentially through
        /// bottom and wall infiltration, fed daily by excess rain from the impervious and garden
        /// areas. Returns yearly inflow minus yearly inflow rejected on heavy days and yearly
        /// overflow above the trough depth.
        /// </summary>
        public float CalculateDirchGarden(WaterInterceptionDataHolder.CalculationDataPack calculationData, float[] weeklyParameter,ID id)
        {
            // F is an effective width: the base width plus depth divided by the wall angle value.
            // Multiplying by the element's map area gives S, and S times depth gives the full
            // volume Vmax.
            float F = calculationData._ditchWidth + calculationData._dithDepth / calculationData._wallAngle;
            var waterBarrelArea = (_mapData.SimpleList().Find((el) => el.Item1 == id)).Item2;
            if (waterBarrelArea == 0)
            {
                return 0;
            }
            var S = F * waterBarrelArea;
            var Vmax = S * calculationData._dithDepth;

            // alfa is a negative daily decay rate of the water depth, combining bottom
            // infiltration over depth and wall infiltration over width; beta is alfa divided by
            // 24.
            var alfa = -(calculationData._deepFiltrationValue / calculationData._dithDepth + 2* calculationData._wallFiltrationValue / F);
            var beta = alfa / 24f;
            // Vmin is the depth left after decaying at beta for _rainDuration, times S; added to
            // Vmax it caps what a heavy day may bring in.
            var Vmin = calculationData._dithDepth * (Mathf.Exp(beta * calculationData._rainDuration)) * S;
            var impervAreaDitch = (_mapData.SimpleList().Find((el) => el.Item1 == ID.ImpervSurface)).Item2;
            var impervAreaGarden = (_mapData.SimpleList().Find((el) => el.Item1 == ID.Garden)).Item2;
            float barrelOverflow = 0;
            float retention = 0;
            float barrelContent = 0;
            float spentWater = 0;
            for (int i = 0; i < _waterInterceptionDataHolder.MeterologicalData.Length; i++)
            {
                int week = Mathf.FloorToInt((i % 365) / 10f);
                // Inflow volume combines impervious-area rain above loss entry 1 and garden-area
                // rain above loss entry 2.
                var newRetantion = .001f * ((Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[1]) * impervAreaDitch) + (Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[2]) *impervAreaGarden));
                retention += newRetantion;
                // Evaporation stays a depth (0.001 × value) because it is subtracted from the
                // water depth, not from a volume.
                var EPvpnh = .001f * _waterInterceptionDataHolder.MeterologicalData[i].evaporation * weeklyParameter[week];

                float newBarrelContent;
                // When the day's rain beyond loss entry 1 stays below _maxDialySum, all inflow
                // enters. Otherwise it is capped at Vmax + Vmin, and the rest is counted as
                // rejected in spentWater.
                if (_waterInterceptionDataHolder.MeterologicalData[i].rain-_waterInterceptionDataHolder.StartingRainLoss[1]< calculationData._maxDialySum)
                {
                    
                    newBarrelContent = newRetantion;
                }
                else
                {
                    newBarrelContent = Mathf.Min(newRetantion, Vmax + Vmin);
                }

                // Tvs equals the inflow depth q = newBarrelContent / S divided by alfa. The next
                // line is therefore the exact one-day solution of dh/dt = alfa·h + q, starting
                // from depth barrelContent.
                var Tvs = -(newBarrelContent* calculationData._dithDepth) / (waterBarrelArea * (calculationData._deepFiltrationValue * F +2 * calculationData._dithDepth * calculationData._wallFiltrationValue));
                spentWater += newRetantion - newBarrelContent;
                var newCalculatedContent = ((barrelContent + Tvs) * Mathf.Exp(alfa)) - Tvs;
                float newWaterContent = 0;
                // Depth above the trough depth overflows, and the excess depth times S is added as
                // volume: depth 0.4, computed 0.5 and S 10 give 1 unit of overflow.
                if (newCalculatedContent > calculationData._dithDepth)
                {
                    newWaterContent = calculationData._dithDepth;
                    barrelOverflow += (newCalculatedContent - calculationData._dithDepth) * S;
                }
                else
                {
                    newWaterContent = newCalculatedContent;
                }

                // Evaporation is taken after the overflow check and cannot drive the depth below
                // 0.
                newWaterContent = Mathf.Max(0, newWaterContent - EPvpnh);
                barrelContent = newWaterContent;
                
            }

            // Rejected and overflowed volumes are both counted as losses and turned into yearly
            // amounts.
            barrelOverflow = (spentWater + barrelOverflow)/ (_waterInterceptionDataHolder.MeterologicalData.Length / 365f);
            return retention / (_waterInterceptionDataHolder.MeterologicalData.Length / 365f) - barrelOverflow;
        }

        /// <summary>
        /// Models soaking wells draining an impervious area. Each day the accepted inflow sets a
        /// target level, and the water level moves toward it exponentially. Returns yearly runoff
        /// from the impervious area minus yearly rejected inflow and overflow.
        /// </summary>
        public float CalculateSoakingWell()
        {
            // Item2 of the SoakingWell entry is used as the number of wells, scaling both the
            // cross-section and the level limit.
            var drillingHoles = (_mapData.SimpleList().Find((el) => el.Item1 == ID.SoakingWell)).Item2;
            if(drillingHoles==0)
            {
                return 0;
            }

            // Total cross-section is π·D²/4 per well times the well count.
            var drillingArea = .25f * Mathf.PI * Mathf.Pow(_waterInterceptionDataHolder.SoakingWell.Diameter, 2) * drillingHoles;
            var maxVolume = drillingArea * _waterInterceptionDataHolder.SoakingWell.Depth;
            var beta = 6 * _waterInterceptionDataHolder.SoakingWell.InfiltrationValue;
            var alpha = beta / 24f;
            // Extra volume the wells can take during a rain: the drop from a full level after
            // decaying at alpha over RainDuration, times the cross-section.
            var fillnessFromLastTime = (_waterInterceptionDataHolder.SoakingWell.Depth * drillingHoles - _waterInterceptionDataHolder.SoakingWell.Depth * drillingHoles * Mathf.Exp(-alpha* _waterInterceptionDataHolder.SoakingWell.RainDuration))* drillingArea;
            var roofArea = (_mapData.SimpleList().Find((el) => el.Item1 == ID.ImpervSurface)).Item2;

            float retention = 0;
            float overflow = 0;
            float spentWater = 0;
            float currentFillness = 0;
            for (int i = 0; i < _waterInterceptionDataHolder.MeterologicalData.Length; i++)
            {
                var newRetantion = Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[1]);
                var mnn = .001f * newRetantion * roofArea;
                float newAbsorbtion = 0;
                // Days with excess rain below MaxValue take all runoff. Heavier days take the
                // smaller of MaxValue's runoff and the well volume plus the drained extra, and the
                // rest goes to spentWater.
                if (newRetantion < _waterInterceptionDataHolder.SoakingWell.MaxValue)
                {
                    newAbsorbtion = mnn;
                }
                else
                {
                    newAbsorbtion = Mathf.Min(.001f * _waterInterceptionDataHolder.SoakingWell.MaxValue * roofArea, maxVolume + fillnessFromLastTime);
                }

                retention += newRetantion;

                // x is the accepted volume divided by the total wall perimeter times
                // InfiltrationValue, and y moves the level from currentFillness toward x by the
                // factor exp(-beta).
                var x = newAbsorbtion / (3.14f * _waterInterceptionDataHolder.SoakingWell.Diameter * drillingHoles* _waterInterceptionDataHolder.SoakingWell.InfiltrationValue);
                spentWater += mnn - newAbsorbtion;

                var y = (currentFillness - x) * Mathf.Exp(-beta) + x;
                // Levels above Depth × well count are capped there, and the excess height times
                // the cross-section is added to overflow.
                if (y > (_waterInterceptionDataHolder.SoakingWell.Depth * drillingHoles))
                {
                    currentFillness = _waterInterceptionDataHolder.SoakingWell.Depth * drillingHoles;
                    overflow += (y - (_waterInterceptionDataHolder.SoakingWell.Depth * drillingHoles))*drillingArea;
                }
                else
                { currentFillness = y; }
                
            }

            var calcOverflow = (spentWater + overflow) / (_waterInterceptionDataHolder.MeterologicalData.Length / 365f);
            return .001f * retention * roofArea / (_waterInterceptionDataHolder.MeterologicalData.Length / 365f)-calcOverflow;
        }

        /// <summary>
        /// Simulates a round infiltration basin whose top area is the trough area. Inflow is
        /// impervious and grass runoff plus rain on the basin; losses are evaporation and
        /// infiltration through three bands of wetted surface, each with its own rate; the fill is
        /// capped at VRS_Staw. Returns the yearly runoff the areas would produce without the basin
        /// minus yearly basin overflow.
        /// </summary>
        public float CalculateInfiltrationBasin()
        {
            // Trough and WideTrough areas are added as the basin's top surface; with neither
            // present the method returns 0.
            var troughArea = (_mapData.SimpleList().Find((el) => el.Item1 == ID.Trough)).Item2 + (_mapData.SimpleList().Find((el) => el.Item1 == ID.WideTrough)).Item2;
            if (troughArea == 0)
            {
                return 0;
            }
            var waterdepth = _waterInterceptionDataHolder.InfiltrationBasin._uvsThickness + _waterInterceptionDataHolder.InfiltrationBasin._vuThickness + _waterInterceptionDataHolder.InfiltrationBasin._vmThickness;
            var Krok_dyskr = 0.01f;
            // Number of levels at 0.01 steps: thicknesses summing to 1.0 give round(100.001) + 1 =
            // 101. BasinGeometry writes index N_dyskr into 200-slot arrays, so N_dyskr must stay
            // at most 199.
            var N_dyskr = Mathf.RoundToInt((waterdepth / Krok_dyskr) + 0.001f) + 1;
            var roofArea = (_mapData.SimpleList().Find((el) => el.Item1 == ID.ImpervSurface)).Item2;
            var grassArea = GetGrassArea();
            // The argument order passes vm as h_Vm, vu as h_VU and uvs as h_VRS, and the shallow
            // angle and deep depth as Alfa1 and h2.
            BasinGeometry(N_dyskr, _waterInterceptionDataHolder.InfiltrationBasin._vmThickness,
            _waterInterceptionDataHolder.InfiltrationBasin._vuThickness,
            _waterInterceptionDataHolder.InfiltrationBasin._uvsThickness,
            Krok_dyskr, troughArea,
            _waterInterceptionDataHolder.InfiltrationBasin._shallowAngle,
            _waterInterceptionDataHolder.InfiltrationBasin._deepAngle,
            _waterInterceptionDataHolder.InfiltrationBasin._shallowDepth,
            _waterInterceptionDataHolder.InfiltrationBasin._deepDepth,
            out float Vm_Staw,
            out float VU_Staw,
            out float VRS_Staw,
            out float FVU_Staw,
            out float[] Krzywa_F,
            out float[] Krzywa_V,
            out float[] Krzywa_FB);
            float retention = 0;
            float runoff = 0;
            float runoff_od_deszczu = 0;
            // levelVU is the wetted-area curve at fill Vm_Staw and levellVRS at fill VU_Staw;
            // together they split the wetted surface into the bands used below.
            var levelVU = Krzywa_FB[Index(N_dyskr, Vm_Staw, Krzywa_V)];
            var levellVRS = Krzywa_FB[Index(N_dyskr, VU_Staw, Krzywa_V)];
            // The basin starts filled to VU_Staw.
            float level = VU_Staw;
            for (int i = 0; i < _waterInterceptionDataHolder.MeterologicalData.Length; i++)
            {
                int week = Mathf.FloorToInt((i % 365) / 10f);
                // Inflow adds impervious rain above loss entry 1, grass rain above loss entry 3
                // scaled by _waterUsage, and all rain falling on area FVU_Staw.
                var newRetantion = .001f * ((Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[1]) * roofArea) + (Mathf.Max(_waterInterceptionDataHolder.MeterologicalData[i].rain- _waterInterceptionDataHolder.StartingRainLoss[3],0) *grassArea*_waterInterceptionDataHolder.InfiltrationBasin._waterUsage) + _waterInterceptionDataHolder.MeterologicalData[i].rain*FVU_Staw);
                // Reference runoff without the basin uses the same terms, except that grass runoff
                // is not scaled by _waterUsage and rain on FVU_Staw is also reduced by loss entry
                // 3.
                runoff_od_deszczu += .001f*((Mathf.Max(0, _waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[1]) * roofArea) + (Mathf.Max(_waterInterceptionDataHolder.MeterologicalData[i].rain - _waterInterceptionDataHolder.StartingRainLoss[3], 0) *(grassArea+ FVU_Staw)));
                retention += newRetantion;
                // Surface area and wetted area are averaged between the current fill and the fill
                // after inflow, capped at VRS_Staw.
                var level_MinimPVV = Mathf.Min(VRS_Staw, level + newRetantion);
                int ind1 = Index(N_dyskr, level, Krzywa_V);
                int ind2 = Index(N_dyskr, level_MinimPVV, Krzywa_V);
                float F_avg = (Krzywa_F[ind1] + Krzywa_F[ind2]) / 2;
                float HD_avg = (Krzywa_FB[ind1] + Krzywa_FB[ind2]) / 2;
                float HD_VU;
                // Splits HD_avg into bands. With levelVU 10 and levellVRS 15, HD_avg 17 gives
                // HD_VU 10, HD_VRS 5 and HD_V 2, while HD_avg 12 gives 10, 2 and 0.
                if (HD_avg <= levelVU)
                {
                    HD_VU = HD_avg;
                }
                else
                {
                    HD_VU = levelVU;
                }

                float HD_V = 0.0f;
                float HD_VRS;
                if (HD_avg <= levellVRS)
                {
                    HD_VRS = Mathf.Max(HD_avg - levelVU, 0);
                }
                else
                {
                    HD_VRS = levellVRS - levelVU;
                    HD_V = HD_avg - levellVRS;
                }

                // Losses are evaporation over the average surface with the pond seasonal factor,
                // plus each wetted band times its infiltration value.
                float sourceUsage = .001f*F_avg * _waterInterceptionDataHolder.MeterologicalData[i].evaporation * _waterInterceptionDataHolder.PondWeeklyParameter[week]+
                    HD_VU * _waterInterceptionDataHolder.InfiltrationBasin._vmInfiltrationValue+
                    HD_VRS * _waterInterceptionDataHolder.InfiltrationBasin._vuInfiltrationValue+
                    HD_V * _waterInterceptionDataHolder.InfiltrationBasin._vrsInfiltrationValue;
                // Fill is kept between 0 and VRS_Staw, and whatever exceeds VRS_Staw is counted as
                // runoff.
                var newLevel = Mathf.Min(Mathf.Max(0, level + newRetantion - sourceUsage), VRS_Staw);
                runoff += Mathf.Max(0, level + newRetantion - sourceUsage - VRS_Staw);
                level = newLevel;
            }

            runoff /= _waterInterceptionDataHolder.MeterologicalData.Length / 365f;
            runoff_od_deszczu /= _waterInterceptionDataHolder.MeterologicalData.Length / 365f;
            return runoff_od_deszczu-runoff;
        }

        /// <summary>
        /// Sums the areas of every Lawn, Pasture and OtherGreen entry; duplicate entries are all
        /// added, and none gives 0.
        /// </summary>
        private float GetGrassArea()
        {
            var ids = new ID[] { ID.Lawn, ID.Pasture, ID.OtherGreen };
            List<(ID, float)> grassAreaElements = _mapData.SimpleList().FindAll((el) => Array.Exists(ids, (id) => el.Item1 == id));
            float grassArea = 0;
            foreach (var grassAreaElement in grassAreaElements)
            {
                grassArea += grassAreaElement.Item2;
            }
            return grassArea;
        }

        /// <summary>
        /// Builds the basin as a stack of circular frustum slices 0.01 deep. Index 0 is the top,
        /// with its radius taken from area F_Staw, and each step down shrinks the radius by the
        /// step over the tangent of the slope angle. Fills out parameters with layer volumes and
        /// the area at the VU level, plus per-level curves of surface area, volume below the level
        /// and wetted area.
        /// </summary>
        private void BasinGeometry(int N_dyskr, float h_Vm, float h_VU, float h_VRS, float Krok_dyskr, float F_Staw, float Alfa1, float Alfa2, float h1, float h2, out float Vm_Staw, out float VU_Staw, out float VRS_Staw, out float FVU_Staw, out float[] Krzywa_F, out float[] Krzywa_V, out float[] Krzywa_FB)
        {
            float[] r = new float[200];
            float[] F = new float[200];
            float[] Fp = new float[200];
            float[] Vp = new float[200];
            float[] FB = new float[200];
            float[] Fsr = new float[200];
            float Hc = h_Vm + h_VU + h_VRS;
            r[0] = Mathf.Sqrt(F_Staw / Mathf.PI);
            F[0] = F_Staw;
            Vp[N_dyskr] = 0;
            Fsr[N_dyskr] = 0;
            for (int i = 1; i < N_dyskr; i++)
            {
                // Slices starting at least h2 above the bottom use Alfa1 and lower ones use Alfa2,
                // with both angles converted from degrees.
                if (((Hc - (i - 1) * Krok_dyskr) >= h2))
                {
                    r[i] = r[i - 1] - Krok_dyskr / Mathf.Tan((Mathf.PI * Alfa1 / 180));
                }
                else
                {
                    r[i] = r[i - 1] - Krok_dyskr / Mathf.Tan((Mathf.PI * Alfa2 / 180));
                }

                F[i] = Mathf.PI * r[i] * r[i];
                // Vp is the frustum volume π/3·h·(R² + Rr + r²) and Fsr its lateral surface π(R +
                // r)·slant height, both for the slice between levels i − 1 and i.
                Vp[i - 1] = Mathf.PI / 3 * Krok_dyskr * (r[i - 1] * r[i - 1] + r[i - 1] * r[i] + r[i] * r[i]);
                Fsr[i - 1] = Mathf.PI * (r[i - 1] + r[i]) * Mathf.Sqrt(Krok_dyskr * Krok_dyskr + (r[i - 1] - r[i]) * (r[i - 1] - r[i]));
            }

            Fp[N_dyskr] = 0;
            FB[N_dyskr] = F[N_dyskr];
            // Accumulating from the bottom makes Fp[i] the volume below level i and FB[i] the sum
            // of F[N_dyskr] and the side areas below it, both shrinking as i grows.
            for (int i = N_dyskr - 1; i >= 0; i--)
            {
                Fp[i] = Fp[i + 1] + Vp[i];
                FB[i] = FB[i + 1] + Fsr[i];
            }

            // Level indices are counted up from the bottom. With N_dyskr 101 and thicknesses 0.5,
            // 0.2 and 0.3, ilz_m is 51, ilz_u 31 and ilz_vrs 1, so Vm_Staw is the volume of the
            // lowest 0.5 and VU_Staw that of the lowest 0.7.
            int ilz_m = Mathf.RoundToInt(N_dyskr - h_Vm / Krok_dyskr);
            int ilz_u = Mathf.RoundToInt(N_dyskr - (h_Vm + h_VU) / Krok_dyskr);
            int ilz_vrs = Mathf.RoundToInt(N_dyskr - (Hc / Krok_dyskr));
            Vm_Staw = Fp[ilz_m];
            VU_Staw = Fp[ilz_u];
            VRS_Staw = Fp[ilz_vrs];
            FVU_Staw = F[ilz_u];

            // Curves are 200 long; only indices below N_dyskr are copied, and the rest stay 0.
            Krzywa_F = new float[200];
            Krzywa_V = new float[200];
            Krzywa_FB = new float[200];
            for (int i = 0; i < N_dyskr; i++)
            {
                Krzywa_F[i] = F[i];
                Krzywa_V[i] = Fp[i];
                Krzywa_FB[i] = FB[i];
            }
        }

        /// <summary>
        /// Returns the first level from the top whose curve value is at most vakt, which on the
        /// decreasing volume curve is the level a fill of vakt reaches. Returns 0 when no entry
        /// qualifies.
        /// </summary>
        private int Index(int nDyskr, float vakt, float[] curve)
        {
            for (int i = 0; i < nDyskr; i++)
            {
                if (vakt >= curve[i])
                {
                    return i;
                }
            }

            return 0;
        }
    }
}
