using ZalvaTor.Props.Vehicles.Cars.BaseCar.Components;

namespace ZalvaTor.Props.Vehicles.Cars.AdvancedCar.Stats
{
	/// <summary>
	/// Ratings of a car as whole segments, shown by the garage's stats display.
	/// </summary>
	public class CarStats : CarComponent
	{
		public int Handling;
		public int Speed;
		public int Attack;
		public int Armor;
	}
}
