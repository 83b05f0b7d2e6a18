/*============================================================
**
** Class:  BaseQuantMethod
**
** Purpose: Record results from a Quant calculation for 
**          inclusion spectrum output headers
**
===========================================================*/

using System;
using System.Diagnostics.CodeAnalysis;

using BasicMathOperations;
using CommandInterfaces;
using CommandEngine;
using DataVectorBaseItems;
using DataVectorInterfaces;
using DataVectorOperations;
using DataVectorResources;
using EquationParser;
using IRSpectra;
using LBReader;
using Quant.Properties;
using QuantInterfaces;
using QuantFileFormat;
using NorleriaDefines;
using NorleriaUtilities;
using SPAFormat;

#region --- General Method

namespace Quant
{
    /// <summary>
    /// Variables and methods for recording a quantitative calculation
    /// result for inclusion spectrum output headers
    /// </summary>
    public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
    {
        /// <summary>
        /// Fills in the object that is used to save results from the
        /// evaluation performed by the quant method.
        /// </summary>
        /// <param name="QuantParameters">Parameter object</param>
        /// <param name="MethodTitle">Title of the method</param>
        /// <param name="ResultClassName">Result class name</param>
        /// <returns>true - object filled; false - unable to fill it or nothing filled</returns>
        public bool FillInReport(IQuantParameters QuantParameters,
            string MethodTitle, string ResultClassName)
        {
            // Parameters come from the argument when one is given, otherwise from the stored
            // m_QuantParamObject. In both cases the `as` cast yields null when the object is not a
            // UVQuantParamObject, and every count and list below is read through the chosen
            // object.
            UVQuantParamObject quantParams;
            if (QuantParameters == null)
                quantParams = m_QuantParamObject as UVQuantParamObject;
            else
                quantParams = QuantParameters as UVQuantParamObject;
            // Decimal count for the measurement and composite raw entries. It is assigned again
            // before each use, so no value carries over from one item to the next.
            int dim;
            // ncomps bounds the component loop and also shapes labels: with more than one
            // component, the untranslated name label carries the group's translated prefix instead
            // of the bare name text.
            int ncomps = quantParams.QuantComponents.NumberComponents;
            int nregns = quantParams.QuantRegions.NumberRegions;
            int nmeass = quantParams.QuantMeasurements.NumberMeasurements;
            // The composite count may be cut back just below when composites are switched off in
            // the general settings.
            int ncmpts = quantParams.QuantComposites.NumberComposites;
            // With UseComposites off, the composite section is skipped unless the calibration type
            // is 4 and at least one composite exists; then only the first composite is reported.
            // For example, 3 composites with calibration type 4 give ncmpts = 1, while any other
            // type gives 0.
            if (!quantParams.QuantGeneral.UseComposites)
            {
                if ((ncmpts >= 1) && (quantParams.QuantGeneral.MethodCalibrationType == 4))
                    ncmpts = 1;
                else
                    ncmpts = 0;
            }

            // first make object
            PluginManager resPluginMgr = new PluginManager();
            // The result container is a plugin picked by ResultClassName through the
            // PluginManager. If the created object is null or does not implement ISpectrumResults,
            // the method returns false before any parameter is changed, and m_QuantResults keeps
            // what it held before.
            ISpectrumResults resultPlugin = resPluginMgr.CreatePluginObjectByClassName(ResultClassName) as ISpectrumResults;
            if (resultPlugin == null)
                return false;

            // Title comes from the caller; the description is fixed text for this general method.
            resultPlugin.MethodTitle = MethodTitle;
            resultPlugin.MethodDescription = "General method";

            // Number of repeat measurements per sample: replicates plus multiplets minus one, so a
            // multiplet set counts as one replicate. For example, 3 replicates with 1 multiplet
            // give 3, 1 replicate with 2 multiplets give 2, and 1 with 1 gives 1. A result of 1
            // suppresses every averaging, standard deviation and %CV entry, since those need
            // numreps > 1.
            int numreps = quantParams.QuantGeneral.SampleReplicates + quantParams.QuantGeneral.SampleMultiplets - 1;   /* multiplets count one! */
            // Shared by all three loops. The post-correction factor entry is written at most once
            // per call, into the first reported group that reaches that step while the
            // post-correct option is active, looking at components first, then measurements, then
            // composites.
            bool postDone = true;       // turn to false if over
            int qntcount = 0;
            // Each component becomes one result group. The displayed entries depend on its report
            // option and flags, but the raw entries at the end of the loop body are added for
            // every component.
            for (int comp = 0; comp < ncomps; comp++)
            {
                // An empty result type or translated type falls back to the component name. The
                // assignment writes into the parameter object itself, so the defaults remain after
                // this call returns.
                if (quantParams.QuantComponents.ComponentList[comp].ComponentResultType.Length == 0)
                    quantParams.QuantComponents.ComponentList[comp].ComponentResultType =
                        quantParams.QuantComponents.ComponentList[comp].ComponentName;
                if (quantParams.QuantComponents.ComponentList[comp].ComponentResultTypeTranslate.Length == 0)
                    quantParams.QuantComponents.ComponentList[comp].ComponentResultTypeTranslate =
                        quantParams.QuantComponents.ComponentList[comp].ComponentName;
                // groupName is the key of this component's group and the prefix of each item key;
                // for example, "Water" gives "WaterName" and "WaterUnit". groupTranslate is the
                // prefix of the displayed labels.
                string groupName = quantParams.QuantComponents.ComponentList[comp].ComponentResultType;
                string groupTranslate = quantParams.QuantComponents.ComponentList[comp].ComponentResultTypeTranslate;
                // transStr holds the translated label of whichever entry is being built and is
                // overwritten before most entries.
                string transStr = string.Empty;
                string rptStr = "";

                // The group is created first; every AddItemToGroup call in this iteration refers
                // to it by groupName.
                resultPlugin.AddNewGroup(groupName, groupTranslate);

                // Initial value only. numDecimals is reassigned after the report block and used
                // for the corrected and uncorrected raw entries, while the reported values use
                // dfltDecimals from MakeRepeatString.
                int numDecimals = quantParams.QuantComponents.ComponentList[comp].ComponentDecimals;

                // Filled by MakeRepeatString below. This loop reads answerStr and answerDbl for
                // the answer entries, repeatStr for averaging, stdDev for the spread entries,
                // passFail and passFailResult for acceptance, and dfltDecimals for numeric
                // precision.
                string repeatStr;
                string rawResultStr;
                string answerStr;
                double answerDbl;
                string unitStr;
                double stdErr;
                string passFail;
                string passFailResult;
                string clGen, uclGen;
                string dLim;
                string lodStr;
                double stdDev;
                int dfltDecimals;
                bool useConcentration;
                // Section code 0 selects the component list; the measurement loop passes 1 and the
                // composite loop 2, and comp picks the entry. Here the call runs before the report
                // option is checked, and the raw entries after the report block read answerStr,
                // answerDbl and dfltDecimals from it.
                MakeRepeatString(quantParams, 0, comp, false,
                                out repeatStr, out rawResultStr, out answerStr, out answerDbl,
                                out unitStr, out stdErr, out passFail, out passFailResult, out clGen,
                                out uclGen, out dLim, out lodStr, out stdDev,
                                out dfltDecimals, out useConcentration);

                // Only these four report options produce the displayed entries; any other option
                // still leaves the group holding its raw entries. Components accept Averaging
                // here, which the measurement and composite loops do not.
                if ((quantParams.QuantComponents.ComponentList[comp].ComponentReportOption == ReportingTypes.Normal) ||
                    (quantParams.QuantComponents.ComponentList[comp].ComponentReportOption == ReportingTypes.Averaging) ||
                    (quantParams.QuantComponents.ComponentList[comp].ComponentReportOption == ReportingTypes.AverageOnly) ||
                     (quantParams.QuantComponents.ComponentList[comp].ComponentReportOption == ReportingTypes.ReplicatesOnly))
                {
                    qntcount++;     // only do it for lines to display
                    ReportingOptions reportOpt;
                    // The reporting flags form a bit set. The Results bit decides whether the main
                    // answer entry is added, and the Answer bit chooses a plain label over one
                    // with an average prefix and a unit.
                    ReportingOptions incAnswer = quantParams.QuantComponents.ComponentList[comp].ComponentReportNameOfComponent;
                    // Non-zero exactly when the Results bit is set in the component's flags.
                    int inAnswer = (int)incAnswer & (int)ReportingOptions.Results;
                    reportOpt = incAnswer & ReportingOptions.Answer;
                    // When set, the UnitSymbol bit suppresses the liquid and solid extinction
                    // coefficient entries in the Calculation section below.
                    ReportingOptions unitSymbol;
                    unitSymbol = incAnswer & ReportingOptions.UnitSymbol;
                    // When the Answer bit is clear, an empty but non-null predicted unit or unit
                    // name switches to the plain label anyway. For example, a predicted unit of ""
                    // with a unit name of "kg" still gives the plain label. A null unit leaves the
                    // choice unchanged.
                    if (reportOpt == 0)
                    {
                        string unitPrediction = quantParams.QuantComponents.ComponentList[comp].ComponentUnitPrediction;
                        string unitName = quantParams.QuantComponents.ComponentList[comp].ComponentUnitName;
                        if ((unitPrediction != null) && (unitPrediction.Length == 0))
                            reportOpt = ReportingOptions.Answer;
                        if ((unitName != null) && (unitName.Length == 0))
                            reportOpt = ReportingOptions.Answer;
                    }

                    if (inAnswer != 0)
                    {
                        // Number of stored repeat results for this component; a count above one
                        // adds the average prefix to the unit-style label.
                        int answerrcnt = quantParams.QuantComponents.ComponentList[comp].SampleRepeatResults.Count;
                        if (reportOpt == ReportingOptions.Answer)
                        {
                            // Plain label: the translated group name alone, with the group name as
                            // both item key and untranslated label. The component's NaN reason is
                            // passed along with the answer string and value.
                            transStr = groupTranslate;
                            QuantUtilities.AddResultAnsToResultContainer(quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType,
                                answerStr, resultPlugin, groupName, groupName, transStr, transStr,
                                answerDbl, dfltDecimals);
                        }
                        else
                        {
                            // Unit-style label. For example, groupTranslate "Water" with three
                            // repeat results and predicted unit "%" gives the average resource
                            // text followed by "Water (%)". The predicted unit wins over the unit
                            // name, and a unit made of a single space is not appended.
                            string rpt = groupTranslate;
                            if (answerrcnt > 1)
                                rpt = Resources.IDS_Average + " " + rpt;
                            string transUnit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitPrediction;
                            if ((transUnit == null) || (transUnit.Length == 0))
                                transUnit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitName;
                            if ((transUnit != null) && (transUnit.Length > 0) && (transUnit != " "))
                                rpt = rpt + " (" + transUnit + ")";
                            QuantUtilities.AddResultAnsToResultContainer(quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType,
                                answerStr, resultPlugin, groupName, groupName, rpt, rpt,
                                answerDbl, dfltDecimals);
                        }

                        // X value entry only when one was computed, that is, when the value is not
                        // NaN.
                        if (!double.IsNaN(quantParams.QuantComponents.ComponentList[comp].ComponentAnswerXValue))
                        {
                            double xVal = quantParams.QuantComponents.ComponentList[comp].ComponentAnswerXValue;
                            // n becomes the decimal count. Starting at 100000, the bound is
                            // divided by ten while xVal is still below it, at most 7 times. For
                            // example, 1234.5 stops at bound 1000 with n = 2, 0.5 stops at bound
                            // 0.1 with n = 6, 200000 gives 0, and 0.05 or any negative value
                            // reaches the cap of 7.
                            int n = 0;
                            for (double b = 100000; xVal < b && n < 7; b /= 10, n++)
                                ;
                            // Label is the translated name followed by the X-value text; the key
                            // is groupName + "XValue".
                            transStr = groupTranslate + " " + Resources.IDS_XValue;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "XValue", Resources.IDS_XValue, transStr, xVal, n);
                        }
                    }

                    // The MaterialName flag adds the bare component name. The untranslated label
                    // carries the group prefix only when the method has more than one component.
                    if ((incAnswer & ReportingOptions.MaterialName) != 0)
                    {
                        transStr = groupTranslate + " " + Resources.IDS_TransName;
                        resultPlugin.AddItemToGroup(groupName,
                            groupName + "Name", ncomps > 1 ? transStr : Resources.IDS_TransName, transStr,
                            quantParams.QuantComponents.ComponentList[comp].ComponentName, 0);
                    }

                    // The same flag adds a second item under the same key groupName + "Name", this
                    // time the name with its unit in parentheses, for example "Water (%)"; the
                    // predicted unit is tried first, then the unit name. transStr still holds the
                    // label set in the block above. How a repeated key is stored is up to the
                    // result plugin.
                    if ((incAnswer & ReportingOptions.MaterialName) != 0)
                    {
                        string unit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitPrediction;
                        if ((unit == null) || (unit.Length == 0))
                            unit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitName;
                        if ((unit != null) && (unit.Length > 0))
                            unit = quantParams.QuantComponents.ComponentList[comp].ComponentName + " (" + unit + ")";
                        else
                            unit = quantParams.QuantComponents.ComponentList[comp].ComponentName;
                        resultPlugin.AddItemToGroup(groupName,
                           groupName + "Name", ncomps > 1 ? transStr : Resources.IDS_TransName, transStr,
                           unit, 0);
                    }

                    // The unit entry needs both the Answer and Results bits in the raw flags; the
                    // empty-unit adjustment made to reportOpt above has no effect here. Only
                    // components after the first, in a method with several components, get the
                    // prefixed untranslated label; the first component keeps the bare unit text.
                    if (((incAnswer & ReportingOptions.Answer) != 0) && ((incAnswer & ReportingOptions.Results) != 0))
                    {
                        transStr = groupTranslate + " " + Resources.IDS_TransUnit;
                        string transStr2;
                        if ((ncomps > 1) && (comp > 0))
                            transStr2 = transStr;
                        else
                            transStr2 = Resources.IDS_TransUnit;
                        // Predicted unit first, then unit name; no entry is added when both are
                        // null or empty.
                        string unit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitPrediction;
                        if ((unit == null) || (unit.Length == 0))
                            unit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitName;
                        if ((unit != null) && (unit.Length > 0))
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Unit", transStr2, transStr, unit, 0);
                    }

                    // Answer and unit in one string; for example, answerStr "4.52" and unit "%"
                    // give "4.52 %". Nothing is added when no unit is available.
                    if ((incAnswer & ReportingOptions.AnswerAndUnit) != 0)
                    {
                        string unit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitPrediction;
                        if ((unit == null) || (unit.Length == 0))
                            unit = quantParams.QuantComponents.ComponentList[comp].ComponentUnitName;
                        if ((unit != null) && (unit.Length > 0))
                        {
                            // The translated label gets the and-unit suffix only when both the
                            // Results and Answer bits are set; otherwise it is the bare translated
                            // name.
                            transStr = groupTranslate;
                            if (((incAnswer & ReportingOptions.Results) != 0) && ((incAnswer & ReportingOptions.Answer) != 0))
                                transStr = groupTranslate + " " + Resources.IDS_TransAndUnit;
                            string transStr2 = answerStr + " " + unit;
                            // A recorded NaN reason takes precedence over the numeric check. The
                            // reason text is appended after " - ", except for BadUnit, which
                            // replaces the whole string with the invalid-unit text. A reason not
                            // listed here leaves the string ending in " - ".
                            if (quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType != WhyANaN.None)
                            {
                                string transStr3 = transStr2 + " - ";
                                if (quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType == WhyANaN.ExceedsLow)
                                    transStr3 += Resources.IDS_OutOfRangeLow;
                                else if (quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType == WhyANaN.ExceedsHigh)
                                    transStr3 += Resources.IDS_OutOfRangeHigh;
                                else if (quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType == WhyANaN.BadUnit)
                                    transStr3 = Resources.IDS_InvalidUnit;
                                else if (quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType == WhyANaN.ExceedsHighNormal)
                                    transStr3 += Resources.IDS_AcceptanceHigh;
                                else if (quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType == WhyANaN.ExceedsLowNormal)
                                    transStr3 += Resources.IDS_AcceptanceLow;
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "AndUnit", groupTranslate, transStr, transStr3, 0);
                            }
                            else if (BasicMathTools.IsNaN(answerDbl))
                            {
                                // Without a NaN reason, a NaN answer is shown as the uncomputable
                                // text instead of a number.
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "AndUnit", groupTranslate, transStr, Resources.IDS_UncomputableValue, 0);
                            }
                            else
                            {
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "AndUnit", groupTranslate, transStr, transStr2, 0);
                            }
                        }
                    }

