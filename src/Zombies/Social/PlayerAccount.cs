/*
 * Keeps the player's car models and the active car, and packs the cars' bought flags and ability
 * grades into a digit string and back.
 */
using System.Linq;
using Data.Records;
using ValviLix.UnityDatabase;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using Units.Cars;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zombies.Social
{
	[Serializable]
	public sealed class PlayerAccount
	{
		[SerializeField]
		[CanBeNull]
		private CarModel[] cars;

		public IEnumerable<CarModel> Cars
		{
			get
			{
				// Filled on first read from the car table's records, using each record's
				// CarModel.Clone().
				if (this.cars == null)
				{
					this.cars = Database.RuntimeInstance.GetTable<CarRecord>().Records.Select(c => c.CarModel.Clone()).ToArray();
				}

				return this.cars;
			}
		}

		public CarModel ActiveCar { get; private set; }

		public void SetActiveCar(CarModel carModel)
		{
			this.ActiveCar = carModel;
		}

		/// <summary>
		/// Writes one digit for bought, then one per ability grade, car by car. For example, a
		/// bought car with grades 2 and 0 and an unbought car with grades 1 and 3 give 120013. It
		/// reads the array directly, so Cars must have been read first.
		/// </summary>
		public string ToRemoteFormat()
		{
			var stringBuilder = new System.Text.StringBuilder();

			for (int i = 0; i < this.cars.Length; i++)
			{
				var car = this.cars[i];
				stringBuilder.Append(car.Bought ? 1 : 0);
				for (int j = 0; j < car.Abilities.Length; j++)
				{
					stringBuilder.Append(car.Abilities[j].CurrentGradeLevel);
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Reads the same layout one character per value, so each grade must be a single digit and
		/// the car and ability counts must match the string.
		/// </summary>
		public void ApplyRemoteData(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return;
			}
			
			int i = 0;
			for (int carIndex = 0; carIndex < this.cars.Length; carIndex++)
			{
				var car = this.cars[carIndex];
				car.Bought = data[i] == '1';
				i++;

				for (int j = 0; j < car.Abilities.Length; j++)
				{
					car.Abilities[j].CurrentGradeLevel = int.Parse(data[i].ToString());
					i++;
				}
			}
		}
	}
}
