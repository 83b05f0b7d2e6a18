using System;
using System.Collections.Generic;
using System.Linq;
using QuantInterfaces;
using QuantFileFormat;
using BasicMathOperations;
using RobsonDefines;


namespace Quant
{
    /// <summary>
    /// Every method here casts to UVQuantParamObject with 'as' and then uses the result directly,
    /// except ReportComponentValues. Another parameter type leads to a NullReferenceException.
    /// </summary>
    public static class QuantUtilities
    {
        /// <summary>
        /// This method is for wavelength methods; it computes the number of decimal digits needed to store the amount as a floating point number.
        /// It also updates the QuantParamObject
        /// </summary>
        /// <param name="QuantParamObject">General parameter object.</param>
        /// <param name="AmountString">Floating point string representation.</param>
        /// <param name="ComponentNumber">Component number to update.</param>
        /// <param name="NumberOfDecimalDigits">Output decimal digits.</param>
        /// <returns>Success flag.</returns>
        public static bool ComputeDecimalDigits(IQuantParameters QuantParamObject, string AmountString, int ComponentNumber, out int NumberOfDecimalDigits)
        {
            // An out-of-range component index also marks the input invalid, but the component list
            // is still written below at that index. Callers should pass an index below
            // NumberComponents.
            bool ParseValid = true;
            double AmountNumber;
            UVQuantParamObject UVPObj = QuantParamObject as UVQuantParamObject;

            // Default to 3 decimals when the value is 'unparsable'
            NumberOfDecimalDigits = 3;

            if (ComponentNumber >= UVPObj.QuantComponents.NumberComponents)
            {
                ParseValid = false;
            }

            // Attempt to parse the string
            if (ParseValid && (!Double.TryParse(AmountString.ToString(), out AmountNumber)))
            {
                ParseValid = false;
            }

            // If string is parsable, set it up
            if (ParseValid == true)
            {
                string parsedData = AmountString.Trim();

                // Find the length
                int len = parsedData.Length;
                // Digits are counted from the trimmed text, not from the parsed number. For
                // example "12.340" gives 3 and "5" gives 0, and 0 is then raised to 1. Exponent
                // forms such as "1.5E3" also count the characters after the point, giving 3.
                int decPoint = parsedData.IndexOf('.');

                if (decPoint < 0)
                {
                    NumberOfDecimalDigits = 0;
                }
                else
                {
                    NumberOfDecimalDigits = len - decPoint - 1;
                }
            }

            //Update the Quant Parameters
            if (NumberOfDecimalDigits == 0)  NumberOfDecimalDigits = 1;
            
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentDefaultDecimals = NumberOfDecimalDigits;
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentDecimals = NumberOfDecimalDigits;
            // The "F" prefix makes a standard fixed-point .NET format string, so 2 gives "F2".
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentDecimalFormat = "F" + NumberOfDecimalDigits.ToString();

            //return success state;
            return ParseValid;


        }

