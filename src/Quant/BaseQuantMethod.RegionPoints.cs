/*
 * Computes one quantitative result, or a run of points, for a single calibration region or
 * measurement of a spectrum. The main overload first gets baseline data from DetermineBaseline and
 * reads region settings from either the measurement list or the region list of the UV parameters,
 * chosen by DoMeasure. Whole-spectrum, derivative, ratio, centre and equation region types are
 * worked out here; all other types are mapped onto a QRegionInfo and passed to Area.CalculateArea.
 * In measure mode each result is pushed into the measurement's answer history and can be replaced
 * by a multi-sample figure, and every path that reaches the end reports its status through
 * AddToMeasureError.
 */
using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using QuantInterfaces;
using DataVectorOperations;
using System.Globalization;
using System.IO;
using BasicMathOperations;
using System.Xml.Serialization;
using System.Resources;
using Quant.Properties;
using QuantDataVectorNames;
using DataVectorBaseItems;
using EquationParser;
using CommandEngine;
using CommandInterfaces;
using QuantDefines;
using QuantFileFormat;

namespace Quant
{
	public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
	{ 
		#region private utility methods

		/// <summary>
		/// Fills XExtract and YExtract for the region at index Region and returns whether the
		/// extraction succeeded. Most types give one point; spectrum and derivative types give
		/// every point in the range. Codes set on the way (10 for a missing data point, 11 for an
		/// equation failure, 12 for a NaN result) are turned into messages in ErrorList at the end.
		/// </summary>
		public bool ExtractPointsInRegion(IQuantParameters QuantParamObject, bool DoMeasure, IDataVector Spectrum, int Region, out int Points, out double[] XExtract, out double[] YExtract, ref List<string> ErrorList)
		{
			bool JustDoRange = false;
			int Start = 0;
			int NumPoints;
			int i;
			double StartOffset = 0.0;
			double StartData = 0.0;
			double EndData = 0.0;
			double IndexOffset = 0.0;
			double[] Data = null;
			double[] FullDataYValues = null;
			IVectorAxis XAxis = null;
			IVectorAxis YAxis = null;
			bool bResult=true;
			int status = 0;
			double Baseline;
			double[] BaselineCoeffs;
			bool bPeaksUp;
			double QSRegion, QERegion;
			double ValidCount, YResult, XResult, MinY;
			RegionTypes RegType;
			int RegPts;
			string RegionEquation = "";
			double InvalidResultValue = 0.0;
			// These defaults of plus and minus ten million are only replaced in measure mode, so
			// region-list runs check thresholds against this wide range.
			double MinimumThreshold = -10000000.0;
			double MaximumThreshold = 10000000.0;
			double ePostCorrValue;

			// The parameters must be a UVQuantParamObject; any other type gives null here and the
			// first member access below fails.
			UVQuantParamObject QuantParam = QuantParamObject as UVQuantParamObject;

			Points = 0;
			XExtract = null;
			YExtract = null;

			// first determine the baseline correction info
			bResult = DetermineBaseline(QuantParam, DoMeasure, false, Spectrum, Region, out Baseline, out BaselineCoeffs);

			if (DoMeasure)
			{
				// Measurement settings give thresholds and an invalid-result value, but no
				// composite equation, so an EQUATION measurement falls through with a zero result.
				QSRegion = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegionXStart;
				QERegion = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegionXEnd;
				MeasureRegionTypes MeasType = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegionType;
				int MeasPts = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegPeakConsecutivePts;
				InvalidResultValue = QuantParam.QuantMeasurements.MeasurementList[Region].MeasInvalidResultValue;
				MinimumThreshold = QuantParam.QuantMeasurements.MeasurementList[Region].MeasMinThreshold;
				MaximumThreshold = QuantParam.QuantMeasurements.MeasurementList[Region].MeasMaxThreshold;

				// Swapping keeps MinimumThreshold no greater than MaximumThreshold, so the range
				// checks further down hold even when the limits were entered the wrong way round.
				if (MinimumThreshold > MaximumThreshold)
				{
					double Temp = MinimumThreshold;
					MinimumThreshold = MaximumThreshold;
					MaximumThreshold = Temp;
				}

				// Cleared first so that only the X-axis result types further down mark the
				// measurement as returning an X position.
				QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = false;

				RegType = MeasType;
				RegPts = MeasPts;
				RegionEquation = "";

				// A NaN start position turns the measurement off: one NaN point is returned at
				// once, with no history update and no error reporting.
				if (BasicMathTools.IsNaN(QSRegion))
				{
					XExtract = new double[1];
					YExtract = new double[1];
					Points = 1;
					XExtract[0] = double.NaN;
					YExtract[0] = double.NaN;
					return true;
				}

			}
			else
			{

				QSRegion = QuantParam.QuantRegions.RegionList[Region].RegionXStart;
				QERegion = QuantParam.QuantRegions.RegionList[Region].RegionXEnd;
				RegType = QuantParam.QuantRegions.RegionList[Region].RegionType;
				RegPts = QuantParam.QuantRegions.RegionList[Region].RegPeakConsecutivePts;
				RegionEquation = QuantParam.QuantRegions.RegionList[Region].RegionCompositeEquation;
				
			}

			// Stays at the lower threshold unless Area.CalculateArea runs and supplies a real
			// post-correction value.
			ePostCorrValue = MinimumThreshold;

			Spectrum.GetAxisByType(DimensionTypes.DIMTYPE_X, ref XAxis);
			Spectrum.GetAxisByType(DimensionTypes.DIMTYPE_Y, ref YAxis);

			// The axis polarity decides whether the generic maximum and minimum types search for
			// maxima or minima.
			bPeaksUp = YAxis.PeaksUp;

			XAxis.PositionToIndex(QSRegion, ref Start);

			// A generic peak needs at least three samples and a start that falls between samples;
			// with fewer samples, or with a start exactly on a sample position, it becomes a plain
			// PEAK read.
			if ((RegType == RegionTypes.GENPEAK) || (RegType == RegionTypes.GENNEG))
			{
				if (XAxis.NumElements < 3)
				{
					RegType = RegionTypes.PEAK;
				}
				else
				{
					XAxis.PositionToIndex(QSRegion, ref Start);
					XAxis.IndexToPosition(Start, ref StartOffset);

					if (QSRegion == StartOffset)
					{
						RegType = RegionTypes.PEAK;
					}
				}
			}

			// Default result of one point holding InvalidResultValue; the Area path below only
			// replaces Y when it succeeds.
			XExtract = new double[1];
			YExtract = new double[1];
			Points = 1;
			XExtract[0] = InvalidResultValue;
			YExtract[0] = InvalidResultValue;

			switch (RegType)
			{
				case RegionTypes.SPECTRUM:
				case RegionTypes.FIRSTDERIV:
				case RegionTypes.SECONDDERIV:
					bResult = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, QSRegion, QERegion), ref JustDoRange, ref Data, ref FullDataYValues, ref StartData, ref EndData, ref IndexOffset);
					NumPoints = FullDataYValues.GetLength(0);
					// The baseline from DetermineBaseline is taken off the extracted Y values in
					// place, before any derivative is formed.
					QuantUtilities.ApplyBaselineCorrectToData(Data, FullDataYValues, JustDoRange, StartData, EndData, Baseline, BaselineCoeffs);

					// Central difference done in place, so PrevValue keeps the original left
					// neighbour before it is overwritten. Both end points are set to zero.
					// Example: Y = 1, 4, 9, 16 gives 0, (9-1)/2 = 4, (16-4)/2 = 6, 0.
					if (RegType == RegionTypes.FIRSTDERIV)
					{
						double NewValue = 0.0;
						double PrevValue = FullDataYValues[0];
						FullDataYValues[0] = 0.0;
						for (i = 1; i < NumPoints - 1; i++)
						{
							NewValue = FullDataYValues[i + 1];
							NewValue = (NewValue - PrevValue) / 2.0;
							PrevValue = FullDataYValues[i];
							FullDataYValues[i] = NewValue;
						}
						FullDataYValues[NumPoints - 1] = 0.0;
					}
					else if (RegType == RegionTypes.SECONDDERIV)
					{
						double NewValue = 0.0;
						double PrevValue = FullDataYValues[0];
						FullDataYValues[0] = 0.0;
						for (i = 1; i < NumPoints - 1; i++)
						{
							NewValue = FullDataYValues[i + 1] - 2.0 * FullDataYValues[i] + PrevValue;
							PrevValue = FullDataYValues[i];
							FullDataYValues[i] = NewValue;
						}
						FullDataYValues[NumPoints - 1] = 0.0;
					}

					XExtract = new double[NumPoints];
					YExtract = new double[NumPoints];
					Points = NumPoints;

					// With an evenly spaced range, X values are rebuilt from the end points.
					// Example: start 200, end 300 and five points give 250 at i = 2. Otherwise the
					// stored X array is copied.
					for (i = 0; i < NumPoints; i++)
					{
						if (JustDoRange)
						{
							XExtract[i] = StartData + (EndData - StartData) * i / (NumPoints - 1);
						}
						else
						{
							XExtract[i] = Data[i];
						}
						YExtract[i] = FullDataYValues[i];
					}
					break;
				case RegionTypes.RATIO:
				case RegionTypes.RATIO2:
					// Extraction goes ahead when either end of the region is a valid X position on
					// the spectrum.
					bResult = VectorTools.IsXPositionValid(Spectrum, QSRegion);
					bResult |= VectorTools.IsXPositionValid(Spectrum, QERegion);

					if (bResult)
					{
						bResult = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, QSRegion, QERegion), ref JustDoRange, ref Data, ref FullDataYValues, ref StartData, ref EndData, ref IndexOffset);
						NumPoints = FullDataYValues.GetLength(0);
						QuantUtilities.ApplyBaselineCorrectToData(Data, FullDataYValues, JustDoRange, StartData, EndData, Baseline, BaselineCoeffs);

