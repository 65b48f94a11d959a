/*
 * Builds an oscillator and two alert series from high, low and close. calculate keeps a running
 * sum of true range, signed by the direction of the close. It smooths that sum with a 3-bar
 * weighted average, and Radar is that result minus its own 25-bar weighted average. The bull and
 * bear alerts mark Radar crossing above AlertLevel and below its negative, and the constructor
 * sets all outputs once.
 */
using EvvaVex.BB.Util;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class Radar1FG
	{
		#region Constants

		private const int FIRST_LOOK_BACK = 3;
		private const int LOOK_BACK = 25;

		#endregion Constants

		#region Fields

		private double _alertLevel;
		private TimeSeries _bearAlert;
		private TimeSeries _bullAlert;
		private TimeSeries _radar;

		#endregion Fields

		#region Constructors

		public Radar1FG(TimeSeries high, TimeSeries low, TimeSeries close, double alertLevel)
		{
			_alertLevel = alertLevel;

			calculate(high, low, close);
		}

		#endregion Constructors

		#region Properties

		public double AlertLevel
		{
			get { return _alertLevel; }
		}

		public TimeSeries BearAlert
		{
			get { return _bearAlert; }
		}

		public TimeSeries BullAlert
		{
			get { return _bullAlert; }
		}

		public TimeSeries Radar
		{
			get { return _radar; }
		}

		#endregion Properties

		#region Methods

		private void calculate(TimeSeries high, TimeSeries low, TimeSeries close)
		{
			TimeSeries trueRange = Indicator.TrueRange(high, low, close);

			IList<int> holeIndexList;
			// Close and true range lose holes together, so index i refers to the same bar in both.
			TimeSeries[] unholedSeries = Alignment.RemoveHoles(new[] { close, trueRange }, out holeIndexList);
			int totalCount = unholedSeries[0].Count;

			TimeSeries summedRange = new TimeSeries(totalCount, unholedSeries[0].DateTimes);
			// The sum adds the bar's true range when close rises, subtracts it when close falls
			// and holds when close is unchanged, e.g. closes 10, 11, 11, 10 with ranges 1, 2, 1, 3
			// give 1, 3, 3, 0.
			for (int index = 0; index < totalCount; index++)
			{
				if (index == 0)
				{
					summedRange[index] = unholedSeries[1][index];
				}
				else if (unholedSeries[0][index] > unholedSeries[0][index - 1])
				{
					summedRange[index] = summedRange[index - 1] + unholedSeries[1][index];
				}
				else if (unholedSeries[0][index] < unholedSeries[0][index - 1])
				{
					summedRange[index] = summedRange[index - 1] - unholedSeries[1][index];
				}
				else
				{
					summedRange[index] = summedRange[index - 1];
				}
			}
			// Holes are put back before the two weighted averages are taken.
			summedRange = Alignment.AddHoles(summedRange, holeIndexList);

			TimeSeries firstGeneration = Indicator.WMAvg(summedRange, FIRST_LOOK_BACK);
			TimeSeries secondGeneration = Indicator.WMAvg(firstGeneration, LOOK_BACK);
			_radar = firstGeneration - secondGeneration;
			_bullAlert = _radar.IsCrossingAbove(_alertLevel);
			_bearAlert = _radar.IsCrossingBelow(-_alertLevel);
		}

		#endregion Methods
	}
}
