/*
 * Abstract base for car audio components, adding no members.
 */
namespace ZalvaTor.Props.Vehicles.Cars.BaseCar.Components
{
    public abstract class CarAudio : CarComponent
    {
    }
}
