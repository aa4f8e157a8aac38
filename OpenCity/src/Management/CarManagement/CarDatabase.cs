/*
 * Asset that holds a list of AdvancedCar references.
 */
using System.Collections.Generic;
using ZalvaTor.Props.Vehicles.Cars.AdvancedCar;
using UnityEngine;

namespace OpenCity.Management.CarManagement
{
    public class CarDatabase : ScriptableObject
    {
        public List<AdvancedCar> Cars;
    }
}