        /// <summary>
        /// This method is used for wavelengths ratio methods; it returns the amount as a double and computes the number of decimal digits needed to store the amount as an integer.
        /// It also updates the QuantParamObject
        /// </summary>
        /// <param name="QuantParamObject">General parameter object.</param>
        /// <param name="AmountNumerator">string representation of wavelength ratio Numerator amount</param>
        /// <param name="AmountDenominator">string representation of wavelength ratio Denominator amount</param>
        /// <param name="ComponentNumber">Component number to update.</param>
        /// <param name="Amount">Output ration fractional amount value.</param>
        /// <param name="NumberOfDecimalDigits">Output decimal digits.</param>
        /// <returns>Success flag.</returns>
        public static bool ComputeDecimalDigits(IQuantParameters QuantParamObject, string AmountNumerator, string AmountDenominator, int ComponentNumber, out double Amount, out int NumberOfDecimalDigits)
        {
            bool ParseValid = true;
            int NumWtDec = 3;
            int NumVolDec = 3;
            double AmountNum = 0.0;
            double AmountDen = 0.0;
            UVQuantParamObject UVPObj = QuantParamObject as UVQuantParamObject;

            // Default to 3 decimals when the value is 'unparsable'
            Amount = 0.0;
            NumberOfDecimalDigits = 3;

            // As in the single-amount overload, an out-of-range index only clears ParseValid. The
            // writes at the end still use ComponentNumber.
            if (ComponentNumber >= UVPObj.QuantComponents.NumberComponents)
            {
                ParseValid = false;
            }

            // Attempt to parse the strings
            if (ParseValid && (!Double.TryParse(AmountNumerator.ToString(), out AmountNum)))
            {
                ParseValid = false;
            }

            if (ParseValid && (!Double.TryParse(AmountDenominator.ToString(), out AmountDen)))
            {
                ParseValid = false;
            }

            // If strings are parsable, set it up
            if (ParseValid == true)
            {

                // Avoid the divide by zero condition
                if (!AmountDen.Equals(0))
                {
                    Amount = (AmountNum / AmountDen);
                }

                String tmp = AmountNumerator.Trim();

                // Find the length
                int lenNum = tmp.Length;
                int decPoint = tmp.IndexOf('.');

                if (decPoint < 0)
                {
                    NumberOfDecimalDigits = 0;
                }
                else
                {
                    // The base digit count comes from the numerator text. For "1.25" over "10"
                    // this gives 2.
                    NumberOfDecimalDigits = lenNum - decPoint - 1;
                }

                // Update Weight Decimal Bits (separate numerator and denominator bits
                NumWtDec = NumberOfDecimalDigits;
                // The weight and volume decimals are kept separately from NumberOfDecimalDigits
                // and never drop below 1.
                if (NumWtDec == 0) NumWtDec = 1;

                tmp = AmountDenominator.Trim();

                // Find the length
                int lenDen = tmp.Length;
                decPoint = tmp.IndexOf('.');

                if (decPoint < 0)
                {
                    NumVolDec = 0;
                }
                else
                {
                    NumVolDec = lenDen - decPoint - 1;
                }
                if (NumVolDec == 0) NumVolDec = 1;

                // This is the volume num decimal bits computation
                if (AmountDen < 0) AmountDen = -AmountDen;

                // This divides by 10 to find a corresponding decimal amount
                double lastc = Math.Sqrt(10);
                // One digit is added for each power of ten the denominator exceeds, with
                // thresholds at √10, 10√10 and so on, so that the division result keeps its
                // precision. For example, a denominator of 50 passes 3.16 and 31.6, adding 2, so
                // "1.25"/"50" gives 2 + 2 = 4.
                for (double c = lastc; (AmountDen > c); c *= 10)
                {
                    NumberOfDecimalDigits += 1;
                }
            }

            //Final bit adjust
            if (NumberOfDecimalDigits <= 0) NumberOfDecimalDigits = 1;

            // Update the standard weight ratio standard weight (DFD)
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentStdWeightDecimals = NumWtDec;
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentStdWeightFormat = "F" + NumWtDec.ToString();

            // Update the standard weight ratio standard volume (DFD)
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentStdVolumeDecimals = NumVolDec;
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentStdVolumeFormat = "F" + NumVolDec.ToString();

            //Update the QuantParameters
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentDecimals = NumberOfDecimalDigits;
            UVPObj.QuantComponents.ComponentList[ComponentNumber].ComponentDecimalFormat = "F" + NumberOfDecimalDigits.ToString();


            //return success state;
            return ParseValid;


        }




        /// <summary>
        /// Determine which component numbers are direct children of a component parent.
        /// </summary>
        /// <param name="QuantParamObject">general quantitation parameter object</param>
        /// <param name="ParentNumber">Index of parent integer index</param>
        /// <returns>List of direct component children of a parent.</returns>
        public static List<int> PredefinedList(IQuantParameters QuantParamObject, int ParentNumber)
        {
            //Helper function:  These will filter out only the Parent component list:
            UVQuantParamObject UVPObj = QuantParamObject as UVQuantParamObject;

            // Entries still at -1 are changed to point to themselves as a side effect, so the
            // parameter object is modified. A top-level standard is therefore listed as its own
            // child.
            List<int> Indexes = new List<int>();

            int NumberOfComponents, Indx;
            NumberOfComponents = UVPObj.QuantStandards.NumberPredefinedStandards;
            for (Indx = 0; Indx < NumberOfComponents; Indx++)
            {
                if (UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent == -1)
                {
                    UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent = Indx;
                }

                if (UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent == ParentNumber)
                {
                    Indexes.Add(Indx);
                }
            }

            // Return the index list
            return Indexes;
        }

