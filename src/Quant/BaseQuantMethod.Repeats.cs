/*
 * Pools the results of repeated runs of one sample and flags components whose results fall outside
 * their allowed range. The repeats come from replicates and multiplets. Each call to
 * ProcessRepeats handles one repeat: on the first repeat of a sample (SampleCurrentPlet is 0) it
 * clears the stored history, then appends the current answer for every component, measurement and
 * composite. It then calls DoRepeatStatistics, which overwrites that answer with the mean and
 * standard deviation of everything stored so far. Component range flags are set after this, and
 * SampleCurrentPlet then advances and wraps so the next sample starts clean.
 */
using System;
using System.Linq;
using QuantInterfaces;
using QuantFileFormat;

namespace Quant
{
    public abstract partial class BaseQuantMethod: IQuantMethodInterface, ICloneable
    {
        #region Repeat functions
        /// <summary>
        /// Type 1 handles a measurement, 2 a composite, and any other value a component. It returns
        /// a mean over the non-NaN repeats and a sample standard deviation with divisor n-1.
        /// Example: repeats 2, 4 and NaN give cCount2=2 and mean 3, deviations -1 and 1, a sum of
        /// squares of 2, then 2/1 and sqrt, about 1.414.
        /// </summary>
        private void DoRepeatStatistics(UVQuantParamObject QuantParm, int Type, int Index)
        {
            int   cCount, cCount2;
            // cNum and cStd start at zero here and only one branch runs per call, so the sums
            // never carry over between calls.
            double cValue, cNum = 0.0, cStd = 0.0;

            if (Type == 1)
            {
                cCount = QuantParm.QuantMeasurements.MeasurementList[Index].SampleRepeatResults.Count;
                cCount2 = 0;
                for (int lp=0; lp<cCount; lp++)
                {
                    cValue = (Double) QuantParm.QuantMeasurements.MeasurementList[Index].SampleRepeatResults[lp];
                    if (!double.IsNaN(cValue))
                    {
                        cCount2++;
                        cNum += cValue;
                    }
                }
                if (cCount2 > 0)
                {
                    // If every stored value is NaN or the list is empty, the mean is reported as 0
                    // instead of dividing by zero.
                    cNum /= (Double) (cCount2);
                }
                else
                {
                    cNum = 0;
                }
                // A second pass over the values subtracts the finished mean, so NaN entries are
                // skipped again here as well.
                for (int lp=0; lp<cCount; lp++)
                {
                    cValue = (Double) QuantParm.QuantMeasurements.MeasurementList[Index].SampleRepeatResults[lp];
                    if (!double.IsNaN(cValue))
                    {
                        cValue -= cNum;
                        cStd += cValue*cValue;
                    }
                }
                // The n-1 divisor needs at least two valid values; with one value the spread is
                // reported as 0.
                if (cCount2 > 1)
                {
                    cStd /= (Double) (cCount2-1);
                    cStd = Math.Sqrt(cStd);
                }
                else
                {
                    cStd = 0.0;
                }
                // Overwrites the latest single result with the running mean, so after each repeat
                // the answer fields hold the pooled value, not the last run.
                QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult = cNum;
                QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerStdDev = cStd;
            }
            else if (Type == 2)
            {
                cCount = QuantParm.QuantComposites.CompositeList[Index].SampleRepeatResults.Count;
                string ComSampleRepeatString = null;
                // Only the first stored string decides whether the composite is treated as text;
                // the Count check avoids indexing an empty list.
                if (QuantParm.QuantComposites.CompositeList[Index].SampleRepeatString.Count > 0)
                    ComSampleRepeatString = (string)QuantParm.QuantComposites.CompositeList[Index].SampleRepeatString[0];

                // Text mode needs at least one result and a non-empty first string; otherwise the
                // numeric branch below runs.
                if ((cCount > 0) && (ComSampleRepeatString != null) && (ComSampleRepeatString.Length > 0))
                {
                    string cPass = Properties.Resources.IDS_Pass;
                    // Both sides are uppercased, so the Contains checks below ignore case.
                    string cPUpper = cPass.ToUpper();
                    string cFail = Properties.Resources.IDS_Fail;
                    string cFUpper = cFail.ToUpper();

                    int cFNum = 0;
                    int cPNum = 0;
                    for (int lp = 0; lp < cCount; lp++)
                    {
                        // Indexes the string list with the count of the numeric list, relying on
                        // ProcessRepeats adding to both lists together so their lengths match.
                        string cSUpper = ((string)QuantParm.QuantComposites.CompositeList[Index].SampleRepeatString[lp]).ToUpper();
                        // Fail is tested first, so a string containing both the fail and the pass
                        // text counts as a fail.
                        if (cSUpper.Contains(cFUpper))
                            cFNum++;
                        else if (cSUpper.Contains(cPUpper))
                            cPNum++;
                    }
                    // In text mode a fixed numeric value is stored as the result, and the text
                    // answer carries the outcome.
                    QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult = -7.049325E+6;
                    // A single failing repeat makes the whole composite fail; otherwise it passes,
                    // even when no repeat matched either word.
                    if (cFNum > 0)
                        QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerString = cFail;
                    else
                        QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerString = cPass;
                    QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerStdDev = 0.0;
                }
                else
                {
                    cCount2 = 0;
                    for (int lp=0; lp<cCount; lp++)
                    {
                        cValue = (Double) QuantParm.QuantComposites.CompositeList[Index].SampleRepeatResults[lp];
                        if (!double.IsNaN(cValue))
                        {
                            cCount2++;
                            cNum += cValue;
                        }
                    }
                    if (cCount2 > 0)
                    {
                        cNum /= (Double) (cCount2);
                    }
                    else
                    {
                        cNum = 0;
                    }
                    for (int lp=0; lp<cCount; lp++)
                    {
                        cValue = (Double) QuantParm.QuantComposites.CompositeList[Index].SampleRepeatResults[lp];
                        if (!double.IsNaN(cValue))
                        {
                            cValue -= cNum;
                            cStd += cValue*cValue;
                        }
                    }
                    if (cCount2 > 1)
                    {
                        cStd /= (Double) (cCount2-1);
                        cStd = Math.Sqrt(cStd);
                    }
                    else
                    {
                        cStd = 0.0;
                    }
                    QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult = cNum;
                    // Numeric mode clears any text answer so only the averaged number is reported.
                    QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerString = "";
                    QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerStdDev = cStd;
                }
            }
            else
            {
                cCount = QuantParm.QuantComponents.ComponentList[Index].SampleRepeatResults.Count;
                cCount2 = 0;
                for (int lp=0; lp<cCount; lp++)
                {
                    cValue = (Double) QuantParm.QuantComponents.ComponentList[Index].SampleRepeatResults[lp];
                    if (!double.IsNaN(cValue))
                    {
                        cCount2++;
                        cNum += cValue;
                    }
                }
                if (cCount2 > 0)
                {
                    cNum /= (Double) (cCount2);
                }
                else
                {
                    cNum = 0;
                }
                for (int lp=0; lp<cCount; lp++)
                {
                    cValue = (Double) QuantParm.QuantComponents.ComponentList[Index].SampleRepeatResults[lp];
                    if (!double.IsNaN(cValue))
                    {
                        cValue -= cNum;
                        cStd += cValue*cValue;
                    }
                }
                if (cCount2 > 1)
                {
                    cStd /= (Double) (cCount2-1);
                    cStd = Math.Sqrt(cStd);
                }
                else
                {
                    cStd = 0.0;
                }
                QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult = cNum;
                QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerStdDev = cStd;
            }
        }
        #endregion Repeat functions

