/*
 * Sums the areas of the map's flower beds, perennials, cultivation beds and raised cultivation
 * beds, read as (ID, area) pairs from the map data's simple list.
 */
using System;
using System.Collections.Generic;
using Taldatec.CoAdapt.Data;

namespace Taldatec.CoAdapt.Simulator
{
    public partial class WaterInterceptionCalculator
    {
        /// <summary>
        /// Planted beds watered from the rain barrels besides the grass.
        /// </summary>
        private float GetPlantsArea()
        {
            var ids = new ID[] { ID.flowerBed, ID.perennial, ID.cultivationBed, ID.raisedCultivationBed };
            // Entries of the same ID all add up; with no matching entry the sum stays 0.
            List<(ID, float)> plantAreaElements = _mapData.SimpleList().FindAll((el) => Array.Exists(ids, (id) => el.Item1 == id));
            float plantsArea = 0;
            foreach (var plantAreaElement in plantAreaElements)
            {
                plantsArea += plantAreaElement.Item2;
            }
            return plantsArea;
        }
    }
}
