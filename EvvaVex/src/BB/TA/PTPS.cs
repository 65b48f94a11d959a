/*
 * Computes a stop-and-reverse trailing level from high and low series, in the style of a parabolic
 * SAR. The constructor stores the start, step and maximum acceleration factors and runs calculate
 * once, so Result is fixed at construction. calculate removes hole positions from high and low
 * together, walks the bars while tracking the trend direction, that trend's extreme price and the
 * current factor, and then restores the holes so the output lines up with the inputs.
 */
using EvvaVex.BB.Util;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class PTPS
	{
		#region Fields

		private double _accelFactor;
		private double _maxFactor;
		private TimeSeries _result;
		private double _startFactor;

		#endregion Fields

		#region Constructors

		public PTPS(TimeSeries high, TimeSeries low, double accelFactor, double startFactor, double maxFactor)
		{
			_accelFactor = accelFactor;
			_startFactor = startFactor;
			_maxFactor = maxFactor;

			_result = calculate(high, low);
		}

		#endregion Constructors

		#region Properties

		public double AccelFactor
		{
			get { return _accelFactor; }
		}

		public double MaxFactor
		{
			get { return _maxFactor; }
		}

		public TimeSeries Result
		{
			get { return _result; }
		}

		public double StartFactor
		{
			get { return _startFactor; }
		}

		#endregion Properties

		#region Methods

		private TimeSeries calculate(TimeSeries high, TimeSeries low)
		{
			IList<int> holeIndexList;
			// High and low are passed together so both lose the same positions and index i means
			// the same bar in each; holeIndexList records those positions for AddHoles at the end.
			TimeSeries[] unholedSeries = Alignment.RemoveHoles(new[] { high, low }, out holeIndexList);
			int totalCount = unholedSeries[0].Count;
			DateTimeList dateTimes = unholedSeries[0].DateTimes;

			TimeSeries result = new TimeSeries(totalCount, dateTimes);
			bool isLong = true;
			bool isNewExtreme = false;
			double accelFactor = _startFactor;
			double extremeHigh = 0;
			double tempSAR = 0;
			double currentSAR = 0;

			double current_High = 0;
			double current_Low = 0;
			double last_High = 0;
			double last_Low = 0;
			double clampHigh = 0;
			double clampLow = 0;

			//Init
			int index = 0;
			current_High = unholedSeries[0][index];
			current_Low = unholedSeries[1][index];
			// The first bar opens a long trend, with the SAR and the tracked extreme both set to
			// its low; the loop never writes result[0].
			currentSAR = current_Low;
			extremeHigh = currentSAR;
			index++;
			for (; index < totalCount; index++)
			{
				// tempSAR keeps the SAR from the previous bar, and that value, not currentSAR, is
				// stored for this bar at the end of the pass.
				tempSAR = currentSAR;
				last_High = current_High;
				last_Low = current_Low;
				current_High = unholedSeries[0][index];
				current_Low = unholedSeries[1][index];
				isNewExtreme = false;

				//Set clamping levels
				if (last_Low < current_Low)
				{
					// clampHigh becomes the lower of the previous and current lows, e.g. lows 9
					// then 8 give 8; clampLow below becomes the higher of the two highs.
					clampHigh = last_Low; //If lowest low so far in bullish trade, sar should never close over this level
				}
				else
				{
					clampHigh = current_Low;
				}

				if (last_High > current_High)
				{
					clampLow = last_High; //If highest high so far in bearish trade, sar should never close under this level
				}
				else
				{
					clampLow = current_High;
				}

				if (isLong)
				{
					// In a long trend extremeHigh holds the highest high, and in a short trend the
					// same variable holds the lowest low.
					if (current_High > extremeHigh)
					{
						extremeHigh = current_High;
						isNewExtreme = true;
					}

					if (isNewExtreme && (accelFactor + _accelFactor <= _maxFactor))
					{
						//Increase factor periodically
						accelFactor += _accelFactor;
					}

					// A low at or below the carried SAR reverses to short: the factor resets, the
					// old extreme becomes the SAR base, the current low becomes the new extreme,
					// and the SAR is kept no lower than clampLow.
					if (tempSAR >= current_Low)
					{
						//Switch position
						isLong = false;
						accelFactor = _startFactor;
						tempSAR = extremeHigh;
						extremeHigh = current_Low;
						currentSAR = tempSAR - (accelFactor * (tempSAR - extremeHigh));

						//Clamp value
						if (currentSAR < clampLow)
						{
							currentSAR = clampLow;
						}
					}
					else
					{
						// E.g. SAR 10, extreme 12, factor 0.02 gives 10 + 0.02 * 2 = 10.04, which
						// is then capped at clampHigh.
						currentSAR = tempSAR + (accelFactor * (extremeHigh - tempSAR));

						//Clamp value
						if (currentSAR > clampHigh)
						{
							currentSAR = clampHigh;
						}
					}
				}
				else
				{
					if (current_Low < extremeHigh)
					{
						extremeHigh = current_Low;
						isNewExtreme = true;
					}

					if (isNewExtreme && (accelFactor + _accelFactor <= _maxFactor))
					{
						//Increase factor periodically
						accelFactor += _accelFactor;
					}

					if (tempSAR <= current_High)
					{
						//Switch position
						isLong = true;
						accelFactor = _startFactor;
						tempSAR = extremeHigh;
						extremeHigh = current_High;
						currentSAR = tempSAR + (accelFactor * (extremeHigh - tempSAR));

						//Clamp value
						if (currentSAR > clampHigh)
						{
							currentSAR = clampHigh;
						}
					}
					else
					{
						currentSAR = tempSAR - (accelFactor * (tempSAR - extremeHigh));

						//Clamp value
						if (currentSAR < clampLow)
						{
							currentSAR = clampLow;
						}
					}
				}

				result[index] = tempSAR;
			}
			return Alignment.AddHoles(result, holeIndexList);
		}

		#endregion Methods
	}
}