						ValidCount = 0.0;
						XResult = 0.0;
						YResult = 0.0;
						MinY = 0.0;

						// One pass skips NaN values and tracks the largest Y with its X position,
						// plus the smallest Y. The first valid point sets all three. ValidCount
						// only matters as zero or non-zero.
						for (i = 0; i < NumPoints; i++)
						{
							if (!double.IsNaN(FullDataYValues[i]))
							{
								if (ValidCount == 0.0)
								{
									ValidCount++;
									if (JustDoRange)
									{
										XResult = StartData + (EndData - StartData) * i / (NumPoints - 1);
									}
									else
									{
										XResult = Data[i];
									}
									YResult = FullDataYValues[i];
									MinY = FullDataYValues[i];
								}
								else if (FullDataYValues[i] > YResult)
								{
									ValidCount++;
									if (JustDoRange)
									{
										XResult = StartData + (EndData - StartData) * i / (NumPoints - 1);
									}
									else
									{
										XResult = Data[i];
									}
									YResult = FullDataYValues[i];
								}
								else if (FullDataYValues[i] < MinY)
								{
									MinY = FullDataYValues[i];
								}
							}
						}

						bResult = true;

						// The result is the largest Y divided by the smallest. Example: a maximum
						// of 2.0 and a minimum of 0.5 give 4.0. A zero minimum gives 100000 when
						// the maximum is non-zero, and 0 when both are zero. If no point is valid,
						// the invalid value is returned and an uncalibrated reason is recorded
						// unless one is already set.
						if (ValidCount == 0.0)
						{
							if (QuantParam.QuantGeneral.UncalibratedReason.Length == 0)
							{
								QuantParam.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidAnalyticalPts;
							}
							XResult = InvalidResultValue;
							YResult = InvalidResultValue;
						}
						else if (MinY != 0.0)
						{
							YResult /= MinY;
						}
						else if (YResult != 0.0)
						{
							YResult = 100000.0;
						}
						else
						{
							YResult = 0.0;
						}

