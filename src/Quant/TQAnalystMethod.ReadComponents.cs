using System;
using System.Collections.Generic;
using System.Linq;
using NorleriaDefines;
using System.Drawing;

using QuantInterfaces;
using DataFileIO;
using QuantFileFormat;

namespace Quant
{
	/// <summary>
	/// Wrapper class for handling TQAnalyst General and Advanced quantitation methods 
	/// </summary>
	public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
	{
		#region Class methods
		/// <summary>
		/// Get the "components" from a TQAnalyst method
		/// </summary>
		/// <param name="QuantParmObject"></param>
		/// <param name="TQInfo"></param>
		/// <param name="ErrorList"></param>
		/// <param name="DoUncalibrate"></param>
		private void GetTQComponent(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList,
															ref bool DoUncalibrate)
		{
			UVQuantParamObject uvparm = QuantParmObject as UVQuantParamObject; // Convenience copy of QuantParmObject
			// Checks to see if "All" has been selected for reporting??
			bool	FirstSelected = true;

			string	Tstr;

			// If "CompCalibrates" then get number of points and the point table from results
			if ((int)TQInfo.TQHeader.wQuantType == 29 ||
				(int)TQInfo.TQHeader.wQuantType == 30 ||
				(int)TQInfo.TQHeader.wQuantType == 31 ||
				(int)TQInfo.TQHeader.wQuantType == 65)
			{
				// Any per-component correction flags are set below; the collection-level flag
				// starts off here.
				uvparm.QuantComponents.CorrectUsed = 0;

                // wNumComponents is the row count for every per-component array indexed below, so
                // each array that is present must have at least that many rows.
                for (int Idx = 0; Idx < TQInfo.TQHeader.wNumComponents; Idx++)
				{
					QuantComponent	QuantComp = new QuantComponent();

					QuantComp.ComponentName = TQInfo.ComponentNames[Idx];
					QuantComp.ComponentResultType = TQInfo.ComponentNames[Idx];
					QuantComp.ComponentResultTypeTranslate = TQInfo.ComponentNames[Idx];
					QuantComp.ComponentCodedName = TQInfo.ComponentNames[Idx];
					QuantComp.ComponentUnitName = TQInfo.ComponentUnit[Idx];
					QuantComp.ComponentAutoDecimals = false;
					QuantComp.ComponentDefaultDecimals = TQInfo.ComponentDecimalDigits[Idx, 0];
					QuantComp.ComponentDecimals = TQInfo.ComponentDecimalDigits[Idx, 0];
					// Example: 2 decimals gives "F2".
					QuantComp.ComponentDecimalFormat = "F" + QuantComp.ComponentDecimals.ToString();
					// When the degrees-of-freedom table is missing, 1 is used.
					if (TQInfo.ComponentDegreesOfFreedom != null)
					{
						QuantComp.ComponentDegreesOfFreedom = TQInfo.ComponentDegreesOfFreedom[Idx, 0];
					}
					else
					{
						QuantComp.ComponentDegreesOfFreedom = 1;
					}

					// Acceptance values are in slots 0 and 2
					if (TQInfo.ComponentControlArray != null)
					{
						QuantComp.ComponentAcceptanceLo = TQInfo.ComponentControlArray[Idx, 0];
						QuantComp.ComponentAcceptanceHi = TQInfo.ComponentControlArray[Idx, 2];
					}
					else
					{
						QuantComp.ComponentAcceptanceLo = 0.0;
						QuantComp.ComponentAcceptanceHi = 0.0;
					}
					// Equal limits, including the 0.0/0.0 default when no array is stored, mean no
					// acceptance test, whatever bUseAcceptanceLimits says.
					if (QuantComp.ComponentAcceptanceLo == QuantComp.ComponentAcceptanceHi)
					{
						QuantComp.ComponentUseAcceptance = false;
					}
					else
					{
						if (TQInfo.TQMiscInfo.bUseAcceptanceLimits == 0)
						{
							QuantComp.ComponentUseAcceptance = false;
						}
						else
						{
							// Are they in the correct slots
							if (QuantComp.ComponentAcceptanceLo > QuantComp.ComponentAcceptanceHi)
							{
								// The two limits are swapped back from the array, not from the
								// locals, so Lo always ends up as the smaller value. This only
								// runs when the array is non-null, because equal defaults of 0.0
								// never reach this branch.
								QuantComp.ComponentAcceptanceLo = TQInfo.ComponentControlArray[Idx, 2];
								QuantComp.ComponentAcceptanceHi = TQInfo.ComponentControlArray[Idx, 0];
							}
							QuantComp.ComponentUseAcceptance = true;
						}
					}

					// Threshold values are in slots 0 and 1
					if (TQInfo.ComponentThresholdArray != null)
					{
						QuantComp.ComponentWarningLo = TQInfo.ComponentThresholdArray[Idx, 0];
						QuantComp.ComponentWarningHi = TQInfo.ComponentThresholdArray[Idx, 1];
					}
					else
					{
						QuantComp.ComponentWarningLo = 0.0;
						QuantComp.ComponentWarningHi = 0.0;
					}
					// Equal warning limits, including the 0.0/0.0 default, disable the warning
					// test no matter what the threshold flag says.
					if (QuantComp.ComponentWarningLo == QuantComp.ComponentWarningHi)
					{
						QuantComp.ComponentUseWarning = false;
					}
					else
					{
						if (TQInfo.TQMiscInfo.bUseThresholdLimits == 0)
						{
							QuantComp.ComponentUseWarning = false;
						}
						else
						{
							// Are they in the correct slots
							if (QuantComp.ComponentWarningLo > QuantComp.ComponentWarningHi)
							{
								// Swapped from the array so that WarningLo is always less than or
								// equal to WarningHi once warnings are in use.
								QuantComp.ComponentWarningLo = TQInfo.ComponentThresholdArray[Idx, 1];
								QuantComp.ComponentWarningHi = TQInfo.ComponentThresholdArray[Idx, 0];
							}
							QuantComp.ComponentUseWarning = true;
						}
					}

					// Reporting options
					QuantComp.ComponentReportType = TQInfo.ReportArray[Idx];
					// Only the first component whose report code is 0 becomes YES; FirstSelected
					// then stays false, so every later code-0 component maps to ON. Reordering
					// components changes which one gets YES.
					if (FirstSelected && TQInfo.ReportArray[Idx] == 0)
					{
                        FirstSelected = false;
                        QuantComp.ComponentReportOption = ReportingTypes.YES; // This should be considered type "YES" despite what the manual says
                    }
					else if (TQInfo.ReportArray[Idx] == 0)
					{
                        QuantComp.ComponentReportOption = ReportingTypes.ON;
                    }
					else if (TQInfo.ReportArray[Idx] == 1)
					{
						QuantComp.ComponentReportOption = ReportingTypes.NO;
					}
					else if (TQInfo.ReportArray[Idx] == 2)
					{
						QuantComp.ComponentReportOption = ReportingTypes.ON;
					}  
					else if (TQInfo.ReportArray[Idx] == 3)
					{
						QuantComp.ComponentReportOption = ReportingTypes.NO;
					}
					else if (TQInfo.ReportArray[Idx] == 4)
					{
						QuantComp.ComponentReportOption = ReportingTypes.ON;
					}
					else if (TQInfo.ReportArray[Idx] == 5)
					{
                        QuantComp.ComponentReportOption = ReportingTypes.NO;
                        // I have no clue what this does and it does not show in the manual!! (Useful for sample file names)
                    }
                    // HPLC II sample file names do not pass the "AlwaysDeclinedInReports" test. Code one additional way to report them
                    else if (TQInfo.ReportArray[Idx] == 11)
                    {
                        QuantComp.ComponentReportOption = ReportingTypes.ON;
                    }
                    else if (TQInfo.ReportArray[Idx] == 12)
                    {
                        QuantComp.ComponentReportOption = ReportingTypes.NO;
                    }
					else if (TQInfo.ReportArray[Idx] == 13)
					{
						// Partial Report for quan only if null match
						QuantComp.ComponentReportOption = ReportingTypes.QUANT_IF_NO_MATCH_YES;
					}
					else if (TQInfo.ReportArray[Idx] == 14)
					{
						// Partial Report for quan only if null match
						QuantComp.ComponentReportOption = ReportingTypes.QUANT_IF_NO_MATCH_NO;
					}
					else
					{
						// Default to not report
						QuantComp.ComponentReportOption = ReportingTypes.NO;
						// An unknown report code still yields a component that is not reported.
						// The index is logged so the caller can show which component was affected.
						Tstr = string.Format(Quant.Properties.Resources.IDS_NoReportOption, Idx);
						ErrorList.Add(Tstr);
					}

					// Report as component or sample fielname
					QuantComp.ComponentReportNameOfComponent = (ReportingOptions.COMPONENT_NAME | ReportingOptions.COMPONENT_UNITS |
																ReportingOptions.COMPONENT_RESULTS |
																ReportingOptions.COMPONENT_PASS_FAIL);

					bool	ApplySlopeAndInt = false;

					// Slope and intercept are taken only for quant type 65 with the flag set and
					// the array present. When they are taken, ApplySlopeAndInt skips the general
					// correction block, so CorrectionArray is then ignored.
					if ((int)TQInfo.TQHeader.wQuantType == 65 &&
						TQInfo.TQMiscInfo.bApplySlopeAndInt != 0 && TQInfo.SlopeInterceptArray != null)
					{
						ApplySlopeAndInt = true;

						QuantComp.CorrectCompUsed = true;
                        // As far as I can tell, TQAnalyst does not use the Slope Intercept in Transfer Standards setup
						QuantComp.CorrectCompPolyOrder = 1;
						QuantComp.CorrectCompZeroTreatment = 0;
						QuantComp.CorrectXAverage = 0.0;
						QuantComp.CorrectionPolyMonotonic = 0;
						QuantComp.CorrectionPolynomial.Clear();
						// The array stores the slope at column 0 and the intercept at column 1
						// (as WriteComponents writes them), and the polynomial is intercept-first.
						QuantComp.CorrectionPolynomial.Add(TQInfo.SlopeInterceptArray[Idx, 1]); // Intercept
						QuantComp.CorrectionPolynomial.Add(TQInfo.SlopeInterceptArray[Idx, 0]); // Slope
					}
                    
					// Correction Options
					if (!ApplySlopeAndInt)
					{
						if (TQInfo.CorrectionArray == null)
						{
							QuantComp.CorrectCompUsed = false;
						}
						else
						{
							// Only the value 1 disables correction; any other nonzero value keeps
							// it enabled.
							if (TQInfo.TQMiscInfo.bIgnoreCompCoeff == 1)
							{
								// Request to ignore correction factor from commands does not work
								QuantComp.CorrectCompUsed = false;
							}
							else
							{
								QuantComp.CorrectCompUsed = true;
							}
						}
					
						// The polynomial order and zero treatment are read per component and are
						// copied even when CorrectCompUsed was set false above.
						if (TQInfo.CorrectionArray != null)
						{
							QuantComp.CorrectCompPolyOrder = TQInfo.FitOrder[Idx];
							QuantComp.CorrectCompZeroTreatment = TQInfo.ThruZero[Idx];
							QuantComp.CorrectXAverage = 0.0;
							QuantComp.CorrectionPolyMonotonic = 0;
							QuantComp.CorrectionPolynomial.Clear();

							// Apparently if all coefficients are 0 then they are inoperative
							// This might be done in HLPCII if on add the slope and intercept are 0 and 1
							bool AllZero = true;
							// This scan must finish before the copy loop below, because the
							// substitution at slot 1 depends on the whole row, not on the
							// coefficients seen so far.
							for (int i = 0; i < TQInfo.CorrectionArray.GetLength(1); i++)
							{
								if (TQInfo.CorrectionArray[Idx, i] != (double)0.0)
								{
									AllZero = false;
									break;
								}
							}

							for (int i = 0; i < TQInfo.CorrectionArray.GetLength(1); i++)
							{
								// When every stored coefficient is zero, slot 1 is forced to 1.0
								// so the polynomial becomes 0 + 1·x instead of collapsing every
								// result to zero. Example: stored {0, 0, 0} becomes {0, 1, 0};
								// stored {0, 0.5} is kept as is.
								if (AllZero && i == 1)
								{ 
									QuantComp.CorrectionPolynomial.Add(1.0);
								}
								else
								{ 
									QuantComp.CorrectionPolynomial.Add(TQInfo.CorrectionArray[Idx, i]);
								}
							}
						}
						else
						{
							// These should be defaults when CorrectCompUsed == false;
							// Defaults are made from the V3 source for TQAnalyst
							QuantComp.CorrectCompPolyOrder = 1;
							QuantComp.CorrectCompZeroTreatment = 0;
							QuantComp.CorrectXAverage = 0.0;
							QuantComp.CorrectionPolyMonotonic = 0;
							QuantComp.CorrectionPolynomial.Clear();
							QuantComp.CorrectionPolynomial.Add(0.0);
							QuantComp.CorrectionPolynomial.Add(1.0);					
						}
					}

					// When no multiplier table is present, the multiplier falls back to 0.0.
					if (TQInfo.DetectionLimitMult != null)
					{
						// This is from the limits button on the regions page of UV Calibration wizard
						QuantComp.ComponentDetectionLevelMult = TQInfo.DetectionLimitMult[Idx, 0];
					}
					else
					{
						QuantComp.ComponentDetectionLevelMult = 0.0;
					}

					// Initialize answers to 0 or NaN
					QuantComp.ComponentAnswerXValue = double.NaN;
					QuantComp.ComponentAnswerResult = 0.0;
					QuantComp.ComponentAnswerResultStr = "";
					QuantComp.ComponentPassFailString = "";

					uvparm.QuantComponents.ComponentList.Add(QuantComp);
				}

				// Calibrating quant types return here, so the similarity-match block below runs
				// only for type 69.
				return;
			}

			// Add one "component" for SimilarityMatch
			if ((int)TQInfo.TQHeader.wQuantType == 69)
			{
				uvparm.QuantComponents.CorrectUsed = 0;

				QuantComponent	QuantComp = new QuantComponent();

				QuantComp.ComponentName = Quant.Properties.Resources.IDS_SimilarityMatch;
				QuantComp.ComponentResultType = QuantComp.ComponentName;
				QuantComp.ComponentResultTypeTranslate = QuantComp.ComponentName;
				QuantComp.ComponentCodedName = QuantComp.ComponentName;
				QuantComp.ComponentUnitName = QuantComp.ComponentName;

				QuantComp.ComponentAutoDecimals = false;
				QuantComp.ComponentDefaultDecimals = uvparm.QuantGeneral.OtherDecimalDigits;
				QuantComp.ComponentDecimals = uvparm.QuantGeneral.OtherDecimalDigits;
				// The format comes from the general other-digits setting because a similarity
				// match has no per-component decimals in the file. Example: 3 digits gives "f3".
				QuantComp.ComponentDecimalFormat = string.Format("f{0}", QuantComp.ComponentDecimals);
				QuantComp.ComponentDegreesOfFreedom = 1;
				
				QuantComp.ComponentUseAcceptance = true;
				// Algorithm 0 passes at or above the threshold, so the upper bound sits just over
				// 100. Any other algorithm passes at or below the threshold, so the lower bound
				// sits just under 0. The 0.001 margin keeps the exact end values inside the range.
				if (uvparm.QuantGeneral.MatchSimilarityAlgorithm == 0)
				{
					QuantComp.ComponentAcceptanceLo = uvparm.QuantGeneral.MatchPassFailThreshold;
					QuantComp.ComponentAcceptanceHi = 100.001;
				}
                else
                {
					QuantComp.ComponentAcceptanceLo = -0.001;
					QuantComp.ComponentAcceptanceHi = uvparm.QuantGeneral.MatchPassFailThreshold;
				}

				QuantComp.ComponentReportOption = ReportingTypes.YES;
				// -1 is outside the 0–14 codes read from ReportArray, which marks this component
				// as not coming from the file.
				QuantComp.ComponentReportType = -1;

				// It should show the unknown in a form viewer
				QuantComp.ComponentReportNameOfComponent = (ReportingOptions.COMPONENT_NAME |
															ReportingOptions.COMPONENT_UNITS |
															ReportingOptions.COMPONENT_RESULTS);

				// Correction Options
				QuantComp.CorrectCompUsed = false;
				// Identity correction 0 + 1·x with correction turned off, matching the defaults
				// used for calibrating methods.
				QuantComp.CorrectCompPolyOrder = 1;
				QuantComp.CorrectCompZeroTreatment = 0;
				QuantComp.CorrectXAverage = 0.0;
				QuantComp.CorrectionPolyMonotonic = 0;
				QuantComp.CorrectionPolynomial.Clear();
				QuantComp.CorrectionPolynomial.Add(0.0);
				QuantComp.CorrectionPolynomial.Add(1.0);

				// Initialize answers to 0 or NaN
				QuantComp.ComponentAnswerXValue = double.NaN;
				QuantComp.ComponentAnswerResult = 0.0;
				QuantComp.ComponentAnswerResultStr = "";
				QuantComp.ComponentPassFailString = "";

				uvparm.QuantComponents.ComponentList.Add(QuantComp);
			}
		}

		/// <summary>
		/// Get the "regions from a TQAnalyst file
		/// </summary>
		/// <param name="QuantParmObject"></param>
		/// <param name="TQInfo"></param>
		/// <param name="ErrorList"></param>
		/// <param name="DoUncalibrate"></param>
		private void GetTQRegion(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList,
															ref bool DoUncalibrate)
		{
			UVQuantParamObject uvparm = QuantParmObject as UVQuantParamObject;  // Convenience copy of QuantParmObject

			string	Tstr;

			if ((int)TQInfo.TQHeader.wQuantType == 29 ||
				(int)TQInfo.TQHeader.wQuantType == 30 ||
				(int)TQInfo.TQHeader.wQuantType == 31 ||
				(int)TQInfo.TQHeader.wQuantType == 65 ||
				(int)TQInfo.TQHeader.wQuantType == 69)
			{
                // wNumPeaks sets the number of rows read from RegionArray and PointsPerRegion, and
                // each row must have at least 13 columns, since indices up to 12 are read.
                for (int Idx = 0; Idx < TQInfo.TQHeader.wNumPeaks; Idx++)
				{
					QuantRegion QuantPk = new QuantRegion();

					// Get the region limits regardless of the unit
					QuantPk.RegionXStart = TQInfo.RegionArray[Idx, 4];
					QuantPk.RegionXEnd = TQInfo.RegionArray[Idx, 6];
					QuantPk.RegBase1Start = TQInfo.RegionArray[Idx, 7];
					QuantPk.RegBase1End = TQInfo.RegionArray[Idx, 9];
					QuantPk.RegBase2Start = TQInfo.RegionArray[Idx, 10];
					QuantPk.RegBase2End = TQInfo.RegionArray[Idx, 12];

					// Baseline parameters
					QuantPk.RegBaseOffset = TQInfo.RegionArray[Idx, 3];
					QuantPk.RegBaseRegion = TQInfo.RegionArray[Idx, 8];

					// Points in region
					QuantPk.RegPointsInRegion = TQInfo.PointsPerRegion[Idx, 0]; // this also goes in Uncalibrated if no curves defined

					// Start getting values that map to settings in the GUI
					if (TQInfo.RegionArray[Idx, 0] == 109.0)
					{
						QuantPk.RegionType = RegionTypes.PEAK;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 111.0)
					{
						QuantPk.RegionType = RegionTypes.FIRST_NEG_DERIV;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 113.0)
					{
						QuantPk.RegionType = RegionTypes.SECOND_NEG_DERIV;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 101.0)
					{
						QuantPk.RegionType = RegionTypes.ALL;
						// The ALL type uses -1.0 as its end so that the stored end column is
						// ignored.
						QuantPk.RegionXEnd = -1.0;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 103.0)
					{
						QuantPk.RegionType = RegionTypes.VALLEY;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 105.0)
					{
						QuantPk.RegionType = RegionTypes.MAXIMA;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 104.0)
					{
						QuantPk.RegionType = RegionTypes.MINIMA;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 107.0)
					{
						QuantPk.RegionType = RegionTypes.NEAREST_PEAK;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 106.0)
					{
						QuantPk.RegionType = RegionTypes.POINT;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 116.0)
					{
						QuantPk.RegionType = RegionTypes.SHOULDER;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 115.0)
					{
						QuantPk.RegionType = RegionTypes.INFLECTION;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 119.0)
					{
						QuantPk.RegionType = RegionTypes.AREA;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 129.0)
					{
						QuantPk.RegionType = RegionTypes.SPS;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 126.0)
					{
						QuantPk.RegionType = RegionTypes.FINDPEAK;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 127.0)
					{
						QuantPk.RegionType = RegionTypes.FINDPEAK;
					}
					else if (TQInfo.RegionArray[Idx, 0] == 118.0)
					{
						QuantPk.RegionType = RegionTypes.DERIVATIVE;
					}
					else
					{
						// Default to the "ALL" type
						QuantPk.RegionType = RegionTypes.ALL;
						// An unknown region type falls back to ALL, logs the region index and sets
						// DoUncalibrate, because the region can no longer be trusted to match the
						// stored calibration.
						Tstr = string.Format(Quant.Properties.Resources.IDS_NoRegionType, Idx);
						ErrorList.Add(Tstr);
						DoUncalibrate = true;
					}

					// Baseline Anchor Point Type
					if (TQInfo.RegionArray[Idx, 1] == 1.0 || TQInfo.RegionArray[Idx, 1] == 11.0)
					{
						// Line ?
						QuantPk.RegBaselineType = BaselineTypes.LINE;
						QuantPk.RegBaselineRange = BaselineRangeTypes.TWO;
						// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
						QuantPk.RegBase1Start = -1.0;
						QuantPk.RegBase1End = -1.0;
						QuantPk.RegBase2Start = -1.0;
						QuantPk.RegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 7.0 || TQInfo.RegionArray[Idx, 1] == 17.0)
					{
						// Vertical ?
						QuantPk.RegBaselineType = BaselineTypes.VERTICAL;
						QuantPk.RegBaselineRange = BaselineRangeTypes.TWO;
						// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
						QuantPk.RegBase1Start = -1.0;
						QuantPk.RegBase1End = -1.0;
						QuantPk.RegBase2Start = -1.0;
						QuantPk.RegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 0.0 || TQInfo.RegionArray[Idx, 1] == 10.0)
					{
						// Tangent ?
						QuantPk.RegBaselineType = BaselineTypes.TANGENT;
						QuantPk.RegBaselineRange = BaselineRangeTypes.TWO;
						// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
						QuantPk.RegBase1Start = -1.0;
						QuantPk.RegBase1End = -1.0;
						QuantPk.RegBase2Start = -1.0;
						QuantPk.RegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 6.0 || TQInfo.RegionArray[Idx, 1] == 16.0)
					{
						// No baseline
						QuantPk.RegBaselineType = BaselineTypes.NONE;
						QuantPk.RegBaselineRange = BaselineRangeTypes.TWO;
						// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
						QuantPk.RegBase1Start = -1.0;
						QuantPk.RegBase1End = -1.0;
						QuantPk.RegBase2Start = -1.0;
						QuantPk.RegBase2End = -1.0;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 2.0)
					{
						// Multipoint
						if (TQInfo.RegionArray[Idx, 2] == 1.0)
						{
							// Tangent low
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_LOW;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[Idx, 2] == 2.0)
						{
							// Tangent high
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_HIGH;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						else
						{
							QuantPk.RegBaselineType = BaselineTypes.NONE;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1Start = -1.0;
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						QuantPk.RegBaselineRange = BaselineRangeTypes.TWO;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 3.0)
					{
						// Multipoint
						if (TQInfo.RegionArray[Idx, 2] == 1.0)
						{
							// Tangent low
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_LOW;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[Idx, 2] == 2.0)
						{
							// Tangent high
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_HIGH;
						}
						else
						{
							QuantPk.RegBaselineType = BaselineTypes.NONE;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1Start = -1.0;
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						QuantPk.RegBaselineRange = BaselineRangeTypes.THREE;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 4.0)
					{
						// Multipoint
						if (TQInfo.RegionArray[Idx, 2] == 1.0)
						{
							// Tangent low
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_LOW;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[Idx, 2] == 2.0)
						{
							// Tangent high
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_HIGH;
						}
						else
						{
							QuantPk.RegBaselineType = BaselineTypes.NONE;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1Start = -1.0;
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						QuantPk.RegBaselineRange = BaselineRangeTypes.FOUR;
					}
					else if (TQInfo.RegionArray[Idx, 1] == 5.0)
					{
						// Multipoint
						if (TQInfo.RegionArray[Idx, 2] == 1.0)
						{
							// Tangent low
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_LOW;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[Idx, 2] == 2.0)
						{
							// Tangent high
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_HIGH;
						}
						else
						{
							QuantPk.RegBaselineType = BaselineTypes.NONE;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1Start = -1.0;
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
                        QuantPk.RegBaselineRange = BaselineRangeTypes.FIVE;
					}
					else if (TQInfo.RegionArray[Idx, 1] >= 13.0 && TQInfo.RegionArray[Idx, 1] <= 18.0)
					{
						// Multipoint
						if (TQInfo.RegionArray[Idx, 2] == 1.0)
						{
							// Tangent low
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_LOW;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}
						else if (TQInfo.RegionArray[Idx, 2] == 2.0)
						{
							// Tangent high
							QuantPk.RegBaselineType = BaselineTypes.TANGENT_HIGH;
						}
						else
						{
							QuantPk.RegBaselineType = BaselineTypes.NONE;
							// GUI always sets limits regardless of whether the checkbox is checked and they override limits?
							QuantPk.RegBase1Start = -1.0;
							QuantPk.RegBase1End = -1.0;
							QuantPk.RegBase2Start = -1.0;
							QuantPk.RegBase2End = -1.0;
						}

						if (TQInfo.RegionArray[Idx, 1] == 13.0)
						{
							QuantPk.RegBaselineRange = BaselineRangeTypes.MULTI_10;
						}
						else if (TQInfo.RegionArray[Idx, 1] == 14.0)
						{
							QuantPk.RegBaselineRange = BaselineRangeTypes.MULTI_20;
						}
						else if (TQInfo.RegionArray[Idx, 1] == 15.0)
						{
							QuantPk.RegBaselineRange = BaselineRangeTypes.MULTI_50;
						}
						else if (TQInfo.RegionArray[Idx, 1] == 16.0)
						{
							QuantPk.RegBaselineRange = BaselineRangeTypes.MULTI_100;
						}
						else if (TQInfo.RegionArray[Idx, 1] == 17.0)
						{
							QuantPk.RegBaselineRange = BaselineRangeTypes.MULTI_250;
						}
						else if (TQInfo.RegionArray[Idx, 1] == 18.0)
						{
							QuantPk.RegBaselineRange = BaselineRangeTypes.MULTI_500;
						}
                    }

					// This indicates the usage of each region for each component and tells if a component used the region
					for (int j = 0; j < TQInfo.TQHeader.wNumComponents; j++)
					{
						if (TQInfo.CompInRegionArray != null)
						{
							QuantPk.RegionUsed.Add(TQInfo.CompInRegionArray[Idx, j]);
						}
						else
						{
							QuantPk.RegionUsed.Add(1);
						}
					}

					// Regions are appended in file order, so a region's index matches its column
					// in CompInRegionArray.
					uvparm.QuantRegions.RegionList.Add(QuantPk);
				}
			}
		} // End of GetTQRegion
		#endregion Class methods
	}
}
