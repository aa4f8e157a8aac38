/*
 * Abstract base for car visuals, exposing mesh filters set on it.
 */
using UnityEngine;

namespace ZalvaTor.Props.Vehicles.Cars.BaseCar.Components
{
    public abstract class CarVisuals : CarComponent
    {
        public MeshFilter[] Meshes;
    }
}