                    // The uncertainty entry appears only for a value of zero or more, so a
                    // negative or NaN uncertainty omits it. The text shown is the preformatted
                    // ComponentUncertaintyString, not the number itself.
                    if ((incAnswer & ReportingOptions.Uncertainty) != 0)
                    {
                        double uncertaintyValue = quantParams.QuantComponents.ComponentList[comp].ComponentUncertaintyResult;
                        if ((uncertaintyValue >= 0.0) && (!Double.IsNaN(uncertaintyValue)))
                        {
                            transStr = groupTranslate + " " + Resources.IDS_TransUncertainty;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Uncertainty", Resources.IDS_TransUncertainty, transStr, 
                                quantParams.QuantComponents.ComponentList[comp].ComponentUncertaintyString, 0);
                        }
                    }

                    // The pass/fail text from MakeRepeatString is written back into the component
                    // before it is tested, so the parameter object keeps the latest text. An empty
                    // text adds neither entry.
                    if ((incAnswer & ReportingOptions.PassFail) != 0)
                    {
                        quantParams.QuantComponents.ComponentList[comp].ComponentPassFailString = passFail;
                        if (quantParams.QuantComponents.ComponentList[comp].ComponentPassFailString.Length > 0)
                        {
                            transStr = groupTranslate + " " + Resources.IDS_TransPassFail;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Pass/Fail", Resources.IDS_TransPassFail, transStr,
                                quantParams.QuantComponents.ComponentList[comp].ComponentPassFailString, 0);
                            // Second entry with a fixed untranslated label, holding passFailResult
                            // next to the translated pass/fail text.
                            transStr = groupTranslate + " Pass/Fail result";
                            resultPlugin.AddItemToGroup(groupName, groupName + "Pass/FailNoTrans", "Pass/Fail result", transStr, passFailResult, 0);
                        }
                    }

                    // Calculation flag: the constants shown depend on the extinction coefficient
                    // type. Types other than the five checked here add nothing.
                    if ((incAnswer & ReportingOptions.Calculation) != 0)
                    {
                        if (quantParams.QuantComponents.ComponentList[comp].ComponentUseExtinction == ExtinctionCoefficientTypes.latentU)
                        {
                            // latentU adds a type entry with the factor text, then the factor
                            // value to 2 decimals.
                            transStr = groupTranslate + " " + Resources.IDS_TransFactorType;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "FactorType", Resources.IDS_TransFactorType, transStr,
                                Resources.IDS_TransFactor, 0);
                            transStr = groupTranslate + " " + Resources.IDS_TransFactor;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Factor", Resources.IDS_TransFactor, transStr,
                                quantParams.QuantComponents.ComponentList[comp].ComponentExtinctionFactor, 2);
                        }
                        else if ((quantParams.QuantComponents.ComponentList[comp].ComponentUseExtinction == ExtinctionCoefficientTypes.LiqUAbs) ||
                            (quantParams.QuantComponents.ComponentList[comp].ComponentUseExtinction == ExtinctionCoefficientTypes.LiqUConc))
                        {
                            // Liquid types show the coefficient only while the UnitSymbol bit is
                            // clear. Sample type 4 labels the coefficient type with the per-1000
                            // text; any other sample type uses the factor text.
                            if (unitSymbol == 0)
                            {
                                if (quantParams.QuantComponents.ComponentList[comp].ComponentSampleType == 4)
                                {
                                    transStr = groupTranslate + " " + Resources.IDS_TransExtCoeffType;
                                    resultPlugin.AddItemToGroup(groupName,
                                        groupName + "ExtinctionCoefType", Resources.IDS_TransExtCoeffType, transStr,
                                        Resources.IDS_TransExtCoeffBy1000, 0);
                                }
                                else
                                {
                                    transStr = groupTranslate + " " + Resources.IDS_TransExtCoeffType;
                                    resultPlugin.AddItemToGroup(groupName,
                                        groupName + "ExtinctionCoefType", Resources.IDS_TransExtCoeffType, transStr,
                                        Resources.IDS_TransFactor, 0);
                                }
                                // Coefficient value itself, shown to 2 decimals.
                                transStr = groupTranslate + " " + Resources.IDS_TransExtCoeff;
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "ExtinctionCoef", Resources.IDS_TransExtCoeff, transStr,
                                    quantParams.QuantComponents.ComponentList[comp].ComponentExtinctionCoeff, 2);
                            }
                        }
                        else if ((quantParams.QuantComponents.ComponentList[comp].ComponentUseExtinction == ExtinctionCoefficientTypes.SolidA) ||
                            (quantParams.QuantComponents.ComponentList[comp].ComponentUseExtinction == ExtinctionCoefficientTypes.SolidU))
                        {
                            // Solid types follow the same rule, with sample type 5 selecting the
                            // E1% text. Here the untranslated label of the type entry is the
                            // factor text, not the coefficient-type text used for liquids.
                            if (unitSymbol == 0)
                            {
                                if (quantParams.QuantComponents.ComponentList[comp].ComponentSampleType == 5)
                                {
                                    transStr = groupTranslate + " " + Resources.IDS_TransExtCoeffType;
                                    resultPlugin.AddItemToGroup(groupName,
                                        groupName + "ExtinctionCoefType", Resources.IDS_TransFactor, transStr,
                                        Resources.IDS_TransE1Percent, 0);
                                }
                                else
                                {
                                    transStr = groupTranslate + " " + Resources.IDS_TransExtCoeffType;
                                    resultPlugin.AddItemToGroup(groupName,
                                        groupName + "ExtinctionCoefType", Resources.IDS_TransFactor, transStr,
                                        Resources.IDS_TransFactor, 0);
                                }
                                // Coefficient value, 2 decimals, as for the liquid types.
                                transStr = groupTranslate + " " + Resources.IDS_TransExtCoeff;
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "ExtinctionCoef", Resources.IDS_TransExtCoeff, transStr,
                                    quantParams.QuantComponents.ComponentList[comp].ComponentExtinctionCoeff, 2);
                            }
                        }
                    }

                    // postDone is cleared by the first group that gets here, even when the factor
                    // is 0.0. A zero factor therefore adds nothing, and no later group in any
                    // section tries again.
                    if ((quantParams.QuantGeneral.InsightPostCorrect != InsightPostCorrectOption.None) && postDone)
                    {
                        postDone = false;   // only do this once
                        if (quantParams.QuantGeneral.InsightPostFactor != 0.0)
                        {
                            transStr = groupTranslate + " " + Resources.IDS_TransPostCorrect;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "SmplFactor", Resources.IDS_TransPostCorrect, transStr,
                                quantParams.QuantGeneral.InsightPostFactor, 2);
                        }
                    }

                    // Repeat statistics are added only when more than one measurement per sample
                    // is made; see numreps.
                    if (numreps > 1)
                    {
                        // The averaging entry carries repeatStr. Since numreps > 1 means
                        // replicates plus multiplets exceed 2, at least one of them is above 1, so
                        // one branch below always sets rptStr. Replicates take precedence;
                        // otherwise multiplets of 2, 3 or more select the duplicate, triplicate or
                        // multiplet text.
                        if ((incAnswer & ReportingOptions.AverageReplicates) != 0)
                        {
                            transStr = "";
                            if (quantParams.QuantGeneral.SampleReplicates > 1)
                            {
                                rptStr = Resources.IDS_Replicates;
                                transStr = groupTranslate + " " + Resources.IDS_Replicates;
                            }
                            else if (quantParams.QuantGeneral.SampleMultiplets > 1)
                            {
                                if (quantParams.QuantGeneral.SampleMultiplets == 2)
                                {
                                    rptStr = Resources.IDS_Duplicates;
                                    transStr = groupTranslate + " " + Resources.IDS_Duplicates;
                                }
                                else if (quantParams.QuantGeneral.SampleMultiplets == 3)
                                {
                                    rptStr = Resources.IDS_Triplicates;
                                    transStr = groupTranslate + " " + Resources.IDS_Triplicates;
                                }
                                else
                                {
                                    rptStr = Resources.IDS_Multiplets;
                                    transStr = groupTranslate + " " + Resources.IDS_Multiplets;
                                }
                            }
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Averaging", rptStr, transStr, repeatStr, 0);
                        }

                        // The standard deviation gets one decimal more than the answer, for
                        // example 3 when dfltDecimals is 2.
                        if ((incAnswer & ReportingOptions.StdDev) != 0)
                        {
                            rptStr = Resources.IDS_StdDev;
                            transStr = groupTranslate + " " + Resources.IDS_StdDev;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "StdDev", rptStr, transStr, stdDev, dfltDecimals + 1);
                        }

                        // Percent coefficient of variation, 100 × stdDev / answer, shown to 3
                        // decimals; for example, stdDev 0.02 with answer 4 gives 0.5. Under double
                        // arithmetic, a zero answer yields an infinite or NaN percentage.
                        if ((incAnswer & ReportingOptions.PctCV) != 0)
                        {
                            double pctCV = 100.0 * stdDev / answerDbl;
                            rptStr = Resources.IDS_PctCV;
                            transStr = groupTranslate + " " + Resources.IDS_PctCV;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "PctCV", rptStr, transStr, pctCV, 3);
                        }

                        // The weight and volume correction settings are reported only for
                        // components and only when there are repeats. Each is shown to 3 decimals
                        // and holds WeightCorrectionMethod or VolumeCorrectionMethod from the
                        // general settings.
                        if (quantParams.QuantGeneral.WeightVolumeCorrectSample)
                        {
                            rptStr = Resources.IDS_Target_Weight;
                            transStr = groupTranslate + " " + Resources.IDS_Target_Weight;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "TargetWeight", rptStr, transStr, quantParams.QuantGeneral.WeightCorrectionMethod, 3);
                            rptStr = Resources.IDS_Target_Volume;
                            transStr = groupTranslate + " " + Resources.IDS_Target_Volume;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "TargetVolume", rptStr, transStr, quantParams.QuantGeneral.VolumeCorrectionMethod, 3);
                        }
                    }
                }

                // From here on, entries are added for every component whatever its report option.
                // Decimals come from the component unless the global YQntDigitUse setting is
                // non-zero, in which case the global YDigits applies.
                if (DataVectorStrings.YQntDigitUse == 0)
                    numDecimals = quantParams.QuantComponents.ComponentList[comp].ComponentDecimals;
                else
                    numDecimals = DataVectorStrings.YDigits;
                // Raw answer entry under key groupName + "Raw", labelled with the bare translated
                // name. It uses dfltDecimals like the reported answer, not the numDecimals just
                // chosen.
                QuantUtilities.AddResultAnsToResultContainer(quantParams.QuantComponents.ComponentList[comp].ComponentAnswerNanType,
                    answerStr, resultPlugin, groupName, groupName + "Raw", groupTranslate, groupTranslate,
                    answerDbl, dfltDecimals);

                // Numeric copy of the same answer under groupName + "ValRaw", passed as the double
                // even when it is NaN.
                resultPlugin.AddItemToGroup(groupName,
                    groupName + "ValRaw", groupTranslate, groupTranslate, answerDbl, dfltDecimals);

                // The uncorrected answer gets at least 5 decimals: numDecimals 2 gives 5, while 7
                // stays 7. Its labels are the translated name with "UncorrectedRaw" appended
                // without a space, for example "WaterUncorrectedRaw".
                int decimals = Math.Max(numDecimals, 5);
                transStr = groupTranslate + "UncorrectedRaw";
                resultPlugin.AddItemToGroup(groupName,
                    groupName + "UncorrectedRaw", transStr, transStr,
                    quantParams.QuantComponents.ComponentList[comp].ComponentAnswerUncorrected, decimals);

                // The corrected, pure answer uses numDecimals directly, with no minimum.
                transStr = groupTranslate + "CorrectedRaw";
                resultPlugin.AddItemToGroup(groupName,
                    groupName + "CorrectedRaw", transStr, transStr,
                    quantParams.QuantComponents.ComponentList[comp].ComponentAnswerPureResult, numDecimals);

                // Raw X value with the same decimal rule as above. It uses the key groupName +
                // "XValue" again but the label groupTranslate + "XValue", so when the reported
                // block also added an X value, the key is used twice.
                if (!double.IsNaN(quantParams.QuantComponents.ComponentList[comp].ComponentAnswerXValue))
                {
                    double xVal = quantParams.QuantComponents.ComponentList[comp].ComponentAnswerXValue;
                    int k = 0;
                    for (double b = 100000; xVal < b && k < 7; b /= 10, k++)
                        ;
                    transStr = groupTranslate + "XValue";
                    resultPlugin.AddItemToGroup(groupName,
                        groupName + "XValue", transStr, transStr, xVal, k);
                }
            }

            // pathlength
            if (quantParams.QuantPathlength.PathAlwaysTheSame)
                resultPlugin.AddItemToGroup("Pathlength",
                    "XPathRaw", "XPathRaw",
                    "XPathRaw", 1.0, 3);
            else
                resultPlugin.AddItemToGroup("Pathlength",
                    "XPathRaw", "XPathRaw",
                    "XPathRaw", quantParams.QuantPathlength.CurrentPathlength, 3);

            // measurements
            qntcount = 0;
            // Each measurement gets its own group, built like the component groups but with these
            // differences: only the unit name is used (no predicted unit), there is no Averaging
            // report option, and there are no X value, calculation, or weight and volume entries.
            for (int meas = 0; meas < nmeass; meas++)
            {
                // Empty result types default to the measurement name and are stored back into the
                // measurement.
                if (quantParams.QuantMeasurements.MeasurementList[meas].MeasResultType.Length == 0)
                    quantParams.QuantMeasurements.MeasurementList[meas].MeasResultType =
                        quantParams.QuantMeasurements.MeasurementList[meas].MeasName;
                if (quantParams.QuantMeasurements.MeasurementList[meas].MeasResultTypeTranslate.Length == 0)
                    quantParams.QuantMeasurements.MeasurementList[meas].MeasResultTypeTranslate =
                        quantParams.QuantMeasurements.MeasurementList[meas].MeasName;
                // Key and label prefix for this measurement's items, as for components.
                string groupName = quantParams.QuantMeasurements.MeasurementList[meas].MeasResultType;
                string groupTranslate = quantParams.QuantMeasurements.MeasurementList[meas].MeasResultTypeTranslate;
                string rptStr = "";
                resultPlugin.AddNewGroup(groupName, groupTranslate);

                // The displayed block covers Normal, AverageOnly and ReplicatesOnly only; the raw
                // entry after the block is added for every measurement.
                if ((quantParams.QuantMeasurements.MeasurementList[meas].MeasReportOption == ReportingTypes.Normal) ||
                    (quantParams.QuantMeasurements.MeasurementList[meas].MeasReportOption == ReportingTypes.AverageOnly) ||
                    (quantParams.QuantMeasurements.MeasurementList[meas].MeasReportOption == ReportingTypes.ReplicatesOnly))
                {
                    qntcount++;
                    string repeatStr;
                    string rawResultStr;
                    string answerStr;
                    double answerDbl;
                    string unitStr;
                    double stdErr;
                    string passFail;
                    string passFailResult;
                    string clGen, uclGen;
                    string dLim;
                    string lodStr;
                    // measLate holds the current translated label. It starts empty and is
                    // reassigned before most entries.
                    string measLate = string.Empty;
                    double stdDev;
                    int numDecimals;
                    bool useConcentration;
                    // Section code 1 selects the measurement list. The decimal output lands in
                    // numDecimals, which serves every numeric entry of this block. The raw entry
                    // after the block does not use these outputs, since it reads MeasAnswerResult
                    // directly.
                    MakeRepeatString(quantParams, 1, meas, false,
                                out repeatStr, out rawResultStr, out answerStr, out answerDbl,
                                out unitStr, out stdErr, out passFail, out passFailResult, out clGen,
                                out uclGen, out dLim, out lodStr, out stdDev,
                                out numDecimals, out useConcentration);

                    ReportingOptions reportOpt;
                    ReportingOptions incAnswer = quantParams.QuantMeasurements.MeasurementList[meas].MeasReportNameOfComponent;
                    // Same flag decoding as for components: Results bit for the answer entry,
                    // Answer bit for the plain label.
                    int inAnswer = (int)incAnswer & (int)ReportingOptions.Results;
                    reportOpt = incAnswer & ReportingOptions.Answer;
                    // Only an empty, non-null unit name switches to the plain label.
                    if (reportOpt == 0)
                    {
                        string unitName = quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName;
                        if ((unitName != null) && (unitName.Length == 0))
                            reportOpt = ReportingOptions.Answer;
                    }

                    if (inAnswer != 0)
                    {
                        // A repeat count above one adds the average prefix to the unit-style
                        // label.
                        int answerrcnt = quantParams.QuantMeasurements.MeasurementList[meas].SampleRepeatResults.Count;
                        if (reportOpt == ReportingOptions.Answer)
                        {
                            // The NaN test reads MeasAnswerResult rather than answerDbl. A NaN
                            // result is shown as the uncomputable text instead of a number.
                            if (BasicMathTools.IsNaN(quantParams.QuantMeasurements.MeasurementList[meas].MeasAnswerResult))
                                resultPlugin.AddItemToGroup(groupName, groupName, groupTranslate, groupTranslate,
                                    Resources.IDS_UncomputableValue, 0);
                            else
                                resultPlugin.AddItemToGroup(groupName, groupName, groupTranslate, groupTranslate,
                                    answerDbl, numDecimals);
                        }
                        else
                        {
                            // Unit-style label; for example, "Temp" with two repeat results and
                            // unit "C" gives the average text followed by "Temp (C)". A unit made
                            // of a single space is not appended.
                            string rpt = groupTranslate;
                            if (answerrcnt > 1)
                                rpt = Resources.IDS_Average + " " + rpt;
                            if ((quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName.Length > 0) &&
                                (quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName != " "))
                                rpt = rpt + " (" + quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName + ")";
                            if (BasicMathTools.IsNaN(quantParams.QuantMeasurements.MeasurementList[meas].MeasAnswerResult))
                                resultPlugin.AddItemToGroup(groupName, groupName, rpt, rpt,
                                    Resources.IDS_UncomputableValue, 0);
                            else
                                resultPlugin.AddItemToGroup(groupName, groupName, rpt, rpt, answerDbl, numDecimals);
                        }
                    }

                    // Name with unit, for example "Temp (C)". measLate is still empty at this
                    // call, so this item's translated label is empty. The plain-name item that
                    // follows sets measLate and uses the same key.
                    if ((incAnswer & ReportingOptions.MaterialName) != 0)
                    {
                        string namePlus = quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName;
                        if ((namePlus != null) && (namePlus.Length > 0))
                            namePlus = quantParams.QuantMeasurements.MeasurementList[meas].MeasName + " (" +
                                namePlus + ")";
                        else
                            namePlus = quantParams.QuantMeasurements.MeasurementList[meas].MeasName;
                        resultPlugin.AddItemToGroup(groupName,
                            groupName + "Name", Resources.IDS_TransName, measLate, namePlus, 0);
                    }

                    if ((incAnswer & ReportingOptions.MaterialName) != 0)
                    {
                        // Plain measurement name, labelled with the translated name plus the name
                        // text.
                        measLate = groupTranslate + " " + Resources.IDS_TransName;
                        resultPlugin.AddItemToGroup(groupName,
                            groupName + "Name", Resources.IDS_TransName, measLate,
                            quantParams.QuantMeasurements.MeasurementList[meas].MeasName, 0);
                    }

                    // The unit entry needs both the Answer and Results bits. Here the untranslated
                    // label is always the bare unit text, whatever the number of measurements.
                    if (((incAnswer & ReportingOptions.Answer) != 0) && ((incAnswer & ReportingOptions.Results) != 0))
                    {
                        measLate = groupTranslate + " " + Resources.IDS_TransUnit;
                        string unit = quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName;
                        if ((unit != null) && (unit.Length > 0))
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Unit", Resources.IDS_TransUnit, measLate, unit, 0);
                    }

                    // Answer and unit in one string. A NaN result gives the uncomputable text,
                    // labelled with the bare translated name.
                    if ((incAnswer & ReportingOptions.AnswerAndUnit) != 0)
                    {
                        string unit = quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName;
                        if ((unit != null) && (unit.Length > 0))
                        {
                            measLate = groupTranslate;
                            if (((incAnswer & ReportingOptions.Results) != 0) && ((incAnswer & ReportingOptions.Answer) != 0))
                                measLate = groupTranslate + " " + Resources.IDS_TransAndUnit;
                            if (BasicMathTools.IsNaN(quantParams.QuantMeasurements.MeasurementList[meas].MeasAnswerResult))
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "AndUnit", groupTranslate, groupTranslate, Resources.IDS_UncomputableValue, 0);
                            else
                            {
                                // The unit is appended to the local answerStr; for example, "12.3"
                                // and "C" give "12.3 C".
                                answerStr = answerStr + " " +
                                    quantParams.QuantMeasurements.MeasurementList[meas].MeasUnitName;
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "AndUnit", groupTranslate, measLate, answerStr, 0);
                            }
                        }
                    }

                    // Same rule as for components: shown only for an uncertainty of zero or more,
                    // using the preformatted MeasUncertaintyString.
                    if ((incAnswer & ReportingOptions.Uncertainty) != 0)
                    {
                        double uncertaintyValue = quantParams.QuantMeasurements.MeasurementList[meas].MeasUncertaintyResult;
                        if ((uncertaintyValue >= 0.0) && (!Double.IsNaN(uncertaintyValue)))
                        {
                            measLate = groupTranslate + " " + Resources.IDS_TransUncertainty;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Uncertainty", Resources.IDS_TransUncertainty, measLate,
                                quantParams.QuantMeasurements.MeasurementList[meas].MeasUncertaintyString, 0);
                        }
                    }

                    // The pass/fail text is stored back on the measurement; an empty text adds
                    // neither entry.
                    if ((incAnswer & ReportingOptions.PassFail) != 0)
                    {
                        quantParams.QuantMeasurements.MeasurementList[meas].MeasPassFailString = passFail;
                        if (quantParams.QuantMeasurements.MeasurementList[meas].MeasPassFailString.Length > 0)
                        {
                            measLate = groupTranslate + " " + Resources.IDS_TransPassFail;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Pass/Fail", Resources.IDS_TransPassFail, measLate,
                                quantParams.QuantMeasurements.MeasurementList[meas].MeasPassFailString, 0);
                            measLate = groupTranslate + " " + "Pass/Fail result";
                            resultPlugin.AddItemToGroup(groupName, groupName + "Pass/FailNoTrans", "Pass/Fail result", measLate, passFailResult, 0);
                        }
                    }
                    // Reached with postDone still true only when no component group has already
                    // handled the post-correction step.
                    if ((quantParams.QuantGeneral.InsightPostCorrect != InsightPostCorrectOption.None) && postDone)
                    {
                        postDone = false;   // only do this once
                        if (quantParams.QuantGeneral.InsightPostFactor != 0.0)
                        {
                            measLate = groupTranslate + " " + Resources.IDS_TransPostCorrect;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "SmplFactor", Resources.IDS_TransPostCorrect, measLate,
                                quantParams.QuantGeneral.InsightPostFactor, 2);
                        }
                    }

                    // Repeat statistics as for components. The standard deviation uses numDecimals
                    // + 1, and %CV follows the same 100 × stdDev / answer rule with 3 decimals.
                    if (numreps > 1)
                    {
                        if ((incAnswer & ReportingOptions.AverageReplicates) != 0)
                        {
                            // As with components, numreps > 1 guarantees that one of the branches
                            // below sets rptStr.
                            measLate = "";
                            if (quantParams.QuantGeneral.SampleReplicates > 1)
                            {
                                rptStr = Resources.IDS_Replicates;
                                measLate = groupTranslate + " " + Resources.IDS_Replicates;
                            }
                            else if (quantParams.QuantGeneral.SampleMultiplets > 1)
                            {
                                if (quantParams.QuantGeneral.SampleMultiplets == 2)
                                {
                                    rptStr = Resources.IDS_Duplicates;
                                    measLate = groupTranslate + " " + Resources.IDS_Duplicates;
                                }
                                else if (quantParams.QuantGeneral.SampleMultiplets == 3)
                                {
                                    rptStr = Resources.IDS_Triplicates;
                                    measLate = groupTranslate + " " + Resources.IDS_Triplicates;
                                }
                                else
                                {
                                    rptStr = Resources.IDS_Multiplets;
                                    measLate = groupTranslate + " " + Resources.IDS_Multiplets;
                                }
                            }
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Averaging", rptStr, measLate, repeatStr, 0);
                        }

                        if ((incAnswer & ReportingOptions.StdDev) != 0)
                        {
                            rptStr = Resources.IDS_StdDev;
                            measLate = groupTranslate + " " + Resources.IDS_StdDev;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "StdDev", rptStr, measLate, stdDev, numDecimals + 1);
                        }

                        if ((incAnswer & ReportingOptions.PctCV) != 0)
                        {
                            double pctCV = 100.0*stdDev/answerDbl;
                            rptStr = Resources.IDS_PctCV;
                            measLate = groupTranslate + " " + Resources.IDS_PctCV;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "PctCV", rptStr, measLate, pctCV, 3);
                        }
                    }
                }

                // Raw entry, added for every measurement. A NaN result becomes the uncomputable
                // text. Otherwise decimals come from the measurement or from the global YDigits,
                // and a value of -100 is replaced by the digit count configured for the absorbance
                // Y axis. Measurements get no ValRaw entry.
                if (BasicMathTools.IsNaN(quantParams.QuantMeasurements.MeasurementList[meas].MeasAnswerResult))
                    resultPlugin.AddItemToGroup(groupName,
                        groupName + "Raw", groupTranslate, groupTranslate, Resources.IDS_UncomputableValue, 0);
                else
                {
                    if (DataVectorStrings.YQntDigitUse == 0)
                        dim = quantParams.QuantMeasurements.MeasurementList[meas].MeasDecimals;
                    else
                        dim = DataVectorStrings.YDigits;
                    if (dim == -100)
                        dim = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.Absorbance, DimensionTypes.Y);
                    resultPlugin.AddItemToGroup(groupName,
                        groupName + "Raw", groupTranslate, groupTranslate, 
                        quantParams.QuantMeasurements.MeasurementList[meas].MeasAnswerResult, dim);
                }
            }

            // composites
            qntcount = 0;
            // Composite groups follow the measurement pattern with two additions: a composite may
            // report a text answer instead of a number, and after the raw entry a ValRaw entry is
            // always added. ncmpts may have been limited above to 0 or 1.
            for (int cpd = 0; cpd < ncmpts; cpd++)
            {
                // Empty result types default to the composite name and are written back into the
                // composite.
                if (quantParams.QuantComposites.CompositeList[cpd].CompositeResultType.Length == 0)
                    quantParams.QuantComposites.CompositeList[cpd].CompositeResultType =
                        quantParams.QuantComposites.CompositeList[cpd].CompositeName;
                if (quantParams.QuantComposites.CompositeList[cpd].CompositeResultTypeTranslate.Length == 0)
                    quantParams.QuantComposites.CompositeList[cpd].CompositeResultTypeTranslate =
                        quantParams.QuantComposites.CompositeList[cpd].CompositeName;
                // Set when the answer is reported as text; it then blocks the standard deviation
                // and %CV entries further down.
                bool isStringAnswer = false;
                string groupName = quantParams.QuantComposites.CompositeList[cpd].CompositeResultType;
                string groupTranslate = quantParams.QuantComposites.CompositeList[cpd].CompositeResultTypeTranslate;
                string rptStr = "";
                resultPlugin.AddNewGroup(groupName, groupTranslate);

                if ((quantParams.QuantComposites.CompositeList[cpd].CompositeReportOption == ReportingTypes.Normal) ||
                    (quantParams.QuantComposites.CompositeList[cpd].CompositeReportOption == ReportingTypes.AverageOnly) ||
                    (quantParams.QuantComposites.CompositeList[cpd].CompositeReportOption == ReportingTypes.ReplicatesOnly))
                {
                    qntcount++;
                    string repeatStr;
                    string rawResultStr;
                    string answerStr;
                    double answerDbl;
                    string unitStr;
                    double stdErr;
                    string passFail;
                    string passFailResult;
                    string clGen, uclGen;
                    string dLim;
                    string lodStr;
                    string compLate = string.Empty;
                    double stdDev;
                    int numDecimals;
                    bool useConcentration;
                    // Section code 2 selects the composite list; numDecimals receives the decimal
                    // count for this block.
                    MakeRepeatString(quantParams, 2, cpd, false,
                                out repeatStr, out rawResultStr, out answerStr, out answerDbl,
                                out unitStr, out stdErr, out passFail, out passFailResult, out clGen,
                                out uclGen, out dLim, out lodStr, out stdDev,
                                out numDecimals, out useConcentration);

                    ReportingOptions reportOpt;
                    // Same flag decoding as in the other sections.
                    ReportingOptions incAnswer = quantParams.QuantComposites.CompositeList[cpd].CompositeReportNameOfComponent;
                    int inAnswer = (int)incAnswer & (int)ReportingOptions.Results;
                    reportOpt = incAnswer & ReportingOptions.Answer;
                    // Only an empty, non-null unit name switches to the plain label.
                    if (reportOpt == 0)
                    {
                        string unitName = quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName;
                        if ((unitName != null) && (unitName.Length == 0))
                            reportOpt = ReportingOptions.Answer;
                    }

                    if (inAnswer != 0)
                    {
                        // A repeat count above one adds the average prefix to the unit-style
                        // label.
                        int answerrcnt = quantParams.QuantComposites.CompositeList[cpd].SampleRepeatResults.Count;
                        if (reportOpt == ReportingOptions.Answer)
                        {
                            // Checks run in order. A NaN CompositeAnswerResult gives the
                            // uncomputable text first. Next, an answerDbl exactly equal to
                            // -7049325.0 makes the code report CompositeAnswerString, or the
                            // uncomputable text when that string is null. Only otherwise is the
                            // number shown.
                            if (BasicMathTools.IsNaN(quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerResult))
                                resultPlugin.AddItemToGroup(groupName, groupName, groupTranslate, groupTranslate,
                                    Resources.IDS_UncomputableValue, 0);
                            else if (answerDbl == -7049325.0)
                            {
                                isStringAnswer = true;
                                if (quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerString == null)
                                    resultPlugin.AddItemToGroup(groupName, groupName, groupTranslate, groupTranslate,
                                        Resources.IDS_UncomputableValue, 0);
                                else
                                    resultPlugin.AddItemToGroup(groupName, groupName, groupTranslate, groupTranslate,
                                        quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerString, 0);
                            }
                            else
                                resultPlugin.AddItemToGroup(groupName, groupName, groupTranslate, groupTranslate,
                                    answerDbl, numDecimals);
                        }
                        else
                        {
                            // Unit-style label built as for measurements, followed by the same
                            // three-way choice of uncomputable text, answer string or number.
                            string rpt = groupTranslate;
                            if (answerrcnt > 1)
                                rpt = Resources.IDS_Average + " " + rpt;
                            if ((quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName.Length > 0) &&
                                (quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName != " "))
                                rpt = rpt + " (" + quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName + ")";
                            if (BasicMathTools.IsNaN(quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerResult))
                                resultPlugin.AddItemToGroup(groupName, groupName, rpt, rpt,
                                    Resources.IDS_UncomputableValue, 0);
                            else if (answerDbl == -7049325.0)
                            {
                                isStringAnswer = true;
                                if (quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerString == null)
                                    resultPlugin.AddItemToGroup(groupName, groupName, rpt, rpt,
                                        Resources.IDS_UncomputableValue, 0);
                                else
                                    resultPlugin.AddItemToGroup(groupName, groupName, rpt, rpt, 
                                        quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerString, 0);
                            }
                            else
                                resultPlugin.AddItemToGroup(groupName, groupName, rpt, rpt, answerDbl, numDecimals);
                        }
                    }

                    // The plain name comes first and also sets compLate. The name-with-unit item
                    // that follows reuses that label under the same key, groupName + "Name".
                    if ((incAnswer & ReportingOptions.MaterialName) != 0)
                    {
                        compLate = groupTranslate + " " + Resources.IDS_TransName;
                        resultPlugin.AddItemToGroup(groupName,
                            groupName + "Name", Resources.IDS_TransName, compLate, quantParams.QuantComposites.CompositeList[cpd].CompositeName, 0);
                    }

                    if ((incAnswer & ReportingOptions.MaterialName) != 0)
                    {
                        string unit = quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName;
                        // Name with unit in parentheses when a unit name exists, otherwise the
                        // bare composite name.
                        if ((unit != null) && (unit.Length > 0))
                            unit = quantParams.QuantComposites.CompositeList[cpd].CompositeName + " (" + unit + ")";
                        else
                            unit = quantParams.QuantComposites.CompositeList[cpd].CompositeName;
                        resultPlugin.AddItemToGroup(groupName,
                            groupName + "Name", Resources.IDS_TransName, compLate, unit, 0);
                    }

                    // The unit entry needs both the Answer and Results bits; its untranslated
                    // label is the bare unit text.
                    if (((incAnswer & ReportingOptions.Answer) != 0) && ((incAnswer & ReportingOptions.Results) != 0))
                    {
                        compLate = groupTranslate + " " + Resources.IDS_TransUnit;
                        string unit = quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName;
                        if ((unit != null) && (unit.Length > 0))
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Unit", Resources.IDS_TransUnit, compLate, unit, 0);
                    }

                    // Answer and unit in one string, added only when a unit name exists.
                    if ((incAnswer & ReportingOptions.AnswerAndUnit) != 0)
                    {
                        string unit = quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName;
                        if ((unit != null) && (unit.Length > 0))
                        {
                            compLate = groupTranslate;
                            if (((incAnswer & ReportingOptions.Results) != 0) && ((incAnswer & ReportingOptions.Answer) != 0))
                                compLate = groupTranslate + " " + Resources.IDS_TransAndUnit;
                            // The text is built from answerStr whether or not the answer is a text
                            // answer; only a NaN result substitutes the uncomputable text.
                            string rsltStrg;
                            if (BasicMathTools.IsNaN(quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerResult))
                                rsltStrg = Resources.IDS_UncomputableValue;
                            else
                            {
                                rsltStrg = answerStr;
                                rsltStrg += " " + quantParams.QuantComposites.CompositeList[cpd].CompositeUnitName;
                            }
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "AndUnit", groupTranslate, compLate, rsltStrg, 0);
                        }
                    }

                    // Uncertainty shown only for a value of zero or more, using the preformatted
                    // CompositeUncertaintyString.
                    if ((incAnswer & ReportingOptions.Uncertainty) != 0)
                    {
                        double uncertaintyValue = quantParams.QuantComposites.CompositeList[cpd].CompositeUncertaintyResult;
                        if ((uncertaintyValue >= 0.0) && (!Double.IsNaN(uncertaintyValue)))
                        {
                            compLate = groupTranslate + " " + Resources.IDS_TransUncertainty;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Uncertainty", Resources.IDS_TransUncertainty, compLate,
                                quantParams.QuantComposites.CompositeList[cpd].CompositeUncertaintyString, 0);
                        }
                    }

                    if ((incAnswer & ReportingOptions.PassFail) != 0)
                    {
                        // The pass/fail text is stored back on the composite; an empty text adds
                        // neither entry.
                        quantParams.QuantComposites.CompositeList[cpd].CompositePassFailString = passFail;
                        if (quantParams.QuantComposites.CompositeList[cpd].CompositePassFailString.Length > 0)
                        {
                            compLate = groupTranslate + " " + Resources.IDS_TransPassFail;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Pass/Fail", Resources.IDS_TransPassFail, compLate,
                                quantParams.QuantComposites.CompositeList[cpd].CompositePassFailString, 0);
                            compLate = groupTranslate + " " + "Pass/Fail result";
                            resultPlugin.AddItemToGroup(groupName, groupName + "Pass/FailNoTrans", "Pass/Fail result", compLate, passFailResult, 0);
                        }
                    }

                    // Reached with postDone still true only when no component or measurement group
                    // has taken the post-correction step.
                    if ((quantParams.QuantGeneral.InsightPostCorrect != InsightPostCorrectOption.None) && postDone)
                    {
                        postDone = false;   // only do this once
                        if (quantParams.QuantGeneral.InsightPostFactor != 0.0)
                        {
                            compLate = groupTranslate + " " + Resources.IDS_TransPostCorrect;
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "SmplFactor", Resources.IDS_TransPostCorrect, compLate,
                                quantParams.QuantGeneral.InsightPostFactor, 2);
                        }
                    }

                    // Unlike the other sections, the standard deviation and %CV entries sit inside
                    // the AverageReplicates check. They appear only when that flag is also set,
                    // and never for a text answer.
                    if (numreps > 1)
                    {
                        if ((incAnswer & ReportingOptions.AverageReplicates) != 0)
                        {
                            compLate = "";
                            if (quantParams.QuantGeneral.SampleReplicates > 1)
                            {
                                rptStr = Resources.IDS_Replicates;
                                compLate = groupTranslate + " " + Resources.IDS_Replicates;
                            }
                            else if (quantParams.QuantGeneral.SampleMultiplets > 1)
                            {
                                if (quantParams.QuantGeneral.SampleMultiplets == 2)
                                {
                                    rptStr = Resources.IDS_Duplicates;
                                    compLate = groupTranslate + " " + Resources.IDS_Duplicates;
                                }
                                else if (quantParams.QuantGeneral.SampleMultiplets == 3)
                                {
                                    rptStr = Resources.IDS_Triplicates;
                                    compLate = groupTranslate + " " + Resources.IDS_Triplicates;
                                }
                                else
                                {
                                    rptStr = Resources.IDS_Multiplets;
                                    compLate = groupTranslate + " " + Resources.IDS_Multiplets;
                                }
                            }
                            // The averaging entry with repeatStr is added even for a text answer.
                            resultPlugin.AddItemToGroup(groupName,
                                groupName + "Averaging", rptStr, compLate, repeatStr, 0);

                            if (((incAnswer & ReportingOptions.StdDev) != 0) && (!isStringAnswer))
                            {
                                rptStr = Resources.IDS_StdDev;
                                compLate = groupTranslate + " " + Resources.IDS_StdDev;
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "StdDev", rptStr, compLate, stdDev, numDecimals + 1);
                            }

                            if (((incAnswer & ReportingOptions.PctCV) != 0) && (!isStringAnswer))
                            {
                                // %CV = 100 × stdDev / answerDbl, shown to 3 decimals.
                                double pctCV = 100.0*stdDev/answerDbl;
                                rptStr = Resources.IDS_PctCV;
                                compLate = groupTranslate + " " + Resources.IDS_PctCV;
                                resultPlugin.AddItemToGroup(groupName,
                                    groupName + "PctCV", rptStr, compLate, pctCV, 3);
                            }
                        }
                    }
                }

                // Raw entry for every composite, with the same NaN and decimal rules as for
                // measurements.
                if (BasicMathTools.IsNaN(quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerResult))
                    resultPlugin.AddItemToGroup(groupName,
                        groupName + "Raw", groupTranslate, groupTranslate, Resources.IDS_UncomputableValue, 0);
                else
                {
                    if (DataVectorStrings.YQntDigitUse == 0)
                        dim = quantParams.QuantComposites.CompositeList[cpd].CompositeDecimals;
                    else
                        dim = DataVectorStrings.YDigits;
                    if (dim == -100)
                        dim = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.Absorbance, DimensionTypes.Y);
                    resultPlugin.AddItemToGroup(groupName,
                        groupName + "Raw", groupTranslate, groupTranslate, 
                        quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerResult, dim);
                }

                // ValRaw repeats the digit selection and adds the numeric CompositeAnswerResult
                // without a NaN check, so it is present even when the Raw entry holds the
                // uncomputable text.
                if (DataVectorStrings.YQntDigitUse == 0)
                    dim = quantParams.QuantComposites.CompositeList[cpd].CompositeDecimals;
                else
                    dim = DataVectorStrings.YDigits;
                if (dim == -100)
                    dim = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.Absorbance, DimensionTypes.Y);
                resultPlugin.AddItemToGroup(groupName,
                    groupName + "ValRaw", groupTranslate, groupTranslate, 
                    quantParams.QuantComposites.CompositeList[cpd].CompositeAnswerResult, dim);
            }
            // The filled plugin replaces the stored results only on this path. The `as` cast
            // leaves m_QuantResults null if the plugin does not implement IReportable, and the
            // method still returns true.
            m_QuantResults = resultPlugin as IReportable;

            return true;
        }
    }

    #endregion --- General Method
}