        /// <summary>
        /// Determine which predefined keyset components are parents 
        /// Note: Parent components are components that has no parent
        /// i.e. (PredefinedParent = -1 or 1 = 1
        /// </summary>
        /// <param name="QuantParamObject">general quantitation parameter object</param>
        /// <returns>List of direct component children of a parent.</returns>
        public static List<int> PredefinedParentList(IQuantParameters QuantParamObject)
        {
            //Helper function:  These will filter out only the Parent component list:
            UVQuantParamObject UVPObj = QuantParamObject as UVQuantParamObject;

            List<int> Indexes = new List<int>();

            int NumberOfComponents, Indx, ParentCheck;
            NumberOfComponents = UVPObj.QuantStandards.NumberPredefinedStandards;
           
            //Trap reference error -- PredefinedParent = -1 implies that the component has no parent
            // In this case it references itself
            for (Indx = 0; Indx < NumberOfComponents; Indx++)
            {
                // This first pass must finish before the scan below. Otherwise an unresolved -1
                // would collect every parentless standard under the single key -1.
                if (UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent == -1)
                {
                    UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent = Indx;
                }
            }

            for (Indx = 0; Indx < NumberOfComponents; Indx++)
            {
                ParentCheck = UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent;

                int y;
                // An index counts as a parent only the first time its PredefinedParent value
                // appears, because the inner scan finds an earlier holder and breaks. This removes
                // duplicates while keeping the order of first appearance.
                for (y = 0; y <= Indx; y++)
                {
                    if (UVPObj.QuantStandards.PredefinedStandardList[y].PredefinedParent == ParentCheck)
                    {
                        if (y < Indx)
                        {
                            break;
                        }
                        else
                        {
                            Indexes.Add(y);
                            break;
                        }

                    }

                }

            }

            // Return the index list
            return Indexes;
        }



        /// <summary>
        /// Determine which predefined keyset components are parents of components
        /// that are not intended for calibration.
        /// Note: Parent components are components that has no parent
        /// i.e. (PredefinedParent = -1 or 1 = 1
        /// </summary>
        /// <param name="QuantParamObject">general quantitation parameter object</param>
        /// <returns>List of direct component children of a parent.</returns>
        public static List<int> PredefinedCalibrationList(IQuantParameters QuantParamObject)
        {
            // Get the component parents from  "PredefinedParentList()"
            // This function will return the Parent component indexes

            //Helper function:  These will filter out only the Parent component list:
            UVQuantParamObject UVPObj = QuantParamObject as UVQuantParamObject;

            List<int> Indexes = new List<int>();
            // This call also rewrites any -1 parents to self-references, so the parent comparisons
            // below work on resolved values.
            List<int> ParentIndexes = PredefinedParentList(QuantParamObject);
            int ParentChildren = ParentIndexes.Count;
            int NumberOfComponents = UVPObj.QuantStandards.NumberPredefinedStandards;


            // Get Index list of Parents
            // Now that we have a list of Parent component list, we need to 
            // get all of its children

            int i;
            for (i = 0; i < ParentChildren; i++)
            {
                int ParentCheck;

                ParentCheck = ParentIndexes[i];

                int Indx;
                // The results are grouped by parent in the order of ParentIndexes, not in plain
                // index order, and standards marked NotUsedForCalibration are left out.
                for (Indx = 0; Indx < NumberOfComponents; Indx++)
                {
                    if (UVPObj.QuantStandards.PredefinedStandardList[Indx].PredefinedParent == ParentCheck)
                    {
                        // Add the indexes of named elements
                        if (UVPObj.QuantStandards.PredefinedStandardList[Indx].StandardUsage != StandardUsageTypes.NotUsedForCalibration)
                        {
                            Indexes.Add(Indx);
                        }
                    }

                }


            }

            ParentIndexes = null;

            // Return the index list
            return Indexes;
        }