        #region Repeat handling
        /// <summary>
        /// The parameters are cast with "as", so an object of another type yields null and the
        /// first member access throws. cRet is never changed, so the method returns true whenever
        /// it completes.
        /// </summary>
        public bool ProcessRepeats(IQuantParameters QuantParmObject)
        {
            bool cRet = true;

            UVQuantParamObject QuantParm = QuantParmObject as UVQuantParamObject;

            int cNumComp = QuantParm.QuantComponents.NumberComponents;
            int cNumReg = QuantParm.QuantRegions.NumberRegions;
            int cNumMeas = QuantParm.QuantMeasurements.NumberMeasurements;
            int cNumComp2 = QuantParm.QuantComposites.NumberComposites;
            // With composites turned off, only the first composite is still processed, and only
            // when the calibration type is 4; otherwise none are.
            if (!QuantParm.QuantGeneral.UseComposites)
            {
                if ((cNumComp2 >= 1) && (QuantParm.QuantGeneral.MethodCalibrationType == 4))
                {
                    cNumComp2 = 1;
                }
                else
                {
                    cNumComp2 = 0;
                }
            }

            // Example: 3 replicates and 1 multiplet give 3 repeats; 1 and 1 give 1, which skips
            // all repeat statistics.
            int cRepeatCount = QuantParm.QuantGeneral.SampleReplicates +
                               QuantParm.QuantGeneral.SampleMultiplets - 1;
            for (int lp=0; lp<cNumComp; lp++)
            {
                if (cRepeatCount > 1)
                {
                    // A plet index of 0 marks the first run of a new sample, so the previous
                    // sample's history is dropped.
                    if (QuantParm.QuantGeneral.SampleCurrentPlet == 0)
                    {
                        QuantParm.QuantComponents.ComponentList[lp].SampleRepeatResults.Clear();
                        QuantParm.QuantComponents.ComponentList[lp].SampleRepeatUncorrected.Clear();
                        QuantParm.QuantComponents.ComponentList[lp].SampleRepeatCorrected.Clear();
                    }
                    // The current result is added before the statistics run so it is part of the
                    // mean; the uncorrected and corrected values are stored as they are and not
                    // averaged.
                    QuantParm.QuantComponents.ComponentList[lp].SampleRepeatResults.Add(QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerResult);
                    DoRepeatStatistics(QuantParm, 0, lp);
                    QuantParm.QuantComponents.ComponentList[lp].SampleRepeatUncorrected.Add(QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerUncorrected);
                    QuantParm.QuantComponents.ComponentList[lp].SampleRepeatCorrected.Add(QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerPureResult);
                }
                else
                {
                    // With a single run there is no spread, and the result itself is left
                    // unchanged.
                    QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerStdDev = 0.0;
                }

                // The range tests below use the pure result, not the averaged answer result.
                double cValue = QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerPureResult;

                // The extrapolate type packs two digits: the tens digit picks the upper-limit test
                // and the units digit picks the lower-limit test. Example: 21 gives extType 2 and
                // valType 1.
                int extType = QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateType / 10;
                int valType = QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateType - 10 * extType;
                double cMax = QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateMax;
                double cMin = QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateMin;
                // When the correction component is used with a nonzero zero treatment, a range
                // entirely above zero changes the lower test into "below zero". A range entirely
                // below zero changes the upper test into "above zero".
                if ((QuantParm.QuantComponents.ComponentList[lp].CorrectCompUsed) && 
                    (QuantParm.QuantComponents.ComponentList[lp].CorrectCompZeroTreatment != 0))
                {
                    if ((cMax > 0.0) && (cMin > 0.0))
                    {
                        cMin = 0.0;
                        valType = 3;
                    }
                    else if ((cMax < 0.0) && (cMin < 0.0))
                    {
                        cMax = 0.0;
                        extType = 3;
                    }
                }

                // The lower test is skipped when the answer result is NaN; the upper test below
                // runs either way.
                if (!Double.IsNaN(QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerResult))
                {
                    if (valType == 1)
                    {
                        if (cValue < cMin)
                        {
                            QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerNanType = WhyANaN.LowerRange;
                        }
                    }
                    else if (valType == 2)
                    {
                        // The component's own threshold replaces the general fraction when it is
                        // positive. Example: cMin 10 with limit 0.1 flags values below 9.
                        double cLimit = QuantParm.QuantGeneral.FractionUnderRangeAllowed;
                        if (QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateThreshold > 0.0)
                        {
                            cLimit = QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateThreshold;
                        }
                        if (cValue < cMin * (1.0 - cLimit))
                        {
                            QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerNanType = WhyANaN.LowerRange;
                        }
                    }
                    else if (valType == 3)
                    {
                        if (cValue < 0.0)
                        {
                            QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerNanType = WhyANaN.LowerRange;
                        }
                    }
                }

                // The upper test runs after the lower one, so a value failing both ends up flagged
                // UpperRange. Flags are only ever set here, never cleared.
                if (extType == 1)
                {
                    if (cValue > cMax)
                    {
                        QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerNanType = WhyANaN.UpperRange;
                    }
                }
                else if (extType == 2)
                {
                    // Example: cMax 100 with limit 0.05 flags values above 105.
                    double cLimit = QuantParm.QuantGeneral.FractionOverRangeAllowed;
                    if (QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateThreshold > 0.0)
                    {
                        cLimit = QuantParm.QuantComponents.ComponentList[lp].ComponentExtrapolateThreshold;
                    }
                    if (cValue > cMax * (1.0 + cLimit))
                    {
                        QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerNanType = WhyANaN.UpperRange;
                    }
                }
                else if (extType == 3)
                {
                    if (cValue > 0.0)
                    {
                        QuantParm.QuantComponents.ComponentList[lp].ComponentAnswerNanType = WhyANaN.UpperRange;
                    }
                }
            }

            // Measurements get the same pooling as components but no range test.
            for (int lp=0; lp<cNumMeas; lp++)
            {
                if (cRepeatCount > 1)
                {
                    if (QuantParm.QuantGeneral.SampleCurrentPlet == 0)
                        QuantParm.QuantMeasurements.MeasurementList[lp].SampleRepeatResults.Clear();
                    QuantParm.QuantMeasurements.MeasurementList[lp].SampleRepeatResults.Add(QuantParm.QuantMeasurements.MeasurementList[lp].MeasAnswerResult);
                    DoRepeatStatistics(QuantParm, 1, lp);
                }
                else
                {
                    QuantParm.QuantMeasurements.MeasurementList[lp].MeasAnswerStdDev = 0.0;
                }
            }

            // The composite result and its text are appended together so both lists stay the same
            // length for DoRepeatStatistics.
            for (int lp=0; lp<cNumComp2; lp++)
            {
                if (cRepeatCount > 1)
                {
                    if (QuantParm.QuantGeneral.SampleCurrentPlet == 0)
                    {
                        QuantParm.QuantComposites.CompositeList[lp].SampleRepeatResults.Clear();
                        QuantParm.QuantComposites.CompositeList[lp].SampleRepeatString.Clear();
                    }
                    QuantParm.QuantComposites.CompositeList[lp].SampleRepeatResults.Add(QuantParm.QuantComposites.CompositeList[lp].CompositeAnswerResult);
                    QuantParm.QuantComposites.CompositeList[lp].SampleRepeatString.Add(QuantParm.QuantComposites.CompositeList[lp].CompositeAnswerString);
                    DoRepeatStatistics(QuantParm, 2, lp);
                }
                else
                {
                    QuantParm.QuantComposites.CompositeList[lp].CompositeAnswerStdDev = 0.0;
                }
            }

            // The index cycles through the repeats; with 3 repeats it goes 0, 1, 2 and back to 0,
            // which triggers the clearing on the next sample.
            if (cRepeatCount > 1)
            {
                QuantParm.QuantGeneral.SampleCurrentPlet++;
                if (QuantParm.QuantGeneral.SampleCurrentPlet >= cRepeatCount)
                {
                    QuantParm.QuantGeneral.SampleCurrentPlet = 0;
                }
            }
            return (cRet);
        }

        /// <summary>
        /// Fill in Report Table
        /// </summary>
        public bool FillInReport(IQuantParameters QuantParameters, string MethodTitle)
        {
            // Uses the fixed table name "SpectrumResults" when the caller gives none.
            return FillInReport(QuantParameters, MethodTitle, "SpectrumResults");
        }
        #endregion Repeat handling
    }
}
