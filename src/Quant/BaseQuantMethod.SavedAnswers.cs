/*
 * Turns a UV quant parameter object into the lists that callers report: formatted answers, empty
 * answer shells and header names. Every public method resolves its parameters the same way. It
 * uses the argument when it is not null and falls back to m_QuantParamObject, and it returns false
 * unless the result is a UVQuantParamObject. All three list builders pick entries in the same
 * order: components marked Answer, Estimate, Customer or Result, then measurements and composites
 * marked Answer, Estimate or Result. When composites are turned off, the composite count is capped
 * first. SaveMeasureAnswers gets each value through MakeRepeatString and, when a spectrum is
 * given, can store scaled component spectra in that spectrum's support vectors. The remaining
 * virtual members return empty defaults for derived methods to override.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuantInterfaces;
using NorleriaDefines;
using QuantFileFormat;
using BasicMathOperations;
using DataVectorOperations;
using EquationParser;
using DataVectorInterfaces;
using ADDCorrect;
using Quant.Properties;
using LevDataVectors;


namespace Quant
{
    /// <summary>
    /// Base class that provides the facilities for the different quant methods
    /// </summary>
    public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
    {
        /// <summary>
        /// Base protected constructor
        /// </summary>
        protected BaseQuantMethod()
        {
        }

        #region Public methods
        /// <summary>
        /// Gets an IReportable structure containing the quant results after <see cref="QuantMeasure" /> has been called.
        /// </summary>
        /// <value>QuantResults</value>
        /// <returns>QuantResults</returns>
        public virtual IReportable QuantResults
        {
            get
            {
                // Returns the stored field as is; the property is virtual so a derived method can
                // expose a different result object.
                return m_QuantResults;
            }
        } // end QuantResults

        /// <summary>
        /// Copies a TQMeasure object or a TQCalibrate object to a TQMeasure object or a TQCalibrate object keeping all the properties.
        /// </summary>
        /// <param name="TargetObject">TQ Target Object</param>
        /// <returns>True if successful.</returns>
        /// <remarks>Currently, TargetObject can only be a TQMeasure object or a TQCalibrate object.</remarks>
        public virtual bool Copy(object TargetObject)
        {
            // The result depends only on whether the target is a non-null BaseQuantMethod; the
            // null test is folded into the same condition, and nothing is transferred to the
            // target here.
            bool OutValue = false;

            // Make the current onject a valid object
            if ((TargetObject != null) && (TargetObject is BaseQuantMethod))
            {
                OutValue = true;
            }
            return OutValue;
        } // end Object

        /// <summary>
        /// Save Measure Answers
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        /// <param name="Spectrum">Spectrum object if available</param>
        /// <param name="AnswerList">Output list of answers</param>
        /// <returns> </returns>
        public bool SaveMeasureAnswers(IQuantParameters QuantParmObject, IDataVector Spectrum, out List<MeasurementAnswers> AnswerList)
        {
            // The output list is created before any check, so callers get a non-null, possibly
            // empty list even when the method returns false.
            AnswerList = new List<MeasurementAnswers>();
            bool RetValue;

            UVQuantParamObject InWB;

            // A null argument falls back to the instance's own parameter object; an object of any
            // other type, or a null field, fails the cast and ends in the false return just below.
            if (QuantParmObject == null)
            {
                InWB = m_QuantParamObject as UVQuantParamObject;
            }
            else
            {
                InWB = QuantParmObject as UVQuantParamObject;
            }
            if (InWB == null)
            {
                RetValue = false;
                return RetValue;
            }

            // Simulated always-pass needs both flags set; the result is handed to every
            // MakeRepeatString call, while the NTDQ branch does its own pass/fail and ignores it.
            bool AllowAlwaysPassSimulation = false;
            if ((InWB.QuantGeneral.AllowAlwaysPass == true) &&
                 (InWB.QuantGeneral.IsSimulated == true))
            {
                AllowAlwaysPassSimulation = true;
            }

            // The counts are read once and used as loop bounds over ComponentList, MeasurementList
            // and CompositeList, so each list must hold at least that many entries.
            int NoOfComponents = InWB.QuantComponents.NumberComponents;
            int NoOfMeasurements = InWB.QuantMeasurements.NumberMeasurements;
            int NoOfComposites = InWB.QuantComposites.NumberComposites;

            #region SVERHACK... This doesn't belong here.
            // With composites turned off, a pathlength calibration that has at least one composite
            // caps the count at 1, so the composite loop visits only index 0; any other
            // calibration type sets it to 0 and skips composites entirely. Example: five
            // composites with pathlength calibration means the loop runs once, with cmp 0.
            if (!InWB.QuantGeneral.UseComposites)
            {
                // This is a bit of an SVE hack here
                // If we are calibrating for pathlength or dualbeampathlength, we can have many composites in the method
                // but we only want to show the pathlengh composite.
                // The SVE hack to show it is the last composite.
                if ((NoOfComposites >= 1) && (InWB.QuantGeneral.MethodCalibrationType ==
                        (short)CalibrationTypes.CalibrationPathlength))
                {
                    NoOfComposites = 1;      // show the last composite
                }
                else
                {
                    NoOfComposites = 0;      // don't use composites at all.
                }
            }
            #endregion

            // The attach flags are read from the general settings only when TestSpecLib is zero
            // and a spectrum was supplied; otherwise all three stay false and the attach calls at
            // the end are skipped.
            int TestSpecLib = 1;

            bool AttachAnswersToSpec = false;
            bool AttachPathlengthToSpec = false;
            bool AttachAbsorptivityToSpec = false;

            if ((TestSpecLib == 0) && (Spectrum != null))
            {
                // This is for further III support
                AttachAnswersToSpec = InWB.QuantGeneral.AttachAnswersToSpectrum;
                AttachPathlengthToSpec = InWB.QuantGeneral.AttachPathlengthToSpectrum;
                AttachAbsorptivityToSpec = InWB.QuantGeneral.AttachSlopeToSpectrum;
            }

            // The three strings hold the latest result texts. "-1000.0" means a slot has not been
            // filled yet, and the equality test before AttachPathlengthToSpectrum checks for it.
            string MyCurrentAnswerStr = "0.0";      // silly answers for now to turn off SLIB stuff
            string MyPreviousAnswerStr = "-1000.0";
            string MyPreviousBeforePreviousAnswerStr = "-1000.0";
            bool AreTwoPreviousTheSame = false;

            // Get rid of stored residuals first...

            if (Spectrum != null)
            {
                IDataVector SpecSupportVector;

                // Clears support vectors left by an earlier run in the slots this method fills.
                // Key is incremented before use, so the first key checked is 601. A present key is
                // removed. A missing key ends the scan only once Key is past 620, so gaps up to
                // 620 are stepped over and a run of present keys beyond it keeps being cleared.
                // Example: keys 601, 605, 621 and 622 are all removed, and the scan stops at 623.
                int Key = 600;
                bool ContinueSupportSpecKeys = true;

                while (ContinueSupportSpecKeys == true)
                {
                    Key++;

                    if (Spectrum.SupportDataVectors.TryGetValue(Key, out SpecSupportVector))
                    {
                        Spectrum.SupportDataVectors.Remove(Key);
                    }
                    else if (Key > 620)
                    {
                        ContinueSupportSpecKeys = false;
                    }
                }
            }

            // Numbers the support-vector slots; it starts at zero and is incremented before each
            // use, so the first slot written is 601, the first key the cleanup scan checks.
            int ComponentAddCounter = 0;

            // When both method type fields are NTDQ, only the first component is reported and its
            // entry is built directly instead of through MakeRepeatString, so ComponentList must
            // hold at least one entry.
            if (InWB.QuantGeneral.MethodType == (short)MethodTypes.NTDQ &&
                InWB.QuantGeneral.TQMethodType == (short)TQMethodTypes.NTDQ)
            {
                //rounding is done in the upper level app... don’t use MakeRepeatString

                MeasurementAnswers MyAnsw;
                MyAnsw = new MeasurementAnswers();

                MyAnsw.NameStr = InWB.QuantComponents.ComponentList[0].ComponentName;
                // The result and acceptance limits use the component's own format string with the
                // invariant culture, so the decimal separator is a period whatever the machine's
                // locale.
                MyAnsw.ResultStr = InWB.QuantComponents.ComponentList[0].ComponentAnswerResult.ToString(InWB.QuantComponents.ComponentList[0].ComponentDecimalFormat, CultureInfo.InvariantCulture);
                // Uncertainty, unit and warning texts stay empty and the subtract factor is zero
                // for this single answer.
                MyAnsw.UncertaintyStr = "";
                MyAnsw.UnitStr = "";
                MyAnsw.PassFailLowerStr = InWB.QuantComponents.ComponentList[0].ComponentAcceptanceLo.ToString(InWB.QuantComponents.ComponentList[0].ComponentDecimalFormat, CultureInfo.InvariantCulture);
                MyAnsw.PassFailUpperStr = InWB.QuantComponents.ComponentList[0].ComponentAcceptanceHi.ToString(InWB.QuantComponents.ComponentList[0].ComponentDecimalFormat, CultureInfo.InvariantCulture);
                MyAnsw.WarningLowerStr = "";
                MyAnsw.WarningUpperStr = "";
                MyAnsw.DecimalDigits = InWB.QuantComponents.ComponentList[0].ComponentDecimals;
                MyAnsw.ReferenceSubtractFactor = 0.0f;

                // NaN is tested first because every comparison with NaN is false, so a NaN result
                // would otherwise reach the Pass branch. The limits are inclusive: with Lo 1.0 and
                // Hi 2.0, a result of 2.0 passes, 2.01 fails and 0.99 fails. PassFailStr takes the
                // localized resource text, while UntransPassFailStr always gets the fixed English
                // word.
                if (Double.IsNaN(InWB.QuantComponents.ComponentList[0].ComponentAnswerResult))
                {
                    MyAnsw.PassFailStr = Resources.IDS_Fail;
                    MyAnsw.UntransPassFailStr = "Fail";
                }
                else if (InWB.QuantComponents.ComponentList[0].ComponentAnswerResult < InWB.QuantComponents.ComponentList[0].ComponentAcceptanceLo)
                {
                    MyAnsw.PassFailStr = Resources.IDS_Fail;
                    MyAnsw.UntransPassFailStr = "Fail";
                }
                else if (InWB.QuantComponents.ComponentList[0].ComponentAnswerResult > InWB.QuantComponents.ComponentList[0].ComponentAcceptanceHi)
                {
                    MyAnsw.PassFailStr = Resources.IDS_Fail;
                    MyAnsw.UntransPassFailStr = "Fail";
                }
                else
                {
                    MyAnsw.PassFailStr = Resources.IDS_Pass;
                    MyAnsw.UntransPassFailStr = "Pass";
                }

                AnswerList.Add(MyAnsw);
            }
            else
            {

                // General path: components first, then measurements, then composites, and the
                // entries are appended to AnswerList in that order.
                for (int cmp = 0; cmp < NoOfComponents; ++cmp)
                {
                    // Instrument components produce no answer but still advance
                    // ComponentAddCounter, so a slot key reflects the component's position and not
                    // just the count of reported answers. Example: for components [Instrument,
                    // Answer] with pure contributions on, the Answer component's vector lands in
                    // key 602.
                    if (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Instrument)
                    {
                        ++ComponentAddCounter;
                        continue;
                    }
                    else if ((InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Answer) ||
                        (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Estimate) ||
                        (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Customer) ||
                        (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Result))
                    {
                        double Result;
                        double Uncertainty;
                        double SecondaryValue;
                        string OutStr;
                        string ResultString;
                        string ResultStr;
                        string PassFailStr;
                        string UntransPassFailStr;
                        string PreAcceptanceLowStr;
                        string PreAcceptanceHighStr;
                        string WarningLowStr;
                        string WarningHighStr;
                        string UncertaintyStr;
                        int Decimal;
                        bool Passed;

                        // The second argument selects the list that cmp indexes: 0 means
                        // components here, and the later calls pass 1 for measurements and 2 for
                        // composites. All formatted texts and numeric values come back through the
                        // out parameters.
                        MakeRepeatString(InWB, 0, cmp, AllowAlwaysPassSimulation, out OutStr, out ResultString, out ResultStr, out Result,
                            out UncertaintyStr, out Uncertainty, out PassFailStr, out UntransPassFailStr, out PreAcceptanceLowStr, out PreAcceptanceHighStr,
                            out WarningLowStr, out WarningHighStr, out SecondaryValue, out Decimal, out Passed);

                        MeasurementAnswers MyAnsw;
                        MyAnsw = new MeasurementAnswers();

                        MyAnsw.NameStr = InWB.QuantComponents.ComponentList[cmp].ComponentName;
                        MyAnsw.ResultStr = ResultStr;
                        MyAnsw.UncertaintyStr = UncertaintyStr;
                        MyAnsw.UnitStr = InWB.QuantComponents.ComponentList[cmp].ComponentUnitName;
                        MyAnsw.PassFailStr = PassFailStr;
                        MyAnsw.UntransPassFailStr = UntransPassFailStr;
                        MyAnsw.PassFailLowerStr = PreAcceptanceLowStr;
                        MyAnsw.PassFailUpperStr = PreAcceptanceHighStr;
                        MyAnsw.WarningLowerStr = WarningLowStr;
                        MyAnsw.WarningUpperStr = WarningHighStr;
                        MyAnsw.DecimalDigits = Decimal;
                        // Only component entries carry the processing's current subtract factor;
                        // measurement and composite entries leave ReferenceSubtractFactor unset.
                        MyAnsw.ReferenceSubtractFactor = InWB.QuantProcessing.ProcCurrentSubtractFactor;

                        AnswerList.Add(MyAnsw);

                        // MyCurrentAnswerStr follows the latest entry added in any of the three
                        // loops, so afterwards it holds the text of the last answer appended in
                        // this branch.
                        MyCurrentAnswerStr = ResultStr;

                        // A scaled spectrum is built only when a spectrum was supplied, pure
                        // spectrum contributions are nonzero and the component is not a Customer
                        // one. The counter advances even if nothing ends up stored, which leaves
                        // that key empty.
                        if (Spectrum != null &&
                            InWB.QuantGeneral.PureSpectrumContrib != 0 &&
                            InWB.QuantComponents.ComponentList[cmp].ComponentReportOption != ReportingTypes.Customer)
                        {
                            ++ComponentAddCounter;

                            IDataVector OutputVectorSub;
                            // Builds this component's scaled spectrum from its Result and
                            // Uncertainty; the two zero arguments are passed as is.
                            TQComputeScaledAnsSpectrum(QuantParmObject, cmp, 0, 0, Result, Uncertainty, out OutputVectorSub);
                            if (OutputVectorSub != null)
                            {
                                // Only a strictly positive result stores the vector; a zero or
                                // negative result leaves slot 600 + ComponentAddCounter empty.
                                if (Result > 0)
                                {
                                    Spectrum.SupportDataVectors.Add(600 + ComponentAddCounter, OutputVectorSub);
                                }
                            }
                        }
                    }
                }

                // Unlike components, measurements with the Customer option are not reported.
                for (int mea = 0; mea < NoOfMeasurements; ++mea)
                {
                    if (InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Answer ||
                        InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Estimate ||
                        InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Result)
                    {
                        double Result;
                        double Uncertainty;
                        double SecondaryValue;
                        string OutStr;
                        string ResultString;
                        string ResultStr;
                        string PassFailStr;
                        string UntransPassFailStr;
                        string PreAcceptanceLowStr;
                        string PreAcceptanceHighStr;
                        string WarningLowStr;
                        string WarningHighStr;
                        string UncertaintyStr;
                        int Decimal;
                        bool Passed;

                        MakeRepeatString(InWB, 1, mea, AllowAlwaysPassSimulation, out OutStr, out ResultString, out ResultStr, out Result,
                            out UncertaintyStr, out Uncertainty, out PassFailStr, out UntransPassFailStr, out PreAcceptanceLowStr, out PreAcceptanceHighStr,
                            out WarningLowStr, out WarningHighStr, out SecondaryValue, out Decimal, out Passed);

                        MeasurementAnswers MyAnsw;
                        MyAnsw = new MeasurementAnswers();

                        MyAnsw.NameStr = InWB.QuantMeasurements.MeasurementList[mea].MeasName;
                        MyAnsw.ResultStr = ResultStr;
                        MyAnsw.UncertaintyStr = UncertaintyStr;
                        MyAnsw.UnitStr = InWB.QuantMeasurements.MeasurementList[mea].MeasUnitName;
                        MyAnsw.PassFailStr = PassFailStr;
                        MyAnsw.UntransPassFailStr = UntransPassFailStr;
                        MyAnsw.PassFailLowerStr = PreAcceptanceLowStr;
                        MyAnsw.PassFailUpperStr = PreAcceptanceHighStr;
                        MyAnsw.WarningLowerStr = WarningLowStr;
                        MyAnsw.WarningUpperStr = WarningHighStr;
                        MyAnsw.DecimalDigits = Decimal;

                        // Measurement entries set no ReferenceSubtractFactor, and
                        // MyCurrentAnswerStr moves on to this measurement's text.
                        AnswerList.Add(MyAnsw);

                        MyCurrentAnswerStr = ResultStr;
                    }
                }

                // Runs up to the possibly capped NoOfComposites, so with composites off it visits
                // at most index 0.
                for (int cmp = 0; cmp < NoOfComposites; ++cmp)
                {
                    if (InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Answer ||
                        InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Estimate ||
                        InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Result)
                    {
                        double Result;
                        double Uncertainty;
                        double SecondaryValue;
                        string OutStr;
                        string ResultString;
                        string ResultStr;
                        string PassFailStr;
                        string UntransPassFailStr;
                        string PreAcceptanceLowStr;
                        string PreAcceptanceHighStr;
                        string WarningLowStr;
                        string WarningHighStr;
                        string UncertaintyStr;
                        int Decimal;
                        bool Passed;

                        MakeRepeatString(InWB, 2, cmp, AllowAlwaysPassSimulation, out OutStr, out ResultString, out ResultStr, out Result,
                            out UncertaintyStr, out Uncertainty, out PassFailStr, out UntransPassFailStr, out PreAcceptanceLowStr, out PreAcceptanceHighStr,
                            out WarningLowStr, out WarningHighStr, out SecondaryValue, out Decimal, out Passed);

                        MeasurementAnswers MyAnsw;
                        MyAnsw = new MeasurementAnswers();

                        MyAnsw.NameStr = InWB.QuantComposites.CompositeList[cmp].CompositeName;
                        // This is an exact double comparison with the sentinel value. Only when
                        // MakeRepeatString returns exactly that Result does the entry show
                        // ResultString instead of ResultStr.
                        if (Result == -7.049325E06)     // If the method context expression is not true... this to avoid printing highest value
                        {
                            MyAnsw.ResultStr = ResultString;
                        }
                        else
                        {
                            MyAnsw.ResultStr = ResultStr;
                        }
                        MyAnsw.UncertaintyStr = UncertaintyStr;
                        MyAnsw.UnitStr = InWB.QuantComposites.CompositeList[cmp].CompositeUnitName;
                        MyAnsw.PassFailStr = PassFailStr;
                        MyAnsw.UntransPassFailStr = UntransPassFailStr;
                        MyAnsw.PassFailLowerStr = PreAcceptanceLowStr;
                        MyAnsw.PassFailUpperStr = PreAcceptanceHighStr;
                        MyAnsw.WarningLowerStr = WarningLowStr;
                        MyAnsw.WarningUpperStr = WarningHighStr;
                        MyAnsw.DecimalDigits = Decimal;

                        AnswerList.Add(MyAnsw);

                        // Shifts the answer history only from the second composite index on. Trace
                        // for composites A, B, C at indexes 0, 1, 2: after index 0, current is A;
                        // after index 1, previous is A and current is B; after index 2,
                        // previous-before-previous is A, previous is B and current is C. If index
                        // 0 is not reported, the first shift moves in whatever text the earlier
                        // loops left as current.
                        if (cmp > 0)
                        {
                            MyPreviousBeforePreviousAnswerStr = MyPreviousAnswerStr;
                            MyPreviousAnswerStr = MyCurrentAnswerStr;
                        }

                        // Current is updated after the shift, so the next composite's shift moves
                        // this text into the previous slot.
                        MyCurrentAnswerStr = ResultStr;
                    }
                }
            }

            // AttachPathlengthToSpectrum

            if (AttachPathlengthToSpec == true)
            {
                // The flag becomes true only when both earlier texts have been set (neither is the
                // "-1000.0" marker) and they match as strings. Example: "1.25" and "1.25" give
                // true; "1.25" and "-1000.0" give false.
                if (!((MyPreviousAnswerStr.Equals("-1000.0")) ||
                    (MyPreviousBeforePreviousAnswerStr.Equals("-1000.0"))) &&
                    (MyPreviousAnswerStr.Equals(MyPreviousBeforePreviousAnswerStr)))
                {
                    AreTwoPreviousTheSame = true;
                }
                // Receives the last answer text, the one before it and the equality flag worked
                // out above.
                AttachPathlengthToSpectrum(InWB, Spectrum, MyCurrentAnswerStr, MyPreviousAnswerStr, AreTwoPreviousTheSame);
            }
            if (AttachAbsorptivityToSpec == true)
            {
                AttachAbsorptivityToSpectrum(InWB, Spectrum, MyCurrentAnswerStr);
            }
            if (AttachAnswersToSpec == true)
            {
                // Gets the finished AnswerList, so this call has to come after all three loops
                // have run.
                AttachAnswersToSpectrum(InWB, Spectrum, AnswerList);
            }

            // Once the parameter object is resolved the method returns true; nothing in the loops
            // changes that result.
            return true;
        }

        /// <summary>
        /// Save Measure Answers
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        /// <param name="AnswerList">Output list of answers</param>
        /// <returns> </returns>
        public bool SaveMeasureAnswers(IQuantParameters QuantParmObject, out List<MeasurementAnswers> AnswerList)
        {
            // Passing a null spectrum skips the support-vector cleanup, the scaled spectra and the
            // attach steps, and only the list is built.
            return SaveMeasureAnswers(QuantParmObject, null, out AnswerList);
        }

        /// <summary>
        /// Save Reportable Structure
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        /// <param name="ReportableStruct">Output List of answers</param>
        /// <returns> </returns>
        public bool SaveReportableStructure(IQuantParameters QuantParmObject, out List<MeasurementAnswers> ReportableStruct)
        {
            // Builds entries with the same selection, order and composite cap as the general path
            // of SaveMeasureAnswers, but with names, units and decimals only and every text field
            // empty. It does not single out the NTDQ case.
            ReportableStruct = new List<MeasurementAnswers>();
            UVQuantParamObject InWB;

            if (QuantParmObject == null)
            {
                InWB = m_QuantParamObject as UVQuantParamObject;
            }
            else
            {
                InWB = QuantParmObject as UVQuantParamObject;
            }
            if (InWB == null)
            {
                return false;
            }

            int NoOfComponents = InWB.QuantComponents.NumberComponents;
            int NoOfMeasurements = InWB.QuantMeasurements.NumberMeasurements;
            int NoOfComposites = InWB.QuantComposites.NumberComposites;

            #region SVERHACK... This doesn't belong here.
            // This cap must match the ones in SaveMeasureAnswers and SaveReportableAnswers, or the
            // lists stop lining up entry for entry.
            if (!InWB.QuantGeneral.UseComposites)
            {
                // This is a bit of an SVE hack here
                // If we are calibrating for pathlength or dualbeampathlength, we can have many composites in the method
                // but we only want to show the pathlengh composite.
                // The SVE hack to show it is the last composite.
                if ((NoOfComposites >= 1) && (InWB.QuantGeneral.MethodCalibrationType ==
                       (short)CalibrationTypes.CalibrationPathlength))
                {
                    NoOfComposites = 1;      // show the last composite
                }
                else
                {
                    NoOfComposites = 0;      // don't use composites at all.
                }
            }
            #endregion

            for (int cmp = 0; cmp < NoOfComponents; ++cmp)
            {
                if ((InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Answer) ||
                    (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Estimate) ||
                    (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Customer) ||
                    (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Result))
                {
                    MeasurementAnswers MyAnsw;
                    MyAnsw = new MeasurementAnswers();

                    MyAnsw.NameStr = InWB.QuantComponents.ComponentList[cmp].ComponentName;
                    MyAnsw.UnitStr = InWB.QuantComponents.ComponentList[cmp].ComponentUnitName;
                    // Decimals come straight from the component settings here, not from
                    // MakeRepeatString.
                    MyAnsw.DecimalDigits = InWB.QuantComponents.ComponentList[cmp].ComponentDecimals;
                    // Text fields are set to empty strings rather than left null, and the subtract
                    // factor is zero for every entry.
                    MyAnsw.ResultStr = "";
                    MyAnsw.UncertaintyStr = "";
                    MyAnsw.PassFailStr = "";
                    MyAnsw.UntransPassFailStr = "";
                    MyAnsw.PassFailLowerStr = "";
                    MyAnsw.PassFailUpperStr = "";
                    MyAnsw.ReferenceSubtractFactor = 0.0f;
                    MyAnsw.WarningLowerStr = "";
                    MyAnsw.WarningUpperStr = "";

                    ReportableStruct.Add(MyAnsw);
                }
            }

            // Measurements use the same three options as in SaveMeasureAnswers; Customer is again
            // excluded.
            for (int mea = 0; mea < NoOfMeasurements; ++mea)
            {
                if (InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Answer ||
                    InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Estimate ||
                    InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Result)
                {
                    MeasurementAnswers MyAnsw;
                    MyAnsw = new MeasurementAnswers();

                    MyAnsw.NameStr = InWB.QuantMeasurements.MeasurementList[mea].MeasName;
                    MyAnsw.UnitStr = InWB.QuantMeasurements.MeasurementList[mea].MeasUnitName;
                    // Decimals come from the measurement's own setting.
                    MyAnsw.DecimalDigits = InWB.QuantMeasurements.MeasurementList[mea].MeasDecimals;
                    MyAnsw.ResultStr = "";
                    MyAnsw.UncertaintyStr = "";
                    MyAnsw.PassFailStr = "";
                    MyAnsw.UntransPassFailStr = "";
                    MyAnsw.PassFailLowerStr = "";
                    MyAnsw.PassFailUpperStr = "";
                    MyAnsw.ReferenceSubtractFactor = 0.0f;
                    MyAnsw.WarningLowerStr = "";
                    MyAnsw.WarningUpperStr = "";

                    ReportableStruct.Add(MyAnsw);
                }
            }

            // Composites are visited up to the capped count, as in the other two builders.
            for (int cmp = 0; cmp < NoOfComposites; ++cmp)
            {
                if (InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Answer ||
                    InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Estimate ||
                    InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Result)
                {
                    MeasurementAnswers MyAnsw;
                    MyAnsw = new MeasurementAnswers();

                    MyAnsw.NameStr = InWB.QuantComposites.CompositeList[cmp].CompositeName;
                    MyAnsw.UnitStr = InWB.QuantComposites.CompositeList[cmp].CompositeUnitName;
                    // Decimals come from the composite's own setting.
                    MyAnsw.DecimalDigits = InWB.QuantComposites.CompositeList[cmp].CompositeDecimals;
                    MyAnsw.ResultStr = "";
                    MyAnsw.UncertaintyStr = "";
                    MyAnsw.PassFailStr = "";
                    MyAnsw.UntransPassFailStr = "";
                    MyAnsw.PassFailLowerStr = "";
                    MyAnsw.PassFailUpperStr = "";
                    MyAnsw.ReferenceSubtractFactor = 0.0f;
                    MyAnsw.WarningLowerStr = "";
                    MyAnsw.WarningUpperStr = "";

                    ReportableStruct.Add(MyAnsw);
                }
            }

            // Returns true whenever the parameter object resolved, even if no entry qualified and
            // the list is empty.
            return true;
        }

        /// <summary>
        /// Save Reportable Answers
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        /// <param name="AddUnit">Internal</param>
        /// <param name="ReportableList">Output list of strings</param>
        /// <returns> </returns>
        public bool SaveReportableAnswers(IQuantParameters QuantParmObject, bool AddUnit, out List<string> ReportableList)
        {
            // Produces one header string per reported item, in the same order and with the same
            // selection as the other two builders.
            ReportableList = new List<string>();
            UVQuantParamObject InWB;

            if (QuantParmObject == null)
            {
                InWB = m_QuantParamObject as UVQuantParamObject;
            }
            else
            {
                InWB = QuantParmObject as UVQuantParamObject;
            }
            if (InWB == null)
            {
                return false;
            }

            int NoOfComponents = InWB.QuantComponents.NumberComponents;
            int NoOfMeasurements = InWB.QuantMeasurements.NumberMeasurements;
            int NoOfComposites = InWB.QuantComposites.NumberComposites;

            #region SVERHACK... This doesn't belong here.
            if (!InWB.QuantGeneral.UseComposites)
            {
                // This is a bit of an SVE hack here
                // If we are calibrating for pathlength or dualbeampathlength, we can have many composites in the method
                // but we only want to show the pathlengh composite.
                // The SVE hack to show it is the last composite.
                if ((NoOfComposites >= 1) && (InWB.QuantGeneral.MethodCalibrationType == (short)CalibrationTypes.CalibrationPathlength))
                {
                    NoOfComposites = 1;      // show the last composite
                }
                else
                {
                    NoOfComposites = 0;      // don't use composites at all.
                }
            }
            #endregion

            string OutStr;

            for (int cmp = 0; cmp < NoOfComponents; ++cmp)
            {
                if ((InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Answer) ||
                    (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Estimate) ||
                    (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Customer) ||
                    (InWB.QuantComponents.ComponentList[cmp].ComponentReportOption == ReportingTypes.Result))
                {
                    OutStr = InWB.QuantComponents.ComponentList[cmp].ComponentName;
                    // The unit is appended in parentheses only when AddUnit is true and the unit
                    // text is non-empty; for example "Water" with unit "%" becomes "Water (%)",
                    // and with an empty unit stays "Water". The unit name must not be null because
                    // its Length is read.
                    if (AddUnit == true &&
                        InWB.QuantComponents.ComponentList[cmp].ComponentUnitName.Length > 0)
                    {
                        OutStr = OutStr + " (" + InWB.QuantComponents.ComponentList[cmp].ComponentUnitName + ")";
                    }
                    ReportableList.Add(OutStr);
                }
            }

            for (int mea = 0; mea < NoOfMeasurements; ++mea)
            {
                if (InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Answer ||
                    InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Estimate ||
                    InWB.QuantMeasurements.MeasurementList[mea].MeasReportOption == ReportingTypes.Result)
                {
                    OutStr = InWB.QuantMeasurements.MeasurementList[mea].MeasName;
                    // Measurements follow the same unit rule as components.
                    if (AddUnit == true &&
                        InWB.QuantMeasurements.MeasurementList[mea].MeasUnitName.Length > 0)
                    {
                        OutStr = OutStr + " (" + InWB.QuantMeasurements.MeasurementList[mea].MeasUnitName + ")";
                    }
                    ReportableList.Add(OutStr);
                }
            }

            for (int cmp = 0; cmp < NoOfComposites; ++cmp)
            {
                if (InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Answer ||
                    InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Estimate ||
                    InWB.QuantComposites.CompositeList[cmp].CompositeReportOption == ReportingTypes.Result)
                {
                    OutStr = InWB.QuantComposites.CompositeList[cmp].CompositeName;
                    // Composites follow the same unit rule as components.
                    if (AddUnit == true &&
                        InWB.QuantComposites.CompositeList[cmp].CompositeUnitName.Length > 0)
                    {
                        OutStr = OutStr + " (" + InWB.QuantComposites.CompositeList[cmp].CompositeUnitName + ")";
                    }
                    ReportableList.Add(OutStr);
                }
            }

            // Returns true whenever the parameter object resolved, even if no names were added.
            return true;
        }

        /// <summary>
        /// Save Reportable Answers
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        /// <param name="ReportableList">Output list of strings</param>
        /// <returns> </returns>
        public bool SaveReportableAnswers(IQuantParameters QuantParmObject, out List<string> ReportableList)
        {
            // This overload always appends units.
            return SaveReportableAnswers(QuantParmObject, true, out ReportableList);
        }

        /// <summary>
        /// Causes whole method to fail quant pass if one of the components fails during the measure
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        public bool PassIfOneFails(IQuantParameters QuantParmObject)
        {
            // Resolves the parameter object the same way as the builders, so with a null argument
            // the change lands on the instance's own parameter object.
            UVQuantParamObject InWB;

            if (QuantParmObject == null)
            {
                InWB = m_QuantParamObject as UVQuantParamObject;
            }
            else
            {
                InWB = QuantParmObject as UVQuantParamObject;
            }
            if (InWB == null)
            {
                return false;
            }

            // Only sets the AllButOnePass mode on the resolved object; the mode takes effect in
            // whatever code later reads that field.
            InWB.QuantGeneral.AllButOnePass = (short)AllButOnePassTypes.PassIfOneFails;

            // Returns false only when no UV parameter object could be resolved.
            return true;
        }

        /// <summary>
        /// Reads a C# TQ Method file
        /// </summary>
        /// <param name="FileName">Method's Filename</param>
        /// <param name="ErrorList">Return list of parsing error/warnings</param>
        /// <returns><see cref="QuantInterfaces.IQuantParameters" /> object</returns>
        public virtual IQuantParameters ReadTQMethod(string FileName, out List<string> ErrorList)
        {
            // The base version returns null and leaves ErrorList null, so callers must check both
            // before use.
            ErrorList = null;
            return null;
        }

        /// <summary>
        /// Reads a C# TQ Method file.
        /// </summary>
        /// <param name="FileName">Method's Filename</param>
        /// <param name="IsSimulated">True if reading in simulated. Quant will update pass/fail status</param>
        /// <param name="ErrorList">Return list of parsing error/warnings</param>
        /// <returns><see cref="QuantInterfaces.IQuantParameters" /> object</returns>
        public virtual IQuantParameters ReadTQMethod(string FileName, bool IsSimulated, out List<string> ErrorList)
        {
            // As in the other overload, the base version gives null for both the result and
            // ErrorList whatever IsSimulated is.
            ErrorList = null;
            return null;
        }

        /// <summary>
        /// Writes TQ Method to a C# flatfile
        /// </summary>
        /// <param name="QuantParmObject">IQuantParameter Object</param>
        /// <param name="FileName">Method's Filename</param>
        /// <param name="ErrorList">Return list of parsing error/warnings</param>
        /// <returns>True if successful</returns>
        public virtual bool WriteTQMethod(IQuantParameters QuantParmObject, string FileName, out List<string> ErrorList)
        {
            // The base version writes nothing, returns false and leaves ErrorList null.
            ErrorList = null;
            return false;
        }

        /// <summary>
        /// Read TQ Atmospheric Method
        /// </summary>
        /// <param name="Resolution">The nominal resolution</param>
        /// <param name="ZeroFills">The nominal zero fields</param>
        /// <param name="Apodization">The nominal apodization</param>
        /// <param name="PhaseCorrection">The nominal phase correction</param>
        /// <param name="FilePath">The directory location of the TQ Atmospheric file</param>
        /// <param name="FileName">The suggested filename of the DXR2 spectral component</param>
        /// <param name="ErrorList">Return list of parsing error/warnings</param>
        /// <returns> QuantParameters object </returns>
        public virtual IQuantParameters ReadTQAtmosphericMethod(double Resolution, int ZeroFills,
                ApodizationTypes Apodization, PhaseCorrectionTypes PhaseCorrection, string FilePath, out string FileName,
                out List<string> ErrorList)
        {
            // FileName comes back as an empty string rather than null, while ErrorList and the
            // result are both null.
            FileName = "";
            ErrorList = null;
            return null;
        }

        /// <summary>
        /// Does TQ Method support standards
        /// </summary>
        /// <param name="QuantParameters">The IQuantParameters</param>
        /// <returns> True or false</returns>
        public virtual bool DoesTQMethodSupportStandards(IQuantParameters QuantParameters)
        {
            // The base version reports no standards support for any parameters.
            return false;
        }

        /// <summary>
        /// Get TQ Measurement Wavenumber Range
        /// </summary>
        /// <param name="QuantParameters">The IQuantParameters</param>
        /// <param name="StartRange">Output actual starting Wavenumber</param>
        /// <param name="EndRange">Output actual ending Wavenumber</param>
        /// <returns> True or false</returns>
        public virtual bool TQMeasurementRange(IQuantParameters QuantParameters, out double StartRange, out double EndRange)
        {
            // Both ends are set to -1.0 and the method returns false, so callers must check the
            // return value before using the range.
            StartRange = -1.0;
            EndRange = -1.0;
            return false;
        }

        #endregion

        #region Events
        /// <summary>
        /// On C Net Quant Change Event
        /// </summary>
        public event QuantMethodChangedHandler OnQuantMethodChangedHandler;

        #endregion

        #region Additional test logging
#pragma warning disable 0169, 0649
        /// <summary>
        /// The verbatim string keeps its backslashes literal, so the path needs no escaping.
        /// </summary>
        private string folder = @"c:\ProgramData\Brimerel Scientific\Logs\";
#pragma warning restore 0169, 0649
        #endregion

    }
}