						Data = null;
						FullDataYValues = null;
					}
					else
					{
						// Neither end of the region is on the spectrum, so the calibration is
						// marked with the missing-data-point reason and status 10 is reported.
						bResult = false;
						status = 10;
						QuantParam.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_DataPointNotExist;
						XResult = InvalidResultValue;
						YResult = InvalidResultValue;
					}

					XExtract = new double[1];
					YExtract = new double[1];
					Points = 1;
					XExtract[0] = XResult;
					YExtract[0] = YResult;
					break;
				case RegionTypes.REGIONCENTER:
					bResult = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, QSRegion, QERegion), ref JustDoRange, ref Data, ref FullDataYValues, ref StartData, ref EndData, ref IndexOffset);

					// The centre is the midpoint of the region's first and last X positions.
					// Example: 400 and 500 give 450. When there is no X array, the range ends are
					// used instead. The same value goes into both X and Y.
					if (Data == null)
					{
						XResult = (StartData + EndData) / 2.0;
					}
					else
					{
						NumPoints = Data.GetLength(0);
						XResult = (Data[0] + Data[NumPoints - 1]) / 2.0;
					}

					if (DoMeasure)
					{
						QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
					}

					Data = null;
					FullDataYValues = null;

					XExtract = new double[1];
					YExtract = new double[1];
					Points = 1;
					XExtract[0] = XResult;
					YExtract[0] = XResult;
					break;
				case RegionTypes.EQUATION:
					double EquationResult = 0.0;
					object EquationValue = null;
					CommandContext Context = new CommandContext();
					EvaluateEquation Evaluator = new EvaluateEquation();

					// An empty or null equation leaves the result at 0.0.
					if (Evaluator != null && RegionEquation != null && RegionEquation.Length > 0)
					{
						// Path() is replaced by the pathlength divided by ten and PL() by the raw
						// pathlength. Example: a pathlength of 5 gives 0.5 and 5. A zero
						// pathlength becomes 10 and 1. InvariantCulture keeps a decimal point in
						// the text whatever the locale.
						double Pathlength = QuantParam.QuantPathlength.CurrentPathlength;
						double PathlengthCm = Pathlength / 10.0;

						if (Pathlength == 0.0)
						{
							Pathlength = 10.0;
							PathlengthCm = 1.0;
						}

						try
						{
							if (RegionEquation.Contains("Path()"))
							{
								RegionEquation = RegionEquation.Replace("Path()", PathlengthCm.ToString(CultureInfo.InvariantCulture));
							}

							if (RegionEquation.Contains("PL()"))
							{
								RegionEquation = RegionEquation.Replace("PL()", Pathlength.ToString(CultureInfo.InvariantCulture));
							}

							Evaluator.SetSpectrumDataVector(Spectrum);
							Evaluator.Evaluate(Context, RegionEquation, ref EquationValue);

							// Only a double result is accepted; any other result type leaves 0.0.
							// An exception sets status 11 and also leaves 0.0.
							if (EquationValue is double)
							{
								EquationResult = (double)EquationValue;
							}
						}
						catch
						{
							status = 11;
						}
					}

					XExtract = new double[1];
					YExtract = new double[1];
					Points = 1;
					XExtract[0] = 0.0;
					YExtract[0] = EquationResult;
					break;
			}

			// Create QRegionInfo for call to Area.CalculateArea
			QRegionInfo qRegion = new QRegionInfo();
			qRegion.dbQSRegion = QSRegion;
			qRegion.dbQERegion = QERegion;
			qRegion.bUseThreshold = false;

			qRegion.wQCalculationType = QCalculationTypes.QCALC_AREA;
			qRegion.wQRegionType = QRegionTypes.QREG_NONE;

			BaselineTypes BaseType = BaselineTypes.BASE_NONE;
			BaselineRangeTypes BaseRange = BaselineRangeTypes.BASE_MANUENDPT;
			bool UseBaseline = false;

			if (DoMeasure)
			{
				// Baseline points are copied only when Region indexes an existing entry; otherwise
				// UseBaseline stays false and no area calculation runs.
				if (QuantParam.QuantMeasurements.MeasurementList.Count > Region)
				{
					qRegion.dbQ1SBase = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBase1Start;
					qRegion.dbQ1EBase = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBase1End;
					qRegion.dbQ2SBase = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBase2Start;
					qRegion.dbQ2EBase = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBase2End;
					qRegion.dbOffset = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBaseOffset;
					BaseType = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBaselineType;
					BaseRange = QuantParam.QuantMeasurements.MeasurementList[Region].MeasRegBaselineRange;
					UseBaseline = true;
				}
			}
			else
			{
				if (QuantParam.QuantRegions.RegionList.Count > Region)
				{
					qRegion.dbQ1SBase = QuantParam.QuantRegions.RegionList[Region].RegBase1Start;
					qRegion.dbQ1EBase = QuantParam.QuantRegions.RegionList[Region].RegBase1End;
					qRegion.dbQ2SBase = QuantParam.QuantRegions.RegionList[Region].RegBase2Start;
					qRegion.dbQ2EBase = QuantParam.QuantRegions.RegionList[Region].RegBase2End;
					qRegion.dbOffset = QuantParam.QuantRegions.RegionList[Region].RegBaseOffset;
					BaseType = QuantParam.QuantRegions.RegionList[Region].RegBaselineType;
					BaseRange = QuantParam.QuantRegions.RegionList[Region].RegBaselineRange;
					UseBaseline = true;
				}
			}

			if (UseBaseline)
			{
				// Only types not already worked out in the switch above reach Area.CalculateArea.
				if ((RegType != RegionTypes.EQUATION) && (RegType != RegionTypes.REGIONCENTER) && (RegType != RegionTypes.RATIO) && (RegType != RegionTypes.RATIO2) && (RegType != RegionTypes.SPECTRUM) && (RegType != RegionTypes.FIRSTDERIV) && (RegType != RegionTypes.SECONDDERIV))
				{
					double ThresholdVal = InvalidResultValue;

					// At least one end of the region must lie on the spectrum; otherwise
					// numComputedPts is set to -1 and the missing-data-point path below runs.
					if (VectorTools.IsXPositionValid(Spectrum, QSRegion) || VectorTools.IsXPositionValid(Spectrum, QERegion))
					{
						qRegion.wQBaselineType = QBaselineTypes.QBASE_LINE;
						switch (BaseType)
						{
							case BaselineTypes.BASE_NONE:
								qRegion.wQBaselineType = QBaselineTypes.QBASE_LINE;
								break;
							// A measured baseline takes 10 baseline points when the range is set
							// to nearby measurement, and 0 otherwise.
							case BaselineTypes.BASE_MEASURE:
								qRegion.wQBaselineType = QBaselineTypes.QBASE_POINT;
								qRegion.wQBasePts = 0;
								if (BaseRange == BaselineRangeTypes.BASE_MEASURENEAR)
								{
									qRegion.wQBasePts = 10;
								}
								break;
							case BaselineTypes.BASE_AUTO:
								qRegion.wQBaselineType = QBaselineTypes.QBASE_DETECTION;
								break;
							case BaselineTypes.BASE_ALTERNATE:
								qRegion.wQBaselineType = QBaselineTypes.QBASE_ZEROBASE;
								break;
							case BaselineTypes.BASE_MANUALONE:
							case BaselineTypes.BASE_MANUALTWO:
								// The manual types differ only in point count, one or two. The
								// baseline range then picks the matching area-module baseline
								// mode, and a manual endpoint range maps to the dual-average-point
								// mode.
								if (BaseType == BaselineTypes.BASE_MANUALONE)
								{
									qRegion.wQBasePts = 1;
								}
								else
								{
									qRegion.wQBasePts = 2;
								}
								if (BaseRange == BaselineRangeTypes.BASE_MANUALSIMPLE)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_MANUALSIMPLE;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_MANUALEXT)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_MANUALEXT;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_MANUALINT)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_MANUALINT;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_AUTONEAREX)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_AUTONEAREX;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_AUTONEARINT)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_AUTONEARINT;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_AUTOLEFTEX)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_AUTOLEFTEX;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_AUTOLEFTINT)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_AUTOLEFTINT;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_AUTORIGHTEX)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_AUTORIGHTEX;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_AUTORIGHTINT)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_AUTORIGHTINT;
								}
								else if (BaseRange == BaselineRangeTypes.BASE_MANUENDPT)
								{
									qRegion.wQBaselineType = QBaselineTypes.QBASE_DUALAVPT;
								}
								break;
						}

						switch (RegType)
						{
							case RegionTypes.VALLEY:
								qRegion.wQRegionType = QRegionTypes.QREG_VALLEY;
								break;
							case RegionTypes.AREA:
								qRegion.wQRegionType = QRegionTypes.QREG_AREA5;
								break;
							// Generic maximum types follow axis polarity, and they set
							// MeasIsXAxisResult because their result is read back as a position.
							case RegionTypes.GENMAX:
							case RegionTypes.GENMAXTIME:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}
								if (bPeaksUp)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								}
								else
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								}
								break;
							case RegionTypes.MAXIMATIME:
								qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								break;
							case RegionTypes.MAXIMA:
							case RegionTypes.MAXMIN:
								qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								break;
							case RegionTypes.THRESHABOVEPT:
								qRegion.wQRegionType = QRegionTypes.QREG_THRESHABOVE;
								break;
							case RegionTypes.GENMIN:
							case RegionTypes.GENMINTIME:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}
								if (bPeaksUp)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								}
								else
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								}
								break;
							case RegionTypes.MINIMATIME:
								qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								break;
							case RegionTypes.MINIMA:
							case RegionTypes.MINMAX:
								qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								break;
							case RegionTypes.THRESHBELOWPT:
								qRegion.wQRegionType = QRegionTypes.QREG_THRESHBELOW;
								break;
							// Derivative crossing types turn thresholding on, so their result is
							// checked against the min and max limits after the calculation.
							case RegionTypes.INVDERIVX:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}
								qRegion.bUseThreshold = true;
								if (bPeaksUp)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								}
								else
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								}
								break;
							case RegionTypes.DERIVATIVEX:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}
								qRegion.bUseThreshold = true;
								if (bPeaksUp)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								}
								else
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								}
								break;
							case RegionTypes.DERIVATIVE:
								qRegion.bUseThreshold = true;
								qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								break;
							case RegionTypes.INVDERIV:
								qRegion.wQRegionType = QRegionTypes.QREG_DIPS;
								break;
							case RegionTypes.WAVENUMBER:
								qRegion.wQRegionType = QRegionTypes.QREG_MEASWAVEN;
								break;
							case RegionTypes.WAVELENGTH:
								qRegion.wQRegionType = QRegionTypes.QREG_MEASWAVEL;
								break;
							case RegionTypes.PEAK:
							case RegionTypes.PEAKINTERP:
								qRegion.wQRegionType = QRegionTypes.QREG_PEAK;
								qRegion.dbQPeakLoc = QSRegion;
								break;
							case RegionTypes.GENPEAK:
								if (QSRegion == QERegion)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_INTERPPEAK;
									qRegion.dbQPeakLoc = QSRegion;
								}
								else if (bPeaksUp)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MAXIMA;
								}
								else
								{
									qRegion.wQRegionType = QRegionTypes.QREG_MINIMA;
								}
								break;
							case RegionTypes.NEGPEAKPT:
							case RegionTypes.INVBANDPT:
								// bandSensitivity starts at zero, so the zero test below sets the
								// percent threshold to 50 and the band type comes out as band
								// maxima unless the type is INVBANDPT.
								bool bPosToNeg = false;
								double bandSensitivity = 0.0;

								if ((bandSensitivity >= 1000) && (bandSensitivity <= 1100))
								{
									bPosToNeg = true;
									bandSensitivity -= 1000;
								}
								else if ((bandSensitivity >= -1100) && (bandSensitivity <= -1000))
								{
									bPosToNeg = true;
									bandSensitivity += 1000;
								}

								if (bandSensitivity == 0)
								{
									bandSensitivity = 50;
								}

								qRegion.wQCalculationType = QCalculationTypes.QCALC_AREA;
								qRegion.wQBaselineSearchAlg = QBaselineSearchAlgs.QBASESEARCH_PERCENTBASELINE;

								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}

								if (RegType == RegionTypes.INVBANDPT)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_BANDDIPS;
								}
								else if (bPosToNeg == false)
								{
									qRegion.wQRegionType = QRegionTypes.QREG_BANDMAXIMA;
								}
								else
								{
									qRegion.wQRegionType = QRegionTypes.QREG_BANDMINIMA;
								}

								qRegion.dbPercentThreshold = bandSensitivity;
								qRegion.bUseThreshold = false;//this should be handled by the threshold

								break;
							case RegionTypes.PEAK2POINT:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}

								qRegion.wQRegionType = QRegionTypes.QREG_MEAS2P;
								break;
							case RegionTypes.PEAK2POINTALT:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}

								qRegion.wQRegionType = QRegionTypes.QREG_MEAS2PALT;
								break;
							case RegionTypes.PEAK2POINTCL:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}

								qRegion.wQRegionType = QRegionTypes.QREG_MEAS2PCL;
								break;
							case RegionTypes.PEAK2POINTLR:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}

								qRegion.wQRegionType = QRegionTypes.QREG_MEAS2PLR;
								break;
							case RegionTypes.THRESHRAMP:
								if (DoMeasure)
								{
									QuantParam.QuantMeasurements.MeasurementList[Region].MeasIsXAxisResult = true;
								}

								qRegion.wQRegionType = QRegionTypes.QREG_THRESHRAMP;
								// For these threshold and kinetic types the lower threshold is
								// passed on as the percent threshold instead of being used as a
								// range limit.
								qRegion.dbPercentThreshold = MinimumThreshold;
								break;
							case RegionTypes.THRESHSTEP:
								qRegion.wQRegionType = QRegionTypes.QREG_THRESHSTEP;
								break;
							case RegionTypes.ESTSNR3X:
								qRegion.wQRegionType = QRegionTypes.QREG_SNR3X;
								break;
							case RegionTypes.ESTSNR:
								qRegion.wQRegionType = QRegionTypes.QREG_SNR;
								break;
							case RegionTypes.ESTNOISE:
								qRegion.wQRegionType = QRegionTypes.QREG_NOISE;
								break;
							case RegionTypes.AUC:
								qRegion.wQRegionType = QRegionTypes.QREG_AUC;
								qRegion.dbPercentThreshold = MinimumThreshold;

								break;
							case RegionTypes.ENDPOINTRATEKINETIC:
								qRegion.wQRegionType = QRegionTypes.QREG_ENDPOINTRATEKINETIC;
								qRegion.dbPercentThreshold = MinimumThreshold;

								break;
							case RegionTypes.ENDPOINTKINETIC:
								qRegion.wQRegionType = QRegionTypes.QREG_ENDPOINTKINETIC;
								qRegion.dbPercentThreshold = MinimumThreshold;

								break;

						}

						// The first pass finds the corrected point location and heights that the
						// result choice below reads.
						bResult = Area.CalculateArea(Spectrum, qRegion, ref status);

						ePostCorrValue = qRegion.dbUnCorrHeight;

						// special case RegionTypes that use the time axis for the transition point
						bool UsesTimeResult = false;

						// These types need a second pass that interpolates at the point the first
						// pass found, so the call order matters: dbCorrPointLoc must come from the
						// first call.
						if ((RegType == RegionTypes.GENMIN) ||
							(RegType == RegionTypes.GENMAX) ||
							(RegType == RegionTypes.DERIVATIVEX) ||
							(RegType == RegionTypes.INVDERIVX) ||
							(RegType == RegionTypes.GENMINTIME) ||
							(RegType == RegionTypes.GENMAXTIME) ||
							(RegType == RegionTypes.MINIMATIME) ||
							(RegType == RegionTypes.MAXIMATIME))
						{
							UsesTimeResult = true;
						}

						if (UsesTimeResult)
						{
							qRegion.wQRegionType = QRegionTypes.QREG_TIMEINTERP;
							qRegion.dbQPeakLoc = qRegion.dbCorrPointLoc;
							// Both passes must succeed for bResult to stay true.
							bResult &= Area.CalculateArea(Spectrum, qRegion, ref status);

							ePostCorrValue = qRegion.dbCorrInterpVal;


							// Time maxima and minima report the interpolated value; the generic
							// and derivative crossing types report the interpolated location.
							if ((RegType == RegionTypes.MINIMATIME) || (RegType == RegionTypes.MAXIMATIME))
							{
								ThresholdVal = qRegion.dbCorrInterpVal;
							}
							else
							{
								ThresholdVal = qRegion.dbCorrInterpLoc;
							}
						}
						else
						{
							// Without a time pass, PEAK reports the corrected height, GENPEAK runs
							// an interpolated-peak pass at the found point, PEAKINTERP reports the
							// interpolated value, and every other type reports the corrected area.
							if (RegType == RegionTypes.PEAK)
							{
								ThresholdVal = qRegion.dbCorrHeight;
							}
							else if (RegType == RegionTypes.GENPEAK)
							{
								qRegion.wQRegionType = QRegionTypes.QREG_INTERPPEAK;
								qRegion.dbQPeakLoc = qRegion.dbCorrPointLoc;
								DataVectorOperations.Area.CalculateArea(Spectrum, qRegion, ref status);

								ThresholdVal = qRegion.dbCorrInterpVal;
							}
							else if (RegType == RegionTypes.PEAKINTERP)
							{
								ThresholdVal = qRegion.dbCorrInterpVal;
							}
							else
							{
								ThresholdVal = qRegion.dbCorrArea;
							}
						}

						// With thresholding on, a failed calculation still counts as success but
						// gives the invalid value. Derivative types test the post-correction value
						// against the range, and the rest test the result itself. Example: limits
						// of 0.1 and 2.0 with a value of 2.5 give InvalidResultValue.
						if (qRegion.bUseThreshold)
						{
							if (!bResult)
							{
								bResult = true;
								ThresholdVal = InvalidResultValue;
							}
							else if ((RegType == RegionTypes.DERIVATIVEX) || (RegType == RegionTypes.DERIVATIVE))
							{
								if (ePostCorrValue < MinimumThreshold)
								{
									ThresholdVal = InvalidResultValue;
								}
								else if (ePostCorrValue > MaximumThreshold)
								{
									ThresholdVal = InvalidResultValue;
								}
							}
							else if (ThresholdVal < MinimumThreshold)
							{
								ThresholdVal = InvalidResultValue;
							}
							else if (ThresholdVal > MaximumThreshold)
							{
								ThresholdVal = InvalidResultValue;
							}

						}
					}
					else
					{
						qRegion.numComputedPts = -1;
					}

					// Zero computed points means the region held no usable data; -1 means neither
					// end was on the spectrum. Either case gives the invalid value, and only the
					// first case keeps an uncalibrated reason that is already set.
					if (qRegion.numComputedPts == 0)
					{
						if (QuantParam.QuantGeneral.UncalibratedReason.Length == 0)
						{
						    QuantParam.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidAnalyticalPts;
						}
					
						ThresholdVal = InvalidResultValue;
					}
					else if (qRegion.numComputedPts == -1)
					{
					    QuantParam.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_DataPointNotExist;

						ThresholdVal = InvalidResultValue;
					}

					if (bResult)
					{
						// The computed value replaces the default only on success; a failed
						// calculation leaves InvalidResultValue in YExtract.
						if (ThresholdVal != YExtract[0])
						{
							YExtract[0] = ThresholdVal;
						}
					}
				}
			}

			if (DoMeasure)
			{
				if (bResult)
				{
					// The newest result goes to the front of the history, and older entries are
					// trimmed from the end down to MeasMultiSize. Example: a size of 3 with three
					// entries grows to four, then index 3 is removed.
					QuantParam.QuantMeasurements.MeasurementList[Region].AnswerResultHistory.Insert(0, YExtract[0]);

					int index = QuantParam.QuantMeasurements.MeasurementList[Region].AnswerResultHistory.Count;

					while (index > QuantParam.QuantMeasurements.MeasurementList[Region].MeasMultiSize)
					{
						index--;
						QuantParam.QuantMeasurements.MeasurementList[Region].AnswerResultHistory.RemoveAt(index);
					}

					// When multi-sample calculation is on, the reported Y is replaced by the
					// figure MeasMultiSampleCompute forms from the history, and its success
					// becomes the return value.
					if (QuantParam.QuantMeasurements.MeasurementList[Region].MeasMultiSample != MultiMeasureCalculationTypes.NONE)
					{
						double Result = 0.0;

						bResult = MeasMultiSampleCompute(QuantParamObject, Region, QuantParam.QuantMeasurements.MeasurementList[Region].MeasMultiSample, out Result);

						YExtract[0] = Result;
					}
				}
			}

			if (bResult)
			{
				// NaN is cleaned only from single-point results, turning it into the invalid value
				// with status 12; full-spectrum arrays may still hold NaN.
				if (Points == 1)
				{
					if (double.IsNaN(XExtract[0]))
					{
						status = 12;
						XExtract[0] = InvalidResultValue;
					}

					if (double.IsNaN(YExtract[0]))
					{
						status = 12;
						YExtract[0] = InvalidResultValue;
					}
				}
			}

			AddToMeasureError(Region, status, ref ErrorList);
	
			return bResult;

		}


		#endregion

		/// <summary>
		/// Same extraction with a fresh error list whose messages are thrown away, for callers that
		/// only need the points and the success flag.
		/// </summary>
		public bool ExtractPointsInRegion(IQuantParameters QuantParamObject, bool DoMeasure, IDataVector Spectrum, int Region, out int Points, out double[] XExtract, out double[] YExtract)
		{
			List<string> ErrorList = new List<string>();
			return ExtractPointsInRegion(QuantParamObject, DoMeasure, Spectrum, Region, out Points, out XExtract, out YExtract, ref ErrorList);
		}
	}
}