        /// <summary>
        /// Each of the three lists stays null until the first matching entry, so a true return with
        /// null lists means nothing is reported. The only false return is when the parameter object
        /// is not a UVQuantParamObject. The counts must not exceed the lengths of the matching
        /// lists.
        /// </summary>
        public static bool ReportComponentValues(IQuantParameters QuantParmObject, int NumComponents, int NumMeasures, int NumComposites,
                                                out List<string> AnswerType, out List<string> AnswerTrans, out List<string> AnswerUnit)
        {
            AnswerType = null;
            AnswerTrans = null;
            AnswerUnit = null;

            UVQuantParamObject UVPObj = QuantParmObject as UVQuantParamObject;

            if (UVPObj == null) return false;

            int AnsCount = 0;
            //Process the components
            for (int iCtr = 0; iCtr < NumComponents; iCtr++)
            {

                // Components accept four report options. Measures and composites below do not
                // accept typeFieldReportExportAsAscii.
                if (UVPObj.QuantComponents.ComponentList[iCtr].ComponentReportOption == ReportingTypes.typeAppendedFieldReport
                 || UVPObj.QuantComponents.ComponentList[iCtr].ComponentReportOption == ReportingTypes.typeFieldReportExportAsAscii
                 || UVPObj.QuantComponents.ComponentList[iCtr].ComponentReportOption == ReportingTypes.typeReport
                 || UVPObj.QuantComponents.ComponentList[iCtr].ComponentReportOption == ReportingTypes.typeReportExportAsAscii)
                {
                    String tCompType = UVPObj.QuantComponents.ComponentList[iCtr].ComponentResultType;
                    String tCompTypeTrans = UVPObj.QuantComponents.ComponentList[iCtr].ComponentResultTypeTranslate;
                    String tCompUnit = UVPObj.QuantComponents.ComponentList[iCtr].ComponentUnitPrediction;
                    // Only entries whose ReportNameOfComponent value has bit 2 set are added. The
                    // three output lists always grow together, so equal indexes refer to the same
                    // entry.
                    if (((int)UVPObj.QuantComponents.ComponentList[iCtr].ComponentReportNameOfComponent & 2) != 0)
                    {
                        if (AnsCount == 0)
                        {
                            AnswerType = new List<string>();
                            AnswerTrans = new List<string>();
                            AnswerUnit = new List<string>();

                            AnswerType.Clear();
                            AnswerTrans.Clear();
                            AnswerUnit.Clear();
                        }
                        AnswerType.Add(tCompType);
                        AnswerTrans.Add(tCompTypeTrans);
                        AnswerUnit.Add(tCompUnit);
                        AnsCount++;
                    }
                }
            }

            //Process the Measures
            for (int iCtr = 0; iCtr < NumMeasures; iCtr++)
            {
                if (UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasReportOption == ReportingTypes.typeAppendedFieldReport
                 || UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasReportOption == ReportingTypes.typeReport
                 || UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasReportOption == ReportingTypes.typeReportExportAsAscii)
                {
                    String tMeasType = UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasResultType;
                    String tMeasTypeTrans = UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasResultTypeTranslate;
                    String tMeasUnit = UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasUnitName;
                    if (((int)UVPObj.QuantMeasurements.MeasurementList[iCtr].MeasReportNameOfComponent & 2) != 0)
                    {
                        if (AnsCount == 0)
                        {
                            AnswerType = new List<string>();
                            AnswerTrans = new List<string>();
                            AnswerUnit = new List<string>();

                            AnswerType.Clear();
                            AnswerTrans.Clear();
                            AnswerUnit.Clear();
                        }
                        AnswerType.Add(tMeasType);
                        AnswerTrans.Add(tMeasTypeTrans);
                        AnswerUnit.Add(tMeasUnit);
                        AnsCount++;
                    }
                }
            }

            //Process the composites
            for (int iCtr = 0; iCtr < NumComposites; iCtr++)
            {
                if (UVPObj.QuantComposites.CompositeList[iCtr].CompositeReportOption == ReportingTypes.typeAppendedFieldReport
                 || UVPObj.QuantComposites.CompositeList[iCtr].CompositeReportOption == ReportingTypes.typeReport
                 || UVPObj.QuantComposites.CompositeList[iCtr].CompositeReportOption == ReportingTypes.typeReportExportAsAscii)
                {
                    String tCompType = UVPObj.QuantComposites.CompositeList[iCtr].CompositeResultType;
                    String tCompTypeTrans = UVPObj.QuantComposites.CompositeList[iCtr].CompositeResultTypeTranslate;
                    String tCompUnit = UVPObj.QuantComposites.CompositeList[iCtr].CompositeUnitName;
                    if (((int)UVPObj.QuantComposites.CompositeList[iCtr].CompositeReportNameOfComponent & 2) != 0)
                    {
                        if (AnsCount == 0)
                        {
                            AnswerType = new List<string>();
                            AnswerTrans = new List<string>();
                            AnswerUnit = new List<string>();

                            AnswerType.Clear();
                            AnswerTrans.Clear();
                            AnswerUnit.Clear();
                        }
                        AnswerType.Add(tCompType);
                        AnswerTrans.Add(tCompTypeTrans);
                        AnswerUnit.Add(tCompUnit);
                        AnsCount++;
                    }
                }
            }

            return true;
        }

