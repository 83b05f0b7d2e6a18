/*
 * Copies the settings of a parsed quantification header into a UV quant parameter object so the
 * method can run in this plugin. GetTQMeasurement turns each header component into one
 * QuantMeasurement, and GetTQProcessing maps the filter, derivative and subtraction options. Both
 * methods translate numeric codes from the header into this plugin's enums and values. When a code
 * has no equivalent, they add a resource message to the shared ErrorList. For the codes that make
 * the method unusable as read, they also set DoUncalibrate, so a caller can run both methods and
 * then check one list and one flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

using NorleriaDefines;
using NorleriaUtilities;
using QuantInterfaces;
using QuantFileFormat;
using DataFileIO;

namespace Quant
{
	[NorleriaPlugin]
	public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
	{
		/// <summary>
		/// Builds the measurement list only when wQuantType is 68; for any other type, nothing is
		/// added. QuantParmObject must be a UVQuantParamObject, because the result of the as-cast
		/// is dereferenced without a check. Messages are appended to ErrorList and never cleared,
		/// so earlier entries survive.
		/// </summary>
		private void GetTQMeasurement(IQuantParameters QuantParmObject, DataFileIO.QntHeaderInfo TQInfo, ref List<String> ErrorList, ref bool DoUncalibrate)
		{
			string ErrMessage = "";

			UVQuantParamObject QntParmObjUV = QuantParmObject as UVQuantParamObject;

			// Only the first component reported with code 0 becomes the Amount measurement; this
			// flag drops after that one.
			bool FirstAmountMeas = true;

			if (TQInfo.TQHeader.wQuantType == 68)
			{
				// SpecialFormat keeps the raw header value. The region-type choices further down
				// test this raw value (3 or 5), not the remapped ResultSpecialFormat.
				QntParmObjUV.QuantMeasurements.SpecialFormat = TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat;
				QntParmObjUV.QuantMeasurements.CorrectFromReference = TQInfo.TQMiscInfo.wCorrectFromReference;

				// Accepted formats are 0, 1, 2, 3, 4, 5, 7 and 8. Any other positive value, such
				// as 6 or 9, is reported and marks the method for uncalibration, but the mapping
				// below still runs on it.
				if ((TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat > 0) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 0) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 1) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 2) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 3) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 4) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 5) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 7) &&
					(TQInfo.TQMiscInfo.wMOSpecialSpectrumFormat != 8))
				{
					ErrMessage = Properties.Resources.IDS_NoSpecialFormat;
					ErrorList.Add(ErrMessage);
					DoUncalibrate = true;
				}

				// we can just use the same types in DataWorks
				QntParmObjUV.QuantMeasurements.ResultSpecialFormat = QntParmObjUV.QuantMeasurements.SpecialFormat;
				// Remaps the raw format to the result format: 2 and 9 become 13, 3 becomes 14, 6
				// and 8 become 12, 7 becomes 11, 4 and 10 become 21, 5 becomes 22, 1 stays 1, and
				// anything else becomes 0. For example, a header format of 7 gives
				// ResultSpecialFormat 11.
				if ((QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 2) ||
					(QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 9))
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 13;
				}
				else if (QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 3)
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 14;
				}
				else if ((QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 6) ||
						(QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 8))
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 12;
				}
				else if (QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 7)
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 11;
				}
				else if ((QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 4) ||
					(QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 10))
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 21;
				}
				else if (QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 5)
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 22;
				}
				else if (QntParmObjUV.QuantMeasurements.ResultSpecialFormat == 1)
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 1;
				}
				else
				{
					QntParmObjUV.QuantMeasurements.ResultSpecialFormat = 0;
				}


				// Each per-component array (names, units, decimals, report, region and the
				// optional limit arrays) is indexed by i, so each must have at least
				// wNumComponents rows.
				for (UInt16 i = 0; i < TQInfo.TQHeader.wNumComponents; i++)
				{
					// The component name serves as the measurement name, the result type and its
					// translated text alike.
					QuantMeasurement MyMeas = new QuantMeasurement();
					MyMeas.MeasName = TQInfo.ComponentNames[i];
					MyMeas.MeasResultType = TQInfo.ComponentNames[i];
					MyMeas.MeasResultTypeTranslate = TQInfo.ComponentNames[i];
					MyMeas.MeasUnitName = TQInfo.ComponentUnit[i];
					MyMeas.MeasAutoDecimals = false;
					// Decimals are fixed from column 0 of the decimal-digit table, with automatic
					// decimals turned off.
					MyMeas.MeasDecimals = TQInfo.ComponentDecimalDigits[i, 0];
					// The acceptance limits come from columns 0 and 2 of the control array; column
					// 1 is not read.
					if (TQInfo.ComponentControlArray != null)
					{
						MyMeas.MeasAcceptanceLo = TQInfo.ComponentControlArray[i, 0];
						MyMeas.MeasAcceptanceHi = TQInfo.ComponentControlArray[i, 2];
					}
					else
					{
						MyMeas.MeasAcceptanceLo = 0.0;
						MyMeas.MeasAcceptanceHi = 0.0;
					}
					// Equal limits, including the 0/0 pair used when the array is null, turn
					// acceptance off whatever the header flag says. Because of this, the swap
					// below is reached only when ComponentControlArray is non-null.
					if (MyMeas.MeasAcceptanceLo == MyMeas.MeasAcceptanceHi)
					{
						MyMeas.MeasUseAcceptance = false;
					}
					else
					{
						if (TQInfo.TQMiscInfo.bUseAcceptanceLimits == 0)
						{
							MyMeas.MeasUseAcceptance = false;
						}
						else
						{
							// The limits are re-read from the array in swapped order. For example,
							// stored limits of 5 and 2 become Lo 2 and Hi 5.
							if (MyMeas.MeasAcceptanceLo > MyMeas.MeasAcceptanceHi)
							{ // Switch them, has to be low <= and >= high
								MyMeas.MeasAcceptanceLo = TQInfo.ComponentControlArray[i, 2];
								MyMeas.MeasAcceptanceHi = TQInfo.ComponentControlArray[i, 0];
							}
							MyMeas.MeasUseAcceptance = true;
						}
					}
					// The warning limits follow the same rules as acceptance, but they come from
					// columns 0 and 1 of the threshold array.
					if (TQInfo.ComponentThresholdArray != null)
					{
						MyMeas.MeasWarningLo = TQInfo.ComponentThresholdArray[i, 0];
						MyMeas.MeasWarningHi = TQInfo.ComponentThresholdArray[i, 1];
					}
					else
					{
						MyMeas.MeasWarningLo = 0.0;
						MyMeas.MeasWarningHi = 0.0;
					}
					if (MyMeas.MeasWarningLo == MyMeas.MeasWarningHi)
					{
						MyMeas.MeasUseWarning = false;
					}
					else
					{
						if (TQInfo.TQMiscInfo.bUseThresholdLimits == 0)
						{
							MyMeas.MeasUseWarning = false;
						}
						else
						{
							// Reached only with a non-null threshold array, since a null array
							// yields equal zero limits and the feature is turned off above.
							if (MyMeas.MeasWarningLo > MyMeas.MeasWarningHi)
							{ // Switch them, has to be low <= and >= high
								MyMeas.MeasWarningLo = TQInfo.ComponentThresholdArray[i, 1];
								MyMeas.MeasWarningHi = TQInfo.ComponentThresholdArray[i, 0];
							}
							MyMeas.MeasUseWarning = true;
						}
					}

					// Example: report codes {1, 0, 0} give Peak, Amount, Area. Codes 2 and 3
					// behave like a later 0 and like 1. An unknown code falls back to Peak and
					// adds a message but does not force uncalibration.
					if ((FirstAmountMeas == true) && (TQInfo.ReportArray[i] == 0))
					{ // Are we first amount?
						FirstAmountMeas = false;
						MyMeas.MeasReportOption = ReportingTypes.Amount;
					}
					else if (TQInfo.ReportArray[i] == 0)
					{
						MyMeas.MeasReportOption = ReportingTypes.Area;
					}
					else if (TQInfo.ReportArray[i] == 1)
					{
						MyMeas.MeasReportOption = ReportingTypes.Peak;
					}
					else if (TQInfo.ReportArray[i] == 2)
					{
						MyMeas.MeasReportOption = ReportingTypes.Area;
					}
					else if (TQInfo.ReportArray[i] == 3)
					{
						MyMeas.MeasReportOption = ReportingTypes.Peak;
					}
					else
					{
						MyMeas.MeasReportOption = ReportingTypes.Peak;
						ErrMessage = Properties.Resources.IDS_NoMeasReportOption;
						ErrorList.Add(ErrMessage);
					}
					MyMeas.MeasReportNameOfComponent = ReportingOptions.NameOfTheComponent;
					// The slope/intercept switch is one header-wide flag applied to every
					// component.
					if (TQInfo.TQMiscInfo.bApplySlopeAndInt == 0)
					{
						MyMeas.MeasLinearCorrect = false;
					}
					else
					{
						MyMeas.MeasLinearCorrect = true;
					}
					if (TQInfo.SlopeInterceptArray != null)
					{
						MyMeas.MeasSlope = TQInfo.SlopeInterceptArray[i, 0];
						MyMeas.MeasIntercept = TQInfo.SlopeInterceptArray[i, 1];
					}
					else
					{
						// A slope of 1 and an intercept of 0 leave the result unchanged if linear
						// correction is applied.
						MyMeas.MeasSlope = 1.0;
						MyMeas.MeasIntercept = 0.0;
					}
					// RegionArray row layout as read here: column 0 is the region code, 1 the
					// baseline code, 2 the baseline point count, 3 the base offset, 4 and 6 the
					// region bounds, 7/9 and 10/12 the two baseline ranges, and 11 a minimum
					// threshold for some region codes.
					MyMeas.MeasRegionXStart = TQInfo.RegionArray[i, 4];
					MyMeas.MeasRegionXEnd = TQInfo.RegionArray[i, 6];
					MyMeas.MeasRegBase1Start = TQInfo.RegionArray[i, 7];
					MyMeas.MeasRegBase1End = TQInfo.RegionArray[i, 9];
					MyMeas.MeasRegBase2Start = TQInfo.RegionArray[i, 10];
					MyMeas.MeasRegBase2End = TQInfo.RegionArray[i, 12];
					MyMeas.MeasRegBaseOffset = TQInfo.RegionArray[i, 3];
					// Each region code is compared exactly against whole-number doubles, so a
					// stored value such as 101.0000001 matches nothing and falls to the error
					// branch.
					if (TQInfo.RegionArray[i, 0] == 101.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.SinglePoint;
						// A single-point region has no end, so the end is set to the -1.0 marker
						// that this method uses throughout for an unused bound.
						MyMeas.MeasRegionXEnd = -1.0;
					}
					else if (TQInfo.RegionArray[i, 0] == 103.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.PeakHeight;
					}
					else if (TQInfo.RegionArray[i, 0] == 105.0)
					{
						// Code 105 depends on the raw special format: formats 3 and 5 select the
						// profile-factor height, and any other format selects the smoothed peak
						// height. Code 104 below splits the same way.
						if ((QntParmObjUV.QuantMeasurements.SpecialFormat == 3) ||
							(QntParmObjUV.QuantMeasurements.SpecialFormat == 5))
						{
							MyMeas.MeasRegionType = MeasureRegionTypes.SmoothedProfileFactorHeight;
						}
						else
						{
							MyMeas.MeasRegionType = MeasureRegionTypes.SmoothedPeakHeight;
						}
					}
					else if (TQInfo.RegionArray[i, 0] == 104.0)
					{
						if ((QntParmObjUV.QuantMeasurements.SpecialFormat == 3) ||
							(QntParmObjUV.QuantMeasurements.SpecialFormat == 5))
						{
							MyMeas.MeasRegionType = MeasureRegionTypes.SmoothedProfilePurityDepth;
						}
						else
						{
							MyMeas.MeasRegionType = MeasureRegionTypes.MinimumHeight;
						}
					}
					else if (TQInfo.RegionArray[i, 0] == 107.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.PeakWidth;
					}
					else if (TQInfo.RegionArray[i, 0] == 106.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.Area;
					}
					else if (TQInfo.RegionArray[i, 0] == 116.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.SmoothedPeakArea;
					}
					else if (TQInfo.RegionArray[i, 0] == 115.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.SmoothedPeakMinusReference;
					}
					else if (TQInfo.RegionArray[i, 0] == 119.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.RatioToPeakHeight;
					}
					else if (TQInfo.RegionArray[i, 0] == 126.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.EdgeTabletThickness;
						// Codes 126, 127, 129 and 118 are the only region codes that read the
						// column 11 threshold.
						MyMeas.MeasMinThreshold = TQInfo.RegionArray[i, 11];
					}
					else if (TQInfo.RegionArray[i, 0] == 127.0)
					{
						MyMeas.MeasRegionType = MeasureRegionTypes.EdgeTabletThickness;
						MyMeas.MeasMinThreshold = TQInfo.RegionArray[i, 11];
					}
					else if (TQInfo.RegionArray[i, 0] == 129.0)
					{ // Absorbance ratio
						MyMeas.MeasRegionType = MeasureRegionTypes.PeakDiffSmoothedRatioHeight;
						MyMeas.MeasMinThreshold = TQInfo.RegionArray[i, 11];
					}
					else if (TQInfo.RegionArray[i, 0] == 118.0)
					{ // Absorbance ratio
						MyMeas.MeasRegionType = MeasureRegionTypes.RatioPeakHeight;
						MyMeas.MeasMinThreshold = TQInfo.RegionArray[i, 11];
					}
					else
					{
						// An unknown region code still produces a usable SinglePoint measurement,
						// but the message carries the component index i and the method is marked
						// for uncalibration.
						MyMeas.MeasRegionType = MeasureRegionTypes.SinglePoint;
						ErrMessage = String.Format(Properties.Resources.IDS_NoMeasRegionType, i);
						ErrorList.Add(ErrMessage);
						DoUncalibrate = true;
					}

					// Baseline codes 1/11, 7/17, 0/10 and 6/16 need no spectrum points, so all
					// four baseline bounds are cleared to -1.0. Because these branches come first,
					// codes 16 and 17 are handled here.
					if (TQInfo.RegionArray[i, 1] == 1.0 ||
						TQInfo.RegionArray[i, 1] == 11.0)
					{
						MyMeas.MeasRegBaselineType = BaselineTypes.Zero;
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.None;
						MyMeas.MeasRegBase1Start = -1.0;
						MyMeas.MeasRegBase1End = -1.0;
						MyMeas.MeasRegBase2Start = -1.0;
						MyMeas.MeasRegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[i, 1] == 7.0 ||
						TQInfo.RegionArray[i, 1] == 17.0)
					{
						MyMeas.MeasRegBaselineType = BaselineTypes.ZeroPositive;
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.None;
						MyMeas.MeasRegBase1Start = -1.0;
						MyMeas.MeasRegBase1End = -1.0;
						MyMeas.MeasRegBase2Start = -1.0;
						MyMeas.MeasRegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[i, 1] == 0.0 ||
						TQInfo.RegionArray[i, 1] == 10.0)
					{
						MyMeas.MeasRegBaselineType = BaselineTypes.NearbyValues;
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.None;
						MyMeas.MeasRegBase1Start = -1.0;
						MyMeas.MeasRegBase1End = -1.0;
						MyMeas.MeasRegBase2Start = -1.0;
						MyMeas.MeasRegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[i, 1] == 6.0 ||
						TQInfo.RegionArray[i, 1] == 16.0)
					{
						MyMeas.MeasRegBaselineType = BaselineTypes.None;
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.None;
						MyMeas.MeasRegBase1Start = -1.0;
						MyMeas.MeasRegBase1End = -1.0;
						MyMeas.MeasRegBase2Start = -1.0;
						MyMeas.MeasRegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[i, 1] == 2.0)
					{ // Spectrumpoint...
						// Column 2 holds the number of baseline points. With one point, only
						// Base1Start is kept. With two, both starts are kept and both ends are
						// cleared, because this code takes single points rather than ranges.
						if (TQInfo.RegionArray[i, 2] == 1.0)
						{ // Get rid of the Base2 lines
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[i, 2] == 2.0)
						{
							// Keeps Base1Start and Base2Start as the two points.
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint1And2;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						else
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.None;
							MyMeas.MeasRegBase1Start = -1.0;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.None;
					}
					else if (TQInfo.RegionArray[i, 1] == 3.0)
					{ // Spectrumpoint Range...
						// For the range form, one point keeps the whole Base1 range and two points
						// keep both ranges. Any other count clears all four bounds and sets the
						// baseline type to None.
						if (TQInfo.RegionArray[i, 2] == 1.0)
						{ // Get rid of the Base2 lines
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[i, 2] == 2.0)
						{
							// Keeps all four bounds read from the region row.
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint1And2;
						}
						else
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.None;
							MyMeas.MeasRegBase1Start = -1.0;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.Spectrum;
					}
					else if (TQInfo.RegionArray[i, 1] == 4.0)
					{ // Automatic spectrumpoint...
						// Point handling matches code 3; only the range type differs (automatic
						// here, local for code 5).
						if (TQInfo.RegionArray[i, 2] == 1.0)
						{ // Get rid of the Base2 lines
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[i, 2] == 2.0)
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint1And2;
						}
						else
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.None;
							MyMeas.MeasRegBase1Start = -1.0;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.SpectrumAutomatic;
					}
					else if (TQInfo.RegionArray[i, 1] == 5.0)
					{
						// Same point rules as codes 3 and 4, with a local range type.
						if (TQInfo.RegionArray[i, 2] == 1.0)
						{ // Get rid of the Base2 lines
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[i, 2] == 2.0)
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint1And2;
						}
						else
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.None;
							MyMeas.MeasRegBase1Start = -1.0;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						MyMeas.MeasRegBaselineRange = BaselineRangeTypes.SpectrumLocal;
					}
					else if ((TQInfo.RegionArray[i, 1] >= 13.0) &&
							(TQInfo.RegionArray[i, 1] <= 18.0))
					{ // Specified spectrumpoint...
						// Point-count handling matches codes 3 to 5. The range enum R1 to R6 is
						// then chosen from the exact code 13 to 18.
						if (TQInfo.RegionArray[i, 2] == 1.0)
						{ // Get rid of the Base2 lines
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[i, 2] == 2.0)
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.SpectrumPoint1And2;
						}
						else
						{
							MyMeas.MeasRegBaselineType = BaselineTypes.None;
							MyMeas.MeasRegBase1Start = -1.0;
							MyMeas.MeasRegBase1End = -1.0;
							MyMeas.MeasRegBase2Start = -1.0;
							MyMeas.MeasRegBase2End = -1.0;
						}
						// Baseline codes outside every branch above, such as 8, 9 or 12, get no
						// baseline type or range here and keep the raw column values as bounds.
						if (TQInfo.RegionArray[i, 1] == 13.0)
						{
							MyMeas.MeasRegBaselineRange = BaselineRangeTypes.R1;
						}
						else if (TQInfo.RegionArray[i, 1] == 14.0)
						{
							MyMeas.MeasRegBaselineRange = BaselineRangeTypes.R2;
						}
						else if (TQInfo.RegionArray[i, 1] == 15.0)
						{
							MyMeas.MeasRegBaselineRange = BaselineRangeTypes.R3;
						}
						else if (TQInfo.RegionArray[i, 1] == 16.0)
						{
							MyMeas.MeasRegBaselineRange = BaselineRangeTypes.R4;
						}
						else if (TQInfo.RegionArray[i, 1] == 17.0)
						{
							MyMeas.MeasRegBaselineRange = BaselineRangeTypes.R5;
						}
						else if (TQInfo.RegionArray[i, 1] == 18.0)
						{
							MyMeas.MeasRegBaselineRange = BaselineRangeTypes.R6;
						}
					}
					// Answer fields start empty; they are filled only when a sample is measured.
					MyMeas.MeasAnswerResult = 0.0;
					MyMeas.MeasAnswerResultStr = "";
					MyMeas.MeasPassFailString = "";
					QntParmObjUV.QuantMeasurements.MeasurementList.Add(MyMeas);
				}
			}
		}

		/// <summary>
		/// Fills QuantProcessing from the header's misc block, whatever the quant type. It has the
		/// same casting precondition and the same error-reporting contract as GetTQMeasurement.
		/// QuantGeneral.MethodFileName must already be set whenever subtraction is enabled.
		/// </summary>
		private void GetTQProcessing(IQuantParameters QuantParmObject, DataFileIO.QntHeaderInfo TQInfo, ref List<String> ErrorList, ref bool DoUncalibrate)
		{
			string ErrMessage = "";

			UVQuantParamObject QntParmObjUV = QuantParmObject as UVQuantParamObject;

			QntParmObjUV.QuantProcessing.ProcSmoothing = TQInfo.TQMiscInfo.bFilterTabPresent;
			// Filter type 0 uses the built-in Savitzky–Golay and Norris values (order 2, 3 points,
			// gap 0, segment 1). Type 1 takes only the SG values from the header, type 2 takes
			// only the Norris values, and any other type takes both.
			if (TQInfo.TQMiscInfo.wFilterDataType == 0)
			{
				QntParmObjUV.QuantProcessing.ProcSGPolyOrder = 2;
				QntParmObjUV.QuantProcessing.ProcSGPolyPoints = 3;
				QntParmObjUV.QuantProcessing.ProcNorrisGap = 0;
				QntParmObjUV.QuantProcessing.ProcNorrisSegment = 1;
			}
			else if (TQInfo.TQMiscInfo.wFilterDataType == 1)
			{
				QntParmObjUV.QuantProcessing.ProcSGPolyOrder = TQInfo.TQMiscInfo.wSGSmoothPolynomial;
				QntParmObjUV.QuantProcessing.ProcSGPolyPoints = TQInfo.TQMiscInfo.wSGSmoothPoints;
				QntParmObjUV.QuantProcessing.ProcNorrisGap = 0;
				QntParmObjUV.QuantProcessing.ProcNorrisSegment = 1;
			}
			else if (TQInfo.TQMiscInfo.wFilterDataType == 2)
			{
				QntParmObjUV.QuantProcessing.ProcSGPolyOrder = 2;
				QntParmObjUV.QuantProcessing.ProcSGPolyPoints = 3;
				QntParmObjUV.QuantProcessing.ProcNorrisGap = TQInfo.TQMiscInfo.wNorrisGap;
				QntParmObjUV.QuantProcessing.ProcNorrisSegment = TQInfo.TQMiscInfo.wNorrisSegment;
			}
			else
			{
				QntParmObjUV.QuantProcessing.ProcSGPolyOrder = TQInfo.TQMiscInfo.wSGSmoothPolynomial;
				QntParmObjUV.QuantProcessing.ProcSGPolyPoints = TQInfo.TQMiscInfo.wSGSmoothPoints;
				QntParmObjUV.QuantProcessing.ProcNorrisGap = TQInfo.TQMiscInfo.wNorrisGap;
				QntParmObjUV.QuantProcessing.ProcNorrisSegment = TQInfo.TQMiscInfo.wNorrisSegment;
			}

			// The derivative code packs two values: the ones digit is the derivative order and the
			// tens digit is the post-calculation. For example, 21 gives derivative 1 with
			// post-calculation 2. Only 0–2, 10–12, 20–22 and 30 are accepted.
			if (TQInfo.TQMiscInfo.wDerivativeOrder == 0)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 0;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 0;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 1)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 1;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 0;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 2)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 2;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 0;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 10)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 0;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 1;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 11)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 1;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 1;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 12)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 2;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 1;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 20)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 0;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 2;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 21)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 1;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 2;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 22)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 2;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 2;
			}
			else if (TQInfo.TQMiscInfo.wDerivativeOrder == 30)
			{
				QntParmObjUV.QuantProcessing.ProcDerivativeOrder = 0;
				QntParmObjUV.QuantProcessing.ProcPostCalculate = 3;
			}
			else
			{
				// For an unaccepted code, both processing fields are left as they were, and the
				// method is marked for uncalibration.
				ErrMessage = Properties.Resources.IDS_NoSquaredIntensity;
				ErrorList.Add(ErrMessage);
				DoUncalibrate = true;
			}

			// The option value is copied even when it is 0. The other subtraction fields are
			// filled only for positive options.
			QntParmObjUV.QuantProcessing.ProcSubtractOption = TQInfo.TQMiscInfo.wSubtractOption;
			if (TQInfo.TQMiscInfo.wSubtractOption > 0)
			{
				QntParmObjUV.QuantProcessing.ProcSubtractFactor = TQInfo.TQMiscInfo.nfSubDefaultFactor;
				QntParmObjUV.QuantProcessing.ProcSubRegionType = 0;
				QntParmObjUV.QuantProcessing.ProcSubRegionStart = TQInfo.TQMiscInfo.nfSubRegionStart;
				QntParmObjUV.QuantProcessing.ProcSubRegionEnd = TQInfo.TQMiscInfo.nfSubRegionEnd;
				QntParmObjUV.QuantProcessing.ProcSubAutoType = TQInfo.TQMiscInfo.wSubAutoType;
				QntParmObjUV.QuantProcessing.ProcSubAutoSmoothPts = TQInfo.TQMiscInfo.wSubAutoSmoothPts;
				QntParmObjUV.QuantProcessing.ProcSubAutoStartX = TQInfo.TQMiscInfo.nfSubAutoStartX;
				QntParmObjUV.QuantProcessing.ProcSubAutoEndX = TQInfo.TQMiscInfo.nfSubAutoEndX;
				// A header value of 0 smoothing points is replaced by 15, so automatic subtraction
				// always has a window.
				if (QntParmObjUV.QuantProcessing.ProcSubAutoSmoothPts == 0)
				{
					QntParmObjUV.QuantProcessing.ProcSubAutoSmoothPts = 15;
				}
				int stringLen = QntParmObjUV.QuantGeneral.MethodFileName.Length;
				// The subtraction file is derived from the method file name by replacing its last
				// three characters with "spa". For example, "test.qnt" gives "test.spa". A name
				// shorter than three characters makes Substring throw ArgumentOutOfRangeException.
				QntParmObjUV.QuantProcessing.ProcSubtractFile = QntParmObjUV.QuantGeneral.MethodFileName.Substring(0, stringLen - 3) + "spa";
				// Options 1, 2, 5 and 6 are accepted; 3, 4 and anything above 6 are reported and
				// force uncalibration.
				if ((TQInfo.TQMiscInfo.wSubtractOption > 2) &&
					(TQInfo.TQMiscInfo.wSubtractOption != 5) &&
					(TQInfo.TQMiscInfo.wSubtractOption != 6))
				{ // BSW-Ratio
					ErrMessage = Properties.Resources.IDS_NoRatioSupport;
					ErrorList.Add(ErrMessage);
					DoUncalibrate = true;
				}
			}
			// These two flags are copied unconditionally, independent of the subtraction option.
			QntParmObjUV.QuantProcessing.PostSNV = TQInfo.TQMiscInfo.wPostSNV;
			QntParmObjUV.QuantProcessing.ProcUnknownOnly = TQInfo.TQMiscInfo.wPreprocessUnknownOnly;

			if (TQInfo.TQMiscInfo.bPreSubtractPath == 0)
			{
				QntParmObjUV.QuantProcessing.ProcPreSubtractPath = false;
			}
			else
			{
				QntParmObjUV.QuantProcessing.ProcPreSubtractPath = true;
			}
			// A nonzero polynomial baseline type has no equivalent here, so it is reported and
			// forces uncalibration. The path-region check below is handled the same way.
			if (TQInfo.TQMiscInfo.wPolyBLType != 0)
			{
				ErrMessage = Properties.Resources.IDS_NoMultipoint;
				ErrorList.Add(ErrMessage);
				DoUncalibrate = true;
			}
			if (TQInfo.TQMiscInfo.wPathRegionPreprocess != 0)
			{
				ErrMessage = Properties.Resources.IDS_NoPreprocessPathRegion;
				ErrorList.Add(ErrMessage);
				DoUncalibrate = true;
			}
		}
	}
}
