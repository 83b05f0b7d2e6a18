/*
 * Converts a UV quant parameter object into the flat arrays, header counts and flag bytes carried
 * by a TQSupport instance for TQAnalyst methods. Each of the three methods casts its
 * IQuantParameters argument to UVQuantParamObject and checks TQMethodType against a fixed set of
 * numeric mode values. For any other mode it changes nothing. PutTQComponent and PutTQRegion serve
 * modes 29, 30, 31 and 65, and PutTQRegion also takes mode 69; PutTQMeasurement serves only mode
 * 68 and fills both component-style arrays and a region array from one measurement list. All three
 * build their arrays locally, assign them to the TQMethodSupport passed by ref, and set flags in
 * its TQMiscInfo and counts in its TQHeader. The shared acceptance, threshold and slope flags are
 * raised only while handling index 0 and can only be cleared by later entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuantInterfaces;
using QuantFileFormat;

using DataFileIO;

namespace Quant
{
    ///=================================================
    ///
    /// <summary>   TQAnalystMethod Support Object  </summary>
    ///
    ///  For handling TQAnalyst Methods
    ///=================================================
    public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
    {
        /// <summary>
        /// Fills the per-component arrays of TQMethodSupport, one row per entry of
        /// QuantComponents.ComponentList, for modes 29, 30, 31 and 65. It also sets
        /// bIgnoreCompCoeff, bUseAcceptanceLimits, bUseThresholdLimits and bApplySlopeAndInt in
        /// TQMiscInfo and wNumComponents in TQHeader. ComponentList must hold at least
        /// NumberComponents entries, because every index below that count is read.
        /// </summary>
        private void PutTQComponent( IQuantParameters QuantParmObject, ref TQSupport TQMethodSupport, ref List<string> ErrorList)
        {
            UVQuantParamObject TQParameters;

            /// Check if it is a IQuantParameterObject.
            TQParameters = QuantParmObject as UVQuantParamObject;
            // The result of the as-cast is dereferenced directly, so QuantParmObject must be a
            // UVQuantParamObject; any other type yields null and a NullReferenceException on this
            // line.
            ushort lQuantMode = (ushort)TQParameters.QuantGeneral.TQMethodType;
            // Only these four mode values produce component data. Mode 69, which PutTQRegion
            // accepts, and mode 68, which PutTQMeasurement handles, leave the component arrays
            // untouched here.
            if (lQuantMode == 29 || lQuantMode == 30 || lQuantMode == 31 || lQuantMode == 65)
            {
                // Every array below is sized by NumberComponents, so row i always corresponds to
                // ComponentList[i]. A count of zero yields empty arrays and a wNumComponents of 0.
                int NumberComponents = TQParameters.QuantComponents.NumberComponents;
                List<string> ComponentNames = new List<string>();
                List<string> ComponentUnit = new List<string>();
                // In these single-column int arrays, column 0 is the only column ever written.
                int[,] CompDecimalDigits = new int[NumberComponents, 1];
                int[,] CompDegreesOfFreedom = new int[NumberComponents, 1];
                // Acceptance limits per component. Once the pair below is put in order, columns 0
                // and 1 both get the lower limit and column 2 gets the upper limit.
                double[,] CompRepCompound = new double[NumberComponents, 3];
                // Warning thresholds per component, ordered so that column 0 holds the smaller
                // value and column 1 the larger.
                double[,] CompRepThres = new double[NumberComponents, 2];
                // Report codes start at 0, so a ReportingTypes value that none of the branches
                // below matches is written out as 0.
                int[] ReportOption = new int[NumberComponents];
                // Filled only in mode 65, from the first two correction coefficients: column 0
                // receives coefficient 1 and column 1 receives coefficient 0. In other modes every
                // row stays 0, 0.
                double[,] SlopeIntercept = new double[NumberComponents, 2];
                // Filled only outside mode 65. In mode 65 this array, FitOrder, ThruZero and
                // CorrectionArray all stay at zero for every component.
                double[,] DetectionLimitMult = new double[NumberComponents, 1];
                int[] CorrectFitOrder = new int[NumberComponents];
                int[] CorrectZeroAndS0 = new int[NumberComponents];
                // Seven coefficient slots per component. A component whose CorrectionPolynomial
                // list holds more than seven entries would throw IndexOutOfRangeException in the
                // copy loop below, since j runs up to the list's Count.
                double[,] CorrectionPolynomial = new double[NumberComponents, 7];    /* corretion polynomial, MEOA 2 0 1 S0 offset vertZero S0zero Zero*/

                /* Component names */
                TQMethodSupport.TQMiscInfo.bIgnoreCompCoeff = 1;
                // bIgnoreCompCoeff was just set to 1, and this scan clears it to 0 as soon as any
                // component has CorrectCompUsed. The break stops at the first such component
                // because one is enough. With no components, or none using correction, the flag
                // stays 1.
                for (ushort i = 0; i < NumberComponents; i++)
                {
                    if (TQParameters.QuantComponents.ComponentList[i].CorrectCompUsed)
                    {
                        TQMethodSupport.TQMiscInfo.bIgnoreCompCoeff = 0;
                        break;
                    }
                }

                // Main pass over row i. It copies names, units, decimals and degrees of freedom
                // straight across, puts the limit pairs in order and maps the report option. It
                // then fills either slope/intercept data (mode 65) or detection and correction
                // data (other modes).
                for (ushort i = 0; i < NumberComponents; i++)
                {
                    ComponentNames.Add(TQParameters.QuantComponents.ComponentList[i].ComponentName);
                    ComponentUnit.Add(TQParameters.QuantComponents.ComponentList[i].ComponentUnitName);
                    CompDecimalDigits[i, 0] = TQParameters.QuantComponents.ComponentList[i].ComponentDecimals;
                    CompDegreesOfFreedom[i, 0] = TQParameters.QuantComponents.ComponentList[i].ComponentDegreesOfFreedom;

                    // Lo and Hi are swapped when they were entered in reverse. Example: Lo 5, Hi 2
                    // fails the test, so the else branch writes 2, 2, 5. Equal limits such as 3
                    // and 3 also take the else branch and give 3, 3, 3, which the flag check below
                    // then treats as unusable.
                    if (TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceLo < TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceHi)
                    {
                        CompRepCompound[i, 0] = TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceLo;
                        CompRepCompound[i, 1] = TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceLo;
                        CompRepCompound[i, 2] = TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceHi;
                    }
                    else
                    {
                        CompRepCompound[i, 0] = TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceHi;
                        CompRepCompound[i, 1] = TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceHi;
                        CompRepCompound[i, 2] = TQParameters.QuantComponents.ComponentList[i].ComponentAcceptanceLo;
                    }

                    // Acceptance flag rule: it is raised to 1 only while handling component 0, and
                    // any component that does not use acceptance or whose ordered limits are equal
                    // clears it. After the loop it is 1 only if every component passes both
                    // checks; with zero components it keeps its prior value. Example: components 0
                    // and 1 pass and component 2 has limits 4 and 4, so the flag ends at 0.
                    if (!TQParameters.QuantComponents.ComponentList[i].ComponentUseAcceptance)
                    {
                        TQMethodSupport.TQMiscInfo.bUseAcceptanceLimits = 0; /* Set value to false if any components do not use acceptance */
                    }
                    else if (CompRepCompound[i, 0] == CompRepCompound[i, 2])
                    {
                        TQMethodSupport.TQMiscInfo.bUseAcceptanceLimits = 0; /* Set value to false if any upper limit equals the lower limit*/
                    }
                    else if (i == 0)
                    {
                        TQMethodSupport.TQMiscInfo.bUseAcceptanceLimits = 1; /* else, keep it true!*/
                    }

                    // Same ordering as the acceptance pair, but into two columns. Example: warning
                    // Lo 9, Hi 1 gives column 0 = 1 and column 1 = 9.
                    if (TQParameters.QuantComponents.ComponentList[i].ComponentWarningLo < TQParameters.QuantComponents.ComponentList[i].ComponentWarningHi)
                    {
                        CompRepThres[i, 0] = TQParameters.QuantComponents.ComponentList[i].ComponentWarningLo;
                        CompRepThres[i, 1] = TQParameters.QuantComponents.ComponentList[i].ComponentWarningHi;
                    }
                    else
                    {
                        CompRepThres[i, 0] = TQParameters.QuantComponents.ComponentList[i].ComponentWarningHi;
                        CompRepThres[i, 1] = TQParameters.QuantComponents.ComponentList[i].ComponentWarningLo;
                    }

                    // The threshold flag follows the same index-0 rule as the acceptance flag. It
                    // is set to 1 only at component 0 and cleared by any component that does not
                    // use warnings or whose two thresholds are equal.
                    if (!TQParameters.QuantComponents.ComponentList[i].ComponentUseWarning)
                    {
                        TQMethodSupport.TQMiscInfo.bUseThresholdLimits = 0; /* Set value to false if any components do not use Threshold */
                    }
                    else if (CompRepThres[i, 0] == CompRepThres[i, 1])
                    {
                        TQMethodSupport.TQMiscInfo.bUseThresholdLimits = 0; /* Set value to false if any upper limit equals the lower limit*/
                    }
                    else if (i == 0)
                    {
                        TQMethodSupport.TQMiscInfo.bUseThresholdLimits = 1; /* else, keep it true!*/
                    }


                    // Maps ReportingTypes to the numeric report code: Never and NoAutoCalc both
                    // become 0, Always becomes 1, Indefinite becomes 13 and NoAutoCalcIndefinite
                    // becomes 14.
                    if (TQParameters.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.Never)
                    {
                        ReportOption[i] = 0;
                    }
                    else if (TQParameters.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.NoAutoCalc)
                    {
                        ReportOption[i] = 0;
                    }
                    else if (TQParameters.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.Always)
                    {
                        ReportOption[i] = 1;
                    }
                    else if (TQParameters.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.NoAutoCalc)
                    {
                        ReportOption[i] = 2;
                    }

                    else if (TQParameters.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.Indefinite)
                    {
                        ReportOption[i] = 13;
                    }
                    else if (TQParameters.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.NoAutoCalcIndefinite)
                    {
                        ReportOption[i] = 14;
                    }

                    // Mode 65 carries a straight-line correction per component. Every other
                    // accepted mode carries a detection-limit multiplier and a polynomial
                    // correction instead, so each row fills only one of the two groups of arrays.
                    if (lQuantMode == 65)
                    {
                        TQMethodSupport.TQMiscInfo.bApplySlopeAndInt = 1;
                        // Correction coefficient 1 is stored as the slope and coefficient 0 as the
                        // intercept. The list must therefore hold at least two entries in mode 65.
                        SlopeIntercept[i, 0] = TQParameters.QuantComponents.ComponentList[i].CorrectionPolynomial[1];
                        SlopeIntercept[i, 1] = TQParameters.QuantComponents.ComponentList[i].CorrectionPolynomial[0];

                        // A slope of exactly 1.0 with an intercept of exactly 0.0 is the identity
                        // line, and that pair sets the flag to 0; any other pair sets it to 1.
                        // Example: slope 1.0 with intercept 0.5 gives 1. The comparison is exact,
                        // so a slope of 0.9999999 counts as a real slope.
                        if (SlopeIntercept[i, 0] == 1.0 && SlopeIntercept[i, 1] == 0.0)
                        {
                            TQMethodSupport.TQMiscInfo.bApplySlopeAndInt = 0;
                        }
                        else
                        {
                            TQMethodSupport.TQMiscInfo.bApplySlopeAndInt = 1;
                        }
                    }
                    else
                    {
                        // The multiplier is copied for every component outside mode 65, whether or
                        // not CorrectCompUsed is set.
                        DetectionLimitMult[i, 0]                            = TQParameters.QuantComponents.ComponentList[i].ComponentDetectionLevelMult;

                        // Components with CorrectCompUsed copy their own fit order, zero treatment
                        // and coefficients. The others get the fixed defaults in the else branch.
                        if (TQParameters.QuantComponents.ComponentList[i].CorrectCompUsed)
                        {
                            CorrectFitOrder[i] = TQParameters.QuantComponents.ComponentList[i].CorrectCompPolyOrder;
                            CorrectZeroAndS0[i] = TQParameters.QuantComponents.ComponentList[i].CorrectCompZeroTreatment;
                            // Copies as many coefficients as the list holds. Columns past the end
                            // of a shorter list keep their initial 0.
                            for (int j = 0; j < TQParameters.QuantComponents.ComponentList[i].CorrectionPolynomial.Count; j++)
                            {
                                CorrectionPolynomial[i, j] = TQParameters.QuantComponents.ComponentList[i].CorrectionPolynomial[j];
                            }
                        }
                        else
                        {
                            /* No component-specific concentration correction? */
                            CorrectFitOrder[i] = 2;
                            // Together with fit order 2 above, the default correction is zero
                            // treatment 0 with coefficients 0, 1, 0, 0, 0, 0, 0. Coefficient 0
                            // equal to 0 and coefficient 1 equal to 1 is the same pair that mode
                            // 65 reads as intercept 0 and slope 1, the identity line.
                            CorrectZeroAndS0[i] = 0x0000;
                            CorrectionPolynomial[i, 0] = 0.0;
                            CorrectionPolynomial[i, 1] = 1.0;
                            CorrectionPolynomial[i, 2] = 0.0;
                            CorrectionPolynomial[i, 3] = 0.0;
                            CorrectionPolynomial[i, 4] = 0.0;
                            CorrectionPolynomial[i, 5] = 0.0;
                            CorrectionPolynomial[i, 6] = 0.0;
                        }


                    }

                }

                // The locally built arrays replace whatever TQMethodSupport held before. They are
                // assigned, not merged, so rows from an earlier call are discarded.
                TQMethodSupport.ComponentNames = ComponentNames;
                TQMethodSupport.ComponentUnit = ComponentUnit;
                TQMethodSupport.ComponentDecimalDigits = CompDecimalDigits;
                TQMethodSupport.ComponentDegreesOfFreedom = CompDegreesOfFreedom;
                TQMethodSupport.ComponentControlArray = CompRepCompound;
                TQMethodSupport.ComponentThresholdArray = CompRepThres;
                TQMethodSupport.ReportArray = ReportOption;
                TQMethodSupport.SlopeInterceptArray = SlopeIntercept;
                TQMethodSupport.DetectionLimitMult = DetectionLimitMult;
                TQMethodSupport.FitOrder = CorrectFitOrder;
                TQMethodSupport.ThruZero = CorrectZeroAndS0;
                TQMethodSupport.CorrectionArray = CorrectionPolynomial;

                // The header count comes from the name list, which gains one entry per loop pass,
                // so it equals NumberComponents.
                TQMethodSupport.TQHeader.wNumComponents             = (ushort) ComponentNames.Count;
            }
        }

        /// ---------------------------------------------------------
        ///
        /// <summary> Fill the TQMethodSupport of Regions from UVQuantPointer. </summary>
        ///
        /// ---------------------------------------------------------
        private void PutTQRegion( IQuantParameters QuantParmObject,ref TQSupport TQMethodSupport,ref List<string> ErrorList )
        {
            // For modes 29, 30, 31, 65 and 69, builds one RegionArray row, one PointsPerRegion
            // entry and one CompInRegionArray row per region, then sets wNumPeaks. Any other mode
            // returns without changes.
            UVQuantParamObject TQParameters;

            /// Check if it is a IQuantParameterObject.
            TQParameters                                               = QuantParmObject as UVQuantParamObject;

            // As in PutTQComponent, the as-cast result is used without a null check, so a
            // QuantParmObject of another type throws here.
            ushort lQuantMode                                          = (ushort)TQParameters.QuantGeneral.TQMethodType;
            // PutTQComponent does not accept mode 69, but this method does. In mode 69 every
            // component is marked as used in every region further down.
            if (lQuantMode == 29 || lQuantMode == 30 || lQuantMode == 31 || lQuantMode == 65 || lQuantMode == 69)
            {
                // RegionList must hold NumberPeakRegions entries. Outside mode 69, each region's
                // RegionUsed list must also hold at least NumberComponents entries.
                int NumberPeakRegions                                  = TQParameters.QuantRegions.NumberRegions;
                int NumberComponents                                   = TQParameters.QuantComponents.NumberComponents;
                // Column layout as written below: 0 region type code, 1 and 2 baseline codes, 3
                // base offset, 4 x start, 6 x end, 7 first base start, 8 base region, 9 first base
                // end, 10 second base start, 11 always 0 here, 12 second base end. Column 5 is
                // never assigned and stays 0.
                double[,] RegionPointer                                = new double[NumberPeakRegions, 13];
                // One point count per region, in column 0.
                int[,] PointsPerRegion                                 = new int[NumberPeakRegions, 1];
                // Rows are regions and columns are components; each cell records whether that
                // component uses that region.
                int[,] CompInRegionArray                               = new int[NumberPeakRegions, NumberComponents];


                // RegionCounter indexes RegionList and the rows of all three arrays. It is
                // advanced at the end of each pass, so the loop runs exactly NumberPeakRegions
                // times, and not at all for zero regions.
                int RegionCounter                                      = 0;
                /*----------------------------------------*/
                /*                                        */
                /* Loop for putting Regional QuantMethod  */
                /*                                        */
                /*----------------------------------------*/
                while (RegionCounter < NumberPeakRegions)
                {

                    RegionPointer[RegionCounter, 4]                  = TQParameters.QuantRegions.RegionList[RegionCounter].RegionXStart;
                    RegionPointer[RegionCounter, 6]                  = TQParameters.QuantRegions.RegionList[RegionCounter].RegionXEnd;
                    RegionPointer[RegionCounter, 7]                  = TQParameters.QuantRegions.RegionList[RegionCounter].RegBase1Start;
                    RegionPointer[RegionCounter, 9]                  = TQParameters.QuantRegions.RegionList[RegionCounter].RegBase1End;
                    RegionPointer[RegionCounter, 10]                 = TQParameters.QuantRegions.RegionList[RegionCounter].RegBase2Start;
                    RegionPointer[RegionCounter, 12]                 = TQParameters.QuantRegions.RegionList[RegionCounter].RegBase2End;
                    RegionPointer[RegionCounter, 3]                  = TQParameters.QuantRegions.RegionList[RegionCounter].RegBaseOffset;
                    // Column 8 holds the base region and is negated just below when RegUseAllEigen
                    // is positive, so the sign of this column carries that setting. Example: base
                    // region 3 with RegUseAllEigen 1 is stored as -3.
                    RegionPointer[RegionCounter, 8]                  = TQParameters.QuantRegions.RegionList[RegionCounter].RegBaseRegion;

                    if (TQParameters.QuantRegions.RegionList[RegionCounter].RegUseAllEigen > 0)
                    {
                        RegionPointer[RegionCounter, 8]              = -RegionPointer[RegionCounter, 8];
                    }
                    PointsPerRegion[RegionCounter, 0]             = TQParameters.QuantRegions.RegionList[RegionCounter].RegPointsInRegion;

                    /* Set Filter type for regions */
                    if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.MinToLast)
                    {
                        // Each RegionTypes value maps to a fixed numeric code in column 0. A type
                        // that none of these branches matches leaves the code at 0.
                        RegionPointer[RegionCounter, 0] = 109;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.MinToMax)
                    {
                        RegionPointer[RegionCounter, 0] = 111;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.MaxToLast)
                    {
                        RegionPointer[RegionCounter, 0] = 113;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.FirstToMax)
                    {
                        RegionPointer[RegionCounter, 0] = 101;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.Height)
                    {
                        RegionPointer[RegionCounter, 0] = 103;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.AreaU)
                    {
                        RegionPointer[RegionCounter, 0] = 104;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.AreaW)
                    {
                        RegionPointer[RegionCounter, 0] = 105;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.Abs)
                    {
                        RegionPointer[RegionCounter, 0] = 106;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.Difference)
                    {
                        RegionPointer[RegionCounter, 0] = 107;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.HeightMin)
                    {
                        RegionPointer[RegionCounter, 0] = 115;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.HeightBase)
                    {
                        RegionPointer[RegionCounter, 0] = 116;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.PeakMid)
                    {
                        RegionPointer[RegionCounter, 0] = 119;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.AreaTotal)
                    {
                        RegionPointer[RegionCounter, 0] = 129;
                        // For AreaTotal, FindMax and Ratio, the explicit 0 in column 11 matches
                        // the array's initial value. PutTQMeasurement writes a minimum threshold
                        // into the same column for those types.
                        RegionPointer[RegionCounter, 11] = 0.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.FindMax)
                    {
                        RegionPointer[RegionCounter, 0] = 126;
                        RegionPointer[RegionCounter, 11] = 0.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.RatioAreaU)
                    {
                        RegionPointer[RegionCounter, 0] = 124;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegionType == RegionTypes.Ratio)
                    {
                        RegionPointer[RegionCounter, 0] = 118;
                        RegionPointer[RegionCounter, 11] = 0.0F;
                    }


                    /* Set Baseline Type variables0 */
                    if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineType == BaselineTypes.ForwardMean)
                    {
                        // The four plain baseline types set column 1 to a fixed code (ForwardMean
                        // 1, RandMean 7, MultiLine 0, Forward 6) and column 2 to 0.
                        RegionPointer[RegionCounter, 1] = 1.0F;
                        RegionPointer[RegionCounter, 2] = 0.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineType == BaselineTypes.RandMean)
                    {
                        RegionPointer[RegionCounter, 1] = 7.0F;
                        RegionPointer[RegionCounter, 2] = 0.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineType == BaselineTypes.MultiLine)
                    {
                        RegionPointer[RegionCounter, 1] = 0.0F;
                        RegionPointer[RegionCounter, 2] = 0.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineType == BaselineTypes.Forward)
                    {
                        RegionPointer[RegionCounter, 1] = 6.0F;
                        RegionPointer[RegionCounter, 2] = 0.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineType == BaselineTypes.None)
                    {
                        // For None and BLMultiLine, column 1 comes from RegBaselineRange instead,
                        // and column 2 records which of the two it was: 1 for None, 2 for
                        // BLMultiLine. Example: None with BLMin gives 16 and 1, while BLMultiLine
                        // with BLMin gives 16 and 2.
                        if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.ForwardStart)
                        {
                            RegionPointer[RegionCounter, 1] = 2.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.ForwardEnd)
                        {
                            RegionPointer[RegionCounter, 1] = 3.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.ForwardMax)
                        {
                            RegionPointer[RegionCounter, 1] = 4.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.RandStart)
                        {
                            RegionPointer[RegionCounter, 1] = 5.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMeanStart)
                        {
                            RegionPointer[RegionCounter, 1] = 13.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMeanEnd)
                        {
                            RegionPointer[RegionCounter, 1] = 14.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMeanMax)
                        {
                            RegionPointer[RegionCounter, 1] = 15.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMin)
                        {
                            RegionPointer[RegionCounter, 1] = 16.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMax)
                        {
                            RegionPointer[RegionCounter, 1] = 17.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLAny)
                        {
                            RegionPointer[RegionCounter, 1] = 18.0F;
                        }
                        // Set even when no range branch matched, in which case column 1 stays 0.
                        RegionPointer[RegionCounter, 2] = 1.0F;
                    }
                    else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineType == BaselineTypes.BLMultiLine)
                    {
                        // Uses the same range-to-code table as the None branch above; only the
                        // column 2 value differs.
                        if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.ForwardStart)
                        {
                            RegionPointer[RegionCounter, 1] = 2.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.ForwardEnd)
                        {
                            RegionPointer[RegionCounter, 1] = 3.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.ForwardMax)
                        {
                            RegionPointer[RegionCounter, 1] = 4.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.RandStart)
                        {
                            RegionPointer[RegionCounter, 1] = 5.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMeanStart)
                        {
                            RegionPointer[RegionCounter, 1] = 13.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMeanEnd)
                        {
                            RegionPointer[RegionCounter, 1] = 14.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMeanMax)
                        {
                            RegionPointer[RegionCounter, 1] = 15.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMin)
                        {
                            RegionPointer[RegionCounter, 1] = 16.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLMax)
                        {
                            RegionPointer[RegionCounter, 1] = 17.0F;
                        }
                        else if (TQParameters.QuantRegions.RegionList[RegionCounter].RegBaselineRange == BaselineRangeTypes.BLAny)
                        {
                            RegionPointer[RegionCounter, 1] = 18.0F;
                        }
                        RegionPointer[RegionCounter, 2] = 2.0F;
                    } // end of baseline

                    // In mode 69 every component is marked 1 in every region, and RegionUsed is
                    // not read.
                    if (lQuantMode == 69)
                    {
                        for (int RegionInCompCounter = 0; RegionInCompCounter < NumberComponents; RegionInCompCounter++)
                        {
                            CompInRegionArray[RegionCounter, RegionInCompCounter] = 1;
                        }

                    } else
                    {
                        // In the other modes, each cell copies the region's RegionUsed entry for
                        // that component index.
                        for (int RegionInCompCounter = 0; RegionInCompCounter < NumberComponents; RegionInCompCounter++)
                        {
                            CompInRegionArray[RegionCounter, RegionInCompCounter] = TQParameters.QuantRegions.RegionList[RegionCounter].RegionUsed[RegionInCompCounter];
                        }
                    }

                    RegionCounter                                   ++;
                } // end of while loop

                // These three arrays replace any earlier ones. In mode 68, PutTQMeasurement also
                // assigns RegionArray but never PointsPerRegion or CompInRegionArray.
                TQMethodSupport.RegionArray                         = RegionPointer;
                TQMethodSupport.PointsPerRegion                     = PointsPerRegion;
                TQMethodSupport.CompInRegionArray                   = CompInRegionArray;

                // The header peak count equals the number of regions processed.
                TQMethodSupport.TQHeader.wNumPeaks                  = (ushort)NumberPeakRegions;

            }
        }



        /// ---------------------------------------------------------
        ///
        /// <summary> Fill the TQMethodSupport of Measurements from UVQuantPointer. </summary>
        ///
        /// ---------------------------------------------------------
        private void PutTQMeasurement(IQuantParameters QuantParmObject, ref TQSupport TQMethodSupport, ref List<string> ErrorList)
        {
            // Only in mode 68, fills both the component-style arrays and RegionArray from
            // QuantMeasurements, treating each measurement as one component with one region of its
            // own.
            UVQuantParamObject TQParameters;

            /// Check if it is a IQuantParameterObject.
            TQParameters = QuantParmObject as UVQuantParamObject;

            // Mode 68 is handled only here. The two TQMiscInfo words below are set even when the
            // measurement list is empty.
            if ((ushort)TQParameters.QuantGeneral.TQMethodType == (ushort)68)
            {

                // Both settings are cast straight to ushort and stored without range checks.
                TQMethodSupport.TQMiscInfo.wMOSpecialSpectrumFormat  = (ushort)TQParameters.QuantMeasurements.SpecialFormat;
                TQMethodSupport.TQMiscInfo.wCorrectFromReference = (ushort)TQParameters.QuantMeasurements.CorrectFromReference;
                // The count is read from the list itself, whereas PutTQComponent and PutTQRegion
                // use the stored NumberComponents and NumberRegions values.
                int NumberMeasures = TQParameters.QuantMeasurements.MeasurementList.Count;
                // With no measurements, only the two words above change; component names, arrays
                // and header counts keep what they held before.
                if (NumberMeasures > 0)
                {
                    // These arrays mirror those of PutTQComponent but leave out degrees of
                    // freedom, detection-limit multipliers and correction polynomials. Those
                    // fields on TQMethodSupport are not assigned by this method.
                    List<string> ComponentNames = new List<string>();
                    List<string> ComponentUnit = new List<string>();
                    int[,] CompDecimalDigits = new int[NumberMeasures, 1];
                    double[,] CompRepCompound = new double[NumberMeasures, 3];
                    double[,] CompRepThres = new double[NumberMeasures, 2];
                    int[] ReportOption = new int[NumberMeasures];
                    double[,] SlopeIntercept = new double[NumberMeasures, 2];
                    // Uses the same 13-column layout as PutTQRegion, except that column 8 is never
                    // written and column 11 takes MeasMinThreshold for some types.
                    double[,] RegionPointer = new double[NumberMeasures, 13];

                    // Row i of every array belongs to MeasurementList[i].
                    for (int i = 0; i < NumberMeasures; i++)
                    {
                        ComponentNames.Add(TQParameters.QuantMeasurements.MeasurementList[i].MeasName);
                        ComponentUnit.Add(TQParameters.QuantMeasurements.MeasurementList[i].MeasUnitName);
                        CompDecimalDigits[i, 0] = TQParameters.QuantMeasurements.MeasurementList[i].MeasDecimals;

                        /* Warning and Control and decimal digits on component report */
                        CompRepCompound[i, 0]             = TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceLo;
                        // Columns 0 and 1 receive the lower limit and column 2 the upper limit as
                        // entered, before any swap.
                        CompRepCompound[i, 1]             = TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceLo;
                        CompRepCompound[i, 2]             = TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceHi;

                        // The checks run in a different order from PutTQComponent. Equal limits or
                        // unused acceptance clear the flag first, and only a measurement that
                        // passes both has reversed limits swapped. Example: Lo 8, Hi 4 with
                        // acceptance used gives 4, 4, 8; with acceptance unused, the row stays 8,
                        // 8, 4.
                        if (TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceLo == TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceHi)
                        {
                            TQMethodSupport.TQMiscInfo.bUseAcceptanceLimits = 0; /* Set value to false if any lower limit equals the upper limit*/
                        }
                        else if (!TQParameters.QuantMeasurements.MeasurementList[i].MeasUseAcceptance)
                        {
                            TQMethodSupport.TQMiscInfo.bUseAcceptanceLimits = 0; /* Set value to false if any components do not use acceptance */
                        }
                        else
                        {
                            /* check the order and fix it*/
                            if (CompRepCompound[i, 0] > CompRepCompound[i, 2])
                            {
                                // Reversed limits are rewritten in ascending order, with the lower
                                // value in both columns 0 and 1.
                                CompRepCompound[i, 0] = TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceHi;
                                CompRepCompound[i, 1] = TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceHi;
                                CompRepCompound[i, 2] = TQParameters.QuantMeasurements.MeasurementList[i].MeasAcceptanceLo;
                            }
                            // As with components, the flag is raised only at index 0 and lowered
                            // by any failing measurement after it. It ends at 1 only when every
                            // measurement passes.
                            if (i == 0) TQMethodSupport.TQMiscInfo.bUseAcceptanceLimits = 1;
                        }


                        // Thresholds are copied as entered and are swapped below only when the
                        // measurement uses warnings and the two values differ. Example: warnings 6
                        // and 2 with warnings used become 2 and 6; with warnings unused they stay
                        // 6 and 2.
                        CompRepThres[i, 0] = TQParameters.QuantMeasurements.MeasurementList[i].MeasWarningLo;
                        CompRepThres[i, 1] = TQParameters.QuantMeasurements.MeasurementList[i].MeasWarningHi;

                        if (TQParameters.QuantMeasurements.MeasurementList[i].MeasWarningLo == TQParameters.QuantMeasurements.MeasurementList[i].MeasWarningHi)
                        {
                            TQMethodSupport.TQMiscInfo.bUseThresholdLimits = 0; /* Set value to false if any lower limit equals the upper limit*/
                        }
                        else if (!TQParameters.QuantMeasurements.MeasurementList[i].MeasUseWarning)
                        {
                            TQMethodSupport.TQMiscInfo.bUseThresholdLimits = 0; /* Set value to false if any components do not use Warning */
                        }
                        else
                        {
                            /* check the order and fix it*/
                            if (CompRepThres[i, 0] > CompRepThres[i, 1])
                            {
                                CompRepThres[i, 0] = TQParameters.QuantMeasurements.MeasurementList[i].MeasWarningHi;
                                CompRepThres[i, 1] = TQParameters.QuantMeasurements.MeasurementList[i].MeasWarningLo;
                            }
                            if (i == 0) TQMethodSupport.TQMiscInfo.bUseThresholdLimits = 1;
                        }

                        /* Report options for measurements */  /* Hard coded constant */
                        if (TQParameters.QuantMeasurements.MeasurementList[i].MeasReportOption == ReportingTypes.Never)
                        {
                            // Only Never, NoAutoCalc and Always are mapped for measurements; every
                            // other ReportingTypes value keeps the default code 0.
                            ReportOption[i] = 0;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasReportOption == ReportingTypes.NoAutoCalc)
                        {
                            ReportOption[i] = 0;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasReportOption == ReportingTypes.Always)
                        {
                            ReportOption[i] = 1;
                        }

                        /* Correct by User Coeffs? */
                        if ( TQParameters.QuantMeasurements.MeasurementList[i].MeasLinearCorrect)
                        { 
                            // bApplySlopeAndInt follows the index-0 rule. It is raised only at the
                            // first measurement when that one has MeasLinearCorrect, and any
                            // measurement without it clears the flag. Example: three measurements
                            // where the second is not linear-corrected end with the flag at 0.
                            if (i == 0) TQMethodSupport.TQMiscInfo.bApplySlopeAndInt = 1;
                        }
                        else
                        {
                            TQMethodSupport.TQMiscInfo.bApplySlopeAndInt = 0;
                        }
                        // Slope and intercept are copied for every measurement, whether or not
                        // linear correction is on.
                        SlopeIntercept[i, 0] = TQParameters.QuantMeasurements.MeasurementList[i].MeasSlope;
                        SlopeIntercept[i, 1] = TQParameters.QuantMeasurements.MeasurementList[i].MeasIntercept;

                        // Region bounds go to the same columns as in PutTQRegion. No base region
                        // is copied, so column 8 stays 0.
                        RegionPointer[i, 4] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionXStart;
                        RegionPointer[i, 6] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionXEnd;
                        RegionPointer[i, 7] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBase1Start;
                        RegionPointer[i, 9] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBase1End;
                        RegionPointer[i, 10] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBase2Start;
                        RegionPointer[i, 12] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBase2End;
                        RegionPointer[i, 3] = TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaseOffset;

                        /* Set Filter type for regions */
                        if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.FirstToMax)
                        {
                            // MeasureRegionTypes map to the same numeric codes as in PutTQRegion.
                            // RatioAreaU shares 104 with AreaU and RatioAreaW shares 105 with
                            // AreaW, and unmatched types leave column 0 at 0.
                            RegionPointer[i, 0] = 101;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.Height)
                        {
                            RegionPointer[i, 0] = 103;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.AreaU)
                        {
                            RegionPointer[i, 0] = 104;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.RatioAreaU)
                        {
                            RegionPointer[i, 0] = 104;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.AreaW)
                        {
                            RegionPointer[i, 0] = 105;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.RatioAreaW)
                        {
                            RegionPointer[i, 0] = 105;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.Abs)
                        {
                            RegionPointer[i, 0] = 106;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.Difference)
                        {
                            RegionPointer[i, 0] = 107;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.HeightMin)
                        {
                            RegionPointer[i, 0] = 115;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.HeightBase)
                        {
                            RegionPointer[i, 0] = 116;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.PeakMid)
                        {
                            RegionPointer[i, 0] = 119;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.RatioAreaU)
                        {
                            RegionPointer[i, 0] = 124;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.FindMax)
                        {
                            RegionPointer[i, 0] = 126;
                            // For FindMax, AreaTotal and Ratio, column 11 carries the
                            // measurement's MeasMinThreshold, where PutTQRegion leaves it at 0.
                            RegionPointer[i, 11] = TQParameters.QuantMeasurements.MeasurementList[i].MeasMinThreshold;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.AreaTotal)
                        {
                            RegionPointer[i, 0] = 129;
                            RegionPointer[i, 11] = TQParameters.QuantMeasurements.MeasurementList[i].MeasMinThreshold;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegionType == MeasureRegionTypes.Ratio)
                        {
                            RegionPointer[i, 0] = 118;
                            RegionPointer[i, 11] = TQParameters.QuantMeasurements.MeasurementList[i].MeasMinThreshold;
                        }

                        /* Set Baseline Type variables */
                        if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineType == BaselineTypes.ForwardMean)
                        {
                            // Baseline codes follow the same table as PutTQRegion. The four plain
                            // types get fixed codes with column 2 = 0. None and BLMultiLine get
                            // range-derived codes in column 1, with column 2 = 1 for None and 2
                            // for BLMultiLine.
                            RegionPointer[i, 1] = 1.0F;
                            RegionPointer[i, 2] = 0.0F;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineType == BaselineTypes.RandMean)
                        {
                            RegionPointer[i, 1] = 7.0F;
                            RegionPointer[i, 2] = 0.0F;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineType == BaselineTypes.MultiLine)
                        {
                            RegionPointer[i, 1] = 0.0F;
                            RegionPointer[i, 2] = 0.0F;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineType == BaselineTypes.Forward)
                        {
                            RegionPointer[i, 1] = 6.0F;
                            RegionPointer[i, 2] = 0.0F;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineType == BaselineTypes.None)
                        {
                            if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.ForwardStart)
                            {
                                RegionPointer[i, 1] = 2.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.ForwardEnd)
                            {
                                RegionPointer[i, 1] = 3.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.ForwardMax)
                            {
                                RegionPointer[i, 1] = 4.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.RandStart)
                            {
                                RegionPointer[i, 1] = 5.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMeanStart)
                            {
                                RegionPointer[i, 1] = 13.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMeanEnd)
                            {
                                RegionPointer[i, 1] = 14.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMeanMax)
                            {
                                RegionPointer[i, 1] = 15.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMin)
                            {
                                RegionPointer[i, 1] = 16.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMax)
                            {
                                RegionPointer[i, 1] = 17.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLAny)
                            {
                                RegionPointer[i, 1] = 18.0F;
                            }
                            // Set even when no range branch matched, which leaves column 1 at 0.
                            RegionPointer[i, 2] = 1.0F;
                        }
                        else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineType == BaselineTypes.BLMultiLine)
                        {
                            if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.ForwardStart)
                            {
                                RegionPointer[i, 1] = 2.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.ForwardEnd)
                            {
                                RegionPointer[i, 1] = 3.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.ForwardMax)
                            {
                                RegionPointer[i, 1] = 4.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.RandStart)
                            {
                                RegionPointer[i, 1] = 5.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMeanStart)
                            {
                                RegionPointer[i, 1] = 13.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMeanEnd)
                            {
                                RegionPointer[i, 1] = 14.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMeanMax)
                            {
                                RegionPointer[i, 1] = 15.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMin)
                            {
                                RegionPointer[i, 1] = 16.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLMax)
                            {
                                RegionPointer[i, 1] = 17.0F;
                            }
                            else if (TQParameters.QuantMeasurements.MeasurementList[i].MeasRegBaselineRange == BaselineRangeTypes.BLAny)
                            {
                                RegionPointer[i, 1] = 18.0F;
                            }
                            // Set whatever the range value; only this 2 distinguishes BLMultiLine
                            // from None in the row.
                            RegionPointer[i, 2] = 2.0F;
                        } // end of baseline
                    }

                    // Measurement names and units fill the component name and unit lists, so in
                    // mode 68 ComponentNames holds one entry per measurement.
                    TQMethodSupport.ComponentNames              = ComponentNames;
                    TQMethodSupport.ComponentUnit               = ComponentUnit;

                    TQMethodSupport.ComponentDecimalDigits      = CompDecimalDigits;
                    TQMethodSupport.ComponentControlArray       = CompRepCompound;
                    TQMethodSupport.ComponentThresholdArray     = CompRepThres;
                    TQMethodSupport.ReportArray                 = ReportOption;
                    TQMethodSupport.SlopeInterceptArray         = SlopeIntercept;
                    TQMethodSupport.RegionArray                 = RegionPointer;

                    // Both header counts equal the number of measurements, since each measurement
                    // serves as one component and one peak region.
                    TQMethodSupport.TQHeader.wNumComponents     =(ushort) ComponentNames.Count;
                    TQMethodSupport.TQHeader.wNumPeaks          = (ushort) ComponentNames.Count;
                }   // if there are measuremetns defined...
            }
        }

    }
}