        public static void AddResultAnsToResultContainer(WhyANaN ComponentAnswerNanType, string ResultStr,
                                                            RobsonDefines.ISpectrumResults NewResults, string GroupName, 
                                                            String ItemID, String ItemTitle, String ConfigDesc, 
                                                            double ResultAns, int Decimals)
        {
                    // A non-valid reason is stored as a text message with 0 digits instead of a
                    // number. Reasons not listed below leave just ResultStr plus " - ".
                    if (ComponentAnswerNanType != WhyANaN.ValidValue)
                    {
                        string Message = ResultStr + " - ";
                        if (ComponentAnswerNanType == WhyANaN.OutOfRangeLow)
                        {
                            Message = Message + Properties.Resources.IDS_OutOfRangeLow;
                        }
                        else if (ComponentAnswerNanType == WhyANaN.OutOfRangeHigh)
                        {
                            Message = Message + Properties.Resources.IDS_OutOfRangeHigh;
                        }
                        else if (ComponentAnswerNanType == WhyANaN.BadUnit)
                        {
                            // A bad unit replaces the whole message, dropping the ResultStr
                            // prefix.
                            Message = Properties.Resources.IDS_InvalidUnit;
                        }
                        else if (ComponentAnswerNanType == WhyANaN.AcceptanceHigh)
                        {
                            Message = Message + Properties.Resources.IDS_AcceptanceHigh;
                        }
                        else if (ComponentAnswerNanType == WhyANaN.AcceptanceLow)
                        {
                            Message = Message + Properties.Resources.IDS_AcceptanceLow;
                        }

                        NewResults.AddItemToGroup(GroupName, ItemID, ItemTitle, ConfigDesc, Message, 0);

                    }
                    // Valid value; a NaN is still reported as uncomputable
                    else
                    {
                        // A value flagged as valid can still be NaN. It is then reported as the
                        // uncomputable text so that a raw NaN never reaches the writers.
                        if (BasicMathTools.IsNaN(ResultAns))
                        {
                            NewResults.AddItemToGroup(GroupName, ItemID, ItemTitle, ConfigDesc,
                                              Properties.Resources.IDS_UncomputableValue, 0);
                        }
                        else
                        {
                            NewResults.AddItemToGroup(GroupName, ItemID, ItemTitle, ConfigDesc, ResultAns, Decimals);
                        }
                        
                    }
        }

        /// <summary>
        /// Apply baseline coefficients to a wavelength dataset (in-situ)
        /// final result removes the baseline.
        /// </summary>
        /// <param name="XArray">Data X or wavelength array.</param>
        /// <param name="YArray">Data Y or absorbance array.</param>
        /// <param name="ImplicitX">Flag determines which X array to use (Either the start/stop bounds or the explicit XArray)</param>
        /// <param name="FirstX">Start bounds (Used in conjunction with ImplicitX).</param>
        /// <param name="LastX">Stop bounds (Used in conjunction with ImplicitX).</param>
        /// <param name="BLYOffset">Baseline subtraction amount specified in the QuantParameterObject.</param>
        /// <param name="YBaselineCoef">Baseline amounts calculated from a PLS solve procedure.</param>
        public static void ApplyBaselineCorrectToData(double[] XArray, double[] YArray, 
                                               Boolean ImplicitX, double FirstX, double LastX,
                                               double BLYOffset, double[] YBaselineCoef)
        {
            double XAmount, YAmount, XRatio;


            // This is the number of coefficients, one more than the polynomial degree. Coefficient
            // k multiplies (x - BLYOffset)^k.
            int PolyOrder = YBaselineCoef.GetLength(0);

            // determine the number of points in the data array
            int NumberOfPoints = YArray.GetLength(0);

            for (int pt = 0; pt < NumberOfPoints; pt++)
            {

                if (ImplicitX)
                {
                    // An evenly spaced X is rebuilt from the bounds, so 5 points between 200 and
                    // 300 give 200, 225 and so on. A single point divides 0 by 0 and gives NaN.
                    // Integer pt is widened by the double factor before the division.
                    XAmount = FirstX + ((LastX - FirstX) * pt) / (NumberOfPoints - 1);
                }
                else
                {
                    XAmount = XArray[pt];
                }

                // BLYOffset shifts X, not Y, before the polynomial is evaluated.
                XAmount = XAmount - BLYOffset;
                YAmount = YArray[pt];
                XRatio = 1.0;

                for (int PolyCnt = 0; PolyCnt < PolyOrder; PolyCnt++)
                {
                    // Powers build up one step at a time, so coefficients [a, b] subtract a + b·x.
                    // YArray is overwritten in place.
                    YAmount = YAmount - XRatio * YBaselineCoef[PolyCnt];
                    XRatio = XRatio * XAmount;
                }

                YArray[pt] = YAmount;

            }

        }

        /// <summary>
        /// NaN Y points are skipped. On a tie the first point found is kept. With no valid points
        /// all outputs stay 0 and numEvaluated is 0, which callers must check.
        /// </summary>
        public static void FindMinOrMaxInRange(Boolean FindMin, double[] XArray, double[] YArray,
                                               Boolean ImplicitX, double FirstX, double LastX, 
                                               out double XAns, out double YAns, out double numEvaluated)
        {

            double XAmount;
            numEvaluated = 0;
            XAns = 0;
            YAns = 0;

            // determine the number of points in the data array
            int NumberOfPoints = YArray.GetLength(0);

            for (int pt = 0; pt < NumberOfPoints; pt++)
            {
                // only process numbers
                if (Double.IsNaN(YArray[pt]) == false)
                {
                    if (ImplicitX)
                    {
                        XAmount = FirstX + ((LastX - FirstX) * pt) / (NumberOfPoints - 1);
                    }
                    else
                    {
                        XAmount = XArray[pt];
                    }

                    // The first point is used as the initial value
                    if (numEvaluated == 0)
                    {
                        XAns = XAmount;
                        YAns = YArray[pt];
                    }
                    else
                    {
                        // find the minimum point
                        if (FindMin == true)
                        {
                            if (YArray[pt] < YAns)
                            {
                                XAns = XAmount;
                                YAns = YArray[pt];
                            }

                        }
                        else // find the maximum point
                        {
                            if (YArray[pt] > YAns)
                            {
                                XAns = XAmount;
                                YAns = YArray[pt];
                            }

                        }
                    }

                    numEvaluated++;
                }
            }

        }


        public static void AvgInRange(UVQuantParamObject QuantParm, double[] XArray, double[] YArray,
                                               Boolean ImplicitX, double FirstX, double LastX,
                                               out double XAns, out double YAns, out double numEvaluated)
        {
            int NumberOfPoints = YArray.GetLength(0);
            numEvaluated = 0;
            XAns = 0;
            YAns = 0;

            for (int pt = 0; pt < NumberOfPoints; pt++)
            {
                // only process numbers
                if (Double.IsNaN(YArray[pt]) == false)
                {
                    numEvaluated++;

                    if (ImplicitX)
                    {
                        // The X of a point is averaged only when its Y is not NaN, so X and Y stay
                        // paired.
                        XAns = XAns + (FirstX + ((LastX - FirstX) * pt) / (NumberOfPoints - 1));
                    }
                    else
                    {
                        XAns = XAns + XArray[pt];
                    }

                    YAns = YAns + YArray[pt];

               }
            }

            // With no valid points XAns and YAns stay 0, and the reason is written to the
            // parameter object instead of an error being thrown.
            if (numEvaluated == 0)
            {
                QuantParm.QuantGeneral.UncalibratedReason = Quant.Properties.Resources.IDS_BadCalib_NoValidRegionPts;
            }
            else
            {
                XAns = XAns / numEvaluated;
                YAns = YAns / numEvaluated;
            
            }


        }
    }
}
