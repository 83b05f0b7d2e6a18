/*
 * Clears calibration standards, reports component values, attaches quantitative answers and path
 * and absorptivity settings to a spectrum, and builds a scaled per-component spectrum from a
 * standards library. Every routine casts the incoming parameters to
 * QuantFileFormat.UVQuantParamObject and reads its General, Standards, Components, Processing and
 * Pathlength sections. The attach routines share one find-or-create pattern: look up a named
 * parameter object on the spectrum, add a new instance through the spectrum's parameter manager if
 * it is absent, then look it up again so later writes reach the instance the spectrum holds. The
 * measurement methods here are virtual defaults that return false with an answer of "-1", or null,
 * and the one non-virtual InflectionMeasure overload forwards to its virtual sibling.
 */
using System;
using System.Collections.Generic;
using QuantInterfaces;
using DataVectorInterfaces;
using DataVectorOperations;
using DataFileIO;

namespace Quant
{
    public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
    {

        /// <summary>
        /// QuantParmObject must be a UVQuantParamObject, since the cast result is used without a
        /// check; the method returns true on every path that completes.
        /// </summary>
        public bool ClearAllStandards(IQuantParameters QuantParmObject)
        {
            bool boolRes = true;
            QuantFileFormat.UVQuantParamObject UVParmObject = QuantParmObject as QuantFileFormat.UVQuantParamObject;

            // Both counts are read before any clearing, and the loops index the lists by them, so
            // each count must not exceed the size of its list.
            int NumStandards = UVParmObject.QuantStandards.NumberStandards;
            int NumPredStandards = UVParmObject.QuantStandards.NumberPredefinedStandards;

            // Each standard's weights, concentrations, Beer's-law replicate counts, X and Y
            // values, standard deviations and data are emptied before the list itself is cleared.
            for (int i = NumStandards - 1; i >= 0; i--)
            {
                UVParmObject.QuantStandards.StandardList[i].ExpectedStandardWeight.Clear();
                UVParmObject.QuantStandards.StandardList[i].ActualStandardWeight.Clear();
                UVParmObject.QuantStandards.StandardList[i].StandardConcentrations.Clear();
                UVParmObject.QuantStandards.StandardList[i].StandardBeersReplicateCount.Clear();
                UVParmObject.QuantStandards.StandardList[i].StandardBeersXValue.Clear();
                UVParmObject.QuantStandards.StandardList[i].StandardBeersYValue.Clear();
                UVParmObject.QuantStandards.StandardList[i].StandardBeersYStDev.Clear();
                UVParmObject.QuantStandards.StandardList[i].StandardData.Clear();
            }
            // The standard list ends empty, while predefined standards keep their entries; only
            // their Beer's-law data is cleared below.
            UVParmObject.QuantStandards.StandardList.Clear();

            for (int i = NumPredStandards - 1; i >= 0; i--)
            {
                UVParmObject.QuantStandards.PredefinedStandardList[i].StandardBeersReplicateCount.Clear();
                UVParmObject.QuantStandards.PredefinedStandardList[i].StandardBeersXValue.Clear();
                UVParmObject.QuantStandards.PredefinedStandardList[i].StandardBeersYValue.Clear();
                UVParmObject.QuantStandards.PredefinedStandardList[i].StandardBeersYStDev.Clear();
            }

            return boolRes;
        }

        /// <summary>
        /// Base version reports nothing: all three lists come back null and the result is false.
        /// </summary>
        public virtual bool ReportComponentValues(IQuantParameters QuantParmObject, out System.Collections.Generic.List<string> AnswerType,
            out System.Collections.Generic.List<string> AnswerTrans, out System.Collections.Generic.List<string> AnswerUnit)
        {
            bool
                boolRes = false;

            AnswerType = null;
            AnswerTrans = null;
            AnswerUnit = null;

            return boolRes;
        }

        /// <summary>
        /// A null QuantParmObject falls back to the class's m_QuantParamObject; if the chosen
        /// object is not a UVQuantParamObject, the method returns false with all three lists null,
        /// otherwise QuantUtilities.ReportComponentValues fills the lists and supplies the result.
        /// </summary>
        public virtual bool ReportComponentValues(IQuantParameters QuantParmObject, int NumComponents, int NumMeasures, int NumComposites,
            out System.Collections.Generic.List<string> AnswerType,
            out System.Collections.Generic.List<string> AnswerTrans, out System.Collections.Generic.List<string> AnswerUnit)
        {
            AnswerType = null;
            AnswerTrans = null;
            AnswerUnit = null;

            QuantFileFormat.UVQuantParamObject UVParmObject;
            if (QuantParmObject == null)
                UVParmObject = m_QuantParamObject as QuantFileFormat.UVQuantParamObject;
            else
                UVParmObject = QuantParmObject as QuantFileFormat.UVQuantParamObject;
            if (UVParmObject == null)
                return false;

            return QuantUtilities.ReportComponentValues(UVParmObject, NumComponents, NumMeasures, NumComposites,
                out AnswerType, out AnswerTrans, out AnswerUnit);

        }

        /// <summary>
        /// Base version builds no measure method and returns null.
        /// </summary>
        public virtual IQuantParameters MakeAMeasureMethod(string MeasureName, int SmoothingType,
            int DerivativeOrder, int SmoothPoints, int SmoothPolynomial, int SmoothGap, int SmoothSegment, int SmoothNegate,
            MeasureRegionTypes RegionType, double RegionStart, double RegionEnd, BaselineTypes BaselineType,
            BaselineRangeTypes BaselineRange, double Base1Start, double Base1End, double Base2Start, double Base2End, int PeakConsecPoints,
            MultiMeasureCalculationTypes MultiType, int MultiSize, double MultiScale, int DecimalDigits, ReportingTypes RptType,
            double InvalidResultValue, double MinMeasureThreshold, double MaxMeasureThreshold)
        {
            return null;
        }

        /// <summary>
        /// Base version adds nothing and reports false; QuantParamObject is left as passed.
        /// </summary>
        public virtual bool AddMeasureMethod(ref IQuantParameters QuantParamObject, string MeasureName,
            MeasureRegionTypes RegionType, double RegionStart, double RegionEnd, BaselineTypes BaselineType,
            BaselineRangeTypes BaselineRange, double Base1Start, double Base1End, double Base2Start, double Base2End, int PeakConsecPoints,
            MultiMeasureCalculationTypes MultiType, int MultiSize, double MultiScale, int DecimalDigits, ReportingTypes RptType,
            double InvalidResultValue, double MinMeasureThreshold, double MaxMeasureThreshold)
        {
            return false;
        }

        /// <summary>
        /// Base version returns false with the answer "-1".
        /// </summary>
        public virtual bool HorizontalInterceptMeasure(DataVectorInterfaces.IDataVector Spectrum,
            string MeasureName, double RegionStart, double RegionEnd, int SmoothingType, int SmoothingLevel,
            int DecimalDigits, out string AnswerStr)
        {
            AnswerStr = "-1";

            return false;
        }

        /// <summary>
        /// Base version returns false with the answer "-1"; RegionFloater is unused here.
        /// </summary>
        public virtual bool SlopingInterceptMeasure(DataVectorInterfaces.IDataVector Spectrum,
            string MeasureName, double RegionStart, double RegionEnd, double RegionFloater, int SmoothingType, int SmoothingLevel,
            int DecimalDigits, out string AnswerStr)
        {
            AnswerStr = "-1";

            return false;
        }

        /// <summary>
        /// Appends one QuantResultsSection, holding one entry per answer, to the spectrum's
        /// ResultsCollection, then, when subtraction is active, stores the subtraction spectrum
        /// under the DerivativeAbs support key and marks SpectralExtra. QuantParmObject must be a
        /// UVQuantParamObject, since its sections are read without a null check.
        /// </summary>
        private bool AttachAnswersToSpectrum(IQuantParameters QuantParmObject, DataVectorInterfaces.IDataVector Spectrum,
            System.Collections.Generic.List<MeasurementAnswers> AnswerList)
        {
            bool boolRes = false;

            QuantFileFormat.UVQuantParamObject UVParmObject = QuantParmObject as QuantFileFormat.UVQuantParamObject;

            // With no answers or no spectrum the method returns false before touching anything.
            if (AnswerList == null || Spectrum == null)
                return boolRes;

            ParamObj.ParamObject PObject = null;

            // If the spectrum is not an IParamObjectList, PObject stays null, so no results
            // section is added and the result is false, yet the subtraction step below still runs.
            IParamObjectList IPList = Spectrum as IParamObjectList;
            if (IPList != null)
            {

                PObject = IPList.GetParamObjectByName("DataContainers.ResultsCollection") as ParamObj.ParamObject;
                if (PObject == null)
                {
                    // The parameter manager is used as a plain IList; adding the new
                    // ResultsCollection there is what makes the second lookup by name find it.
                    DataVectorInterfaces.IParamObjectManager pObjM = null;
                    IPList.GetParamManager(ref pObjM);
                    if (pObjM != null)
                    {
                        System.Collections.IList ilist = pObjM as System.Collections.IList;
                        DataContainers.ResultsCollection resCollection = new DataContainers.ResultsCollection();
                        ilist.Add(resCollection);
                    }
                }
                // Looked up again even when the first lookup succeeded, so PObject always refers
                // to the instance held by the spectrum.
                PObject = IPList.GetParamObjectByName("DataContainers.ResultsCollection") as ParamObj.ParamObject;
            }
            if (PObject != null)
            {
                //PObject is now a DataContainers.ResultsCollection
                DataContainers.ResultsCollection resCollection = PObject as DataContainers.ResultsCollection;

                //Instantiate a DataContainers.QuantResultsSection item.
                DataContainers.QuantResultsSection qResSection = new DataContainers.QuantResultsSection();

                if (qResSection != null)
                {
                    //qResSection is not null

                    //Fill in the results with the proper types and sizes.
                    qResSection.DateTimeOfResults = DateTime.Now;
                    qResSection.QuantMethodFilename = UVParmObject.QuantGeneral.MethodFileName;
                    qResSection.QuantMethodTitle = UVParmObject.QuantGeneral.MethodName;

                    // NumResults equals the answer count, and the loop adds exactly one entry to
                    // every per-answer list, so those lists stay aligned by index.
                    qResSection.NumResults = AnswerList.Count;

                    // Only TQAnalyst_WL methods carry the measurement section's special format;
                    // every other method type stores 0.
                    if (UVParmObject.QuantGeneral.TQMethodType == (int)QuantMethodType.TQAnalyst_WL)
                        qResSection.SpecialFormat = (UInt32)UVParmObject.QuantMeasurements.ResultSpecialFormat;
                    else
                        qResSection.SpecialFormat = 0;

                    // Answers are written in list order, so result index k in the section
                    // corresponds to AnswerList[k].
                    foreach (MeasurementAnswers tmpAns in AnswerList)
                    {
                        qResSection.ComponentNames.Add(tmpAns.NameStr);
                        qResSection.ComponentAbbreviations.Add("");
                        qResSection.ComponentUnits.Add(tmpAns.UnitStr);
                        // The result text is converted with the invariant culture, so "1.25" gives
                        // 1.25f in any locale; an empty or non-numeric ResultStr makes
                        // Convert.ToSingle throw FormatException.
                        qResSection.Values.Add(Convert.ToSingle(tmpAns.ResultStr,
                            System.Globalization.CultureInfo.InvariantCulture));
                        qResSection.UncertaintyTypes.Add(0);
                        qResSection.DecimalDigits.Add((UInt32)tmpAns.DecimalDigits);
                        // Limits are flagged as used whenever the untransformed pass/fail text is
                        // non-empty, independent of the numeric limit strings below.
                        if (tmpAns.UntransPassFailStr.Length > 0)
                            qResSection.UseLimits.Add(true);
                        else
                            qResSection.UseLimits.Add(false);

                        // An empty string means "no value" and is stored as float NaN; for example
                        // an empty PassFailLowerStr stores NaN, while "0.5" stores 0.5f. The
                        // uncertainty and all four limits follow this rule.
                        if (tmpAns.UncertaintyStr == "")
                            qResSection.Uncertainties.Add(
                                Convert.ToSingle(Double.NaN));
                        else
                            qResSection.Uncertainties.Add(
                                Convert.ToSingle(tmpAns.UncertaintyStr,
                                System.Globalization.CultureInfo.InvariantCulture));
                        if (tmpAns.PassFailLowerStr == "")
                            qResSection.AlarmLimitsLow.Add(
                                Convert.ToSingle(Double.NaN));
                        else
                            qResSection.AlarmLimitsLow.Add(
                                Convert.ToSingle(tmpAns.PassFailLowerStr,
                                System.Globalization.CultureInfo.InvariantCulture));
                        if (tmpAns.PassFailUpperStr == "")
                            qResSection.AlarmLimitsHigh.Add(
                                Convert.ToSingle(Double.NaN));
                        else
                            qResSection.AlarmLimitsHigh.Add(
                                Convert.ToSingle(tmpAns.PassFailUpperStr,
                                System.Globalization.CultureInfo.InvariantCulture));
                        if (tmpAns.WarningLowerStr == "")
                            qResSection.WarningLimitsLow.Add(
                                Convert.ToSingle(Double.NaN));
                        else
                            qResSection.WarningLimitsLow.Add(
                                Convert.ToSingle(tmpAns.WarningLowerStr,
                                System.Globalization.CultureInfo.InvariantCulture));
                        if (tmpAns.WarningUpperStr == "")
                            qResSection.WarningLimitsHigh.Add(
                                Convert.ToSingle(Double.NaN));
                        else
                            qResSection.WarningLimitsHigh.Add(
                                Convert.ToSingle(tmpAns.WarningUpperStr,
                                System.Globalization.CultureInfo.InvariantCulture));
                        // Every answer receives the same title and body: empty when the method has
                        // no command, otherwise the title "Command" with the command text as body.
                        if (UVParmObject.QuantGeneral.MethodCommand.Length == 0)
                        {
                            qResSection.ResultTitleText.Add("");
                            qResSection.ResultBodyText.Add("");
                        }
                        else
                        {
                            qResSection.ResultTitleText.Add("Command");
                            qResSection.ResultBodyText.Add(
                                UVParmObject.QuantGeneral.MethodCommand);
                        }
                        // Uncertainty warning and alarm limits are always NaN and the uncertainty
                        // texts empty, so these lists are padded only to keep their indexes
                        // aligned.
                        qResSection.UncertaintyWarningLimitsHigh.Add(Convert.ToSingle(
                            Double.NaN));
                        qResSection.UncertaintyAlarmLimitsHigh.Add(Convert.ToSingle(
                            Double.NaN));
                        qResSection.UncertaintyTitleText.Add("");
                        qResSection.UncertaintyBodyText.Add("");
                    }

                    // Each call appends a new section rather than replacing an earlier one, so
                    // repeated calls accumulate results in the collection.
                    resCollection.QuantResultsList.Add(qResSection);

                    boolRes = true;
                }
            }

            // This step is independent of the results step above; its outcome does not change the
            // returned value.
            DataVectorInterfaces.IDataVector dvSub = null;

            // Runs only when a subtraction option other than NoSubtraction or AutoSubtractNoEffect
            // is chosen.
            if (UVParmObject.QuantProcessing.ProcSubtractOption != (int)SubtractionTypes.NoSubtraction
                && UVParmObject.QuantProcessing.ProcSubtractOption != (int)SubtractionTypes.AutoSubtractNoEffect)
            {
                // The in-memory reference is cloned into dvSub when both the flag is set and
                // ProcSubReferenceData exists; otherwise the spectrum named by ProcSubtractFile is
                // read with SpaFileReader, and a null read leaves dvSub null and skips the rest.
                if (UVParmObject.QuantProcessing.ProcSubSpectrumFromDV
                    && UVParmObject.QuantProcessing.ProcSubReferenceData != null)
                {
                    UVParmObject.QuantProcessing.ProcSubReferenceData.CloneTo(ref dvSub);
                }
                else
                {
                    DataContainers.IRSpectra SubSpec = DataFileIO.SpaFileReader.makeObj(UVParmObject.QuantProcessing.ProcSubtractFile);

                    if (SubSpec != null)
                        dvSub = SubSpec;
                }

                if (dvSub != null)
                {
                    DataVectorInterfaces.IDataVector dvTmp = null;
                    // Both derivative keys are removed from the subtraction spectrum and from the
                    // target spectrum, so the Add below never meets an existing DerivativeAbs
                    // entry.
                    if (dvSub.SupportDataVectors.TryGetValue((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeConc, out dvTmp))
                        dvSub.SupportDataVectors.Remove((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeConc);
                    if (dvSub.SupportDataVectors.TryGetValue((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeAbs, out dvTmp))
                        dvSub.SupportDataVectors.Remove((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeAbs);

                    if (Spectrum.SupportDataVectors.TryGetValue((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeConc, out dvTmp))
                        Spectrum.SupportDataVectors.Remove((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeConc);
                    if (Spectrum.SupportDataVectors.TryGetValue((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeAbs, out dvTmp))
                        Spectrum.SupportDataVectors.Remove((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeAbs);

                    // The subtraction spectrum is stored on the analysed spectrum under the
                    // DerivativeAbs key.
                    Spectrum.SupportDataVectors.Add((UInt32)DataVectorInterfaces.SupportDataTypes.DerivativeAbs, dvSub);

                    ParamObj.ParamObject xInfo = null;

                    // Same find-or-create sequence as for ResultsCollection, here for
                    // SpectralExtra.
                    IPList = Spectrum as IParamObjectList;
                    if (IPList != null)
                    {

                        xInfo = IPList.GetParamObjectByName("DataContainers.SpectralExtra") as ParamObj.ParamObject;
                        if (xInfo == null)
                        {
                            DataVectorInterfaces.IParamObjectManager pObjM = null;
                            IPList.GetParamManager(ref pObjM);
                            if (pObjM != null)
                            {
                                System.Collections.IList ilist = pObjM as System.Collections.IList;
                                DataContainers.SpectralExtra xinfoTmp = new DataContainers.SpectralExtra();
                                ilist.Add(xinfoTmp);
                            }
                        }
                        xInfo = IPList.GetParamObjectByName("DataContainers.SpectralExtra") as ParamObj.ParamObject;
                    }
                    if (xInfo != null)
                    {
                        //xInfo is now a DataContainers.SpectralExtra
                        DataContainers.SpectralExtra xInfoSE = xInfo as DataContainers.SpectralExtra;
                        if (xInfoSE != null)
                        {
                            // RatioType is only set when a subtraction spectrum was attached
                            // above.
                            xInfoSE.RatioType = 100; // ABS; though actually could be TRANSR
                        }

                    }
                }

            }

            // True only when a results section was appended.
            return boolRes;
        }

        /// <summary>
        /// Writes the absorptivity parsed from LastResultStr, a zero absorptivity intercept and, in
        /// some subtraction modes, the current pathlength into the spectrum's PathTempPress object.
        /// The result is true on every path, including a null spectrum or one that is not
        /// IRSpectra, in which case nothing changes.
        /// </summary>
        private bool AttachAbsorptivityToSpectrum(IQuantParameters QuantParmObject, DataVectorInterfaces.IDataVector Spectrum,
            string LastResultStr)
        {
            bool
                boolRes = true;

            QuantFileFormat.UVQuantParamObject UVParmObject = QuantParmObject as QuantFileFormat.UVQuantParamObject;

            IDataVector IDV = Spectrum;
            if (IDV == null)
                return boolRes;

            // With these styles surrounding spaces, a sign, group separators and an exponent are
            // accepted: " -1,234.5e-1 " parses as -123.45.
            double absPtvy;
            IParamObjectList IPList = Spectrum as IParamObjectList;

            // LastResultStr is parsed with the invariant culture, like the
            // parsing of the answers; an unparsable value stores an absorptivity of 0.
            if (!Double.TryParse(LastResultStr.ToString(
                System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint |
                System.Globalization.NumberStyles.AllowThousands |
                System.Globalization.NumberStyles.AllowExponent,
                System.Globalization.CultureInfo.InvariantCulture,
                out absPtvy))
            {

                absPtvy = 0;

            }

            ParamObj.ParamObject pathTemp = null;

            // Only IRSpectra carry a PathTempPress object here; other vector types are left
            // unchanged.
            if (Spectrum is DataContainers.IRSpectra)
            {

                // Find-or-create for PathTempPress: the lookup goes through IRSpectra, the
                // creation through the parameter manager, and the object is looked up again
                // afterwards.
                pathTemp = (Spectrum as DataContainers.IRSpectra).GetParamObjectByName("DataContainers.PathTempPress") as ParamObj.ParamObject;
                if (pathTemp == null)
                {
                    IPList = Spectrum as IParamObjectList;
                    if (IPList != null)
                    {
                        DataVectorInterfaces.IParamObjectManager pObjM = null;
                        IPList.GetParamManager(ref pObjM);
                        if (pObjM != null)
                        {
                            System.Collections.IList ilist = pObjM as System.Collections.IList;
                            DataContainers.PathTempPress pathTemp2 = new DataContainers.PathTempPress();
                            ilist.Add(pathTemp2);
                        }
                    }
                    pathTemp = (Spectrum as DataContainers.IRSpectra).GetParamObjectByName("DataContainers.PathTempPress") as ParamObj.ParamObject;
                }
                if (pathTemp != null)
                {
                    // The intercept is always forced to 0, and each field is written only when the
                    // stored value, converted to double, differs from the new one.
                    double interPtvy = 0;
                    int intInt = pathTemp.GetParamIndex("AbsorpIntercept");
                    double tmpDbl = Convert.ToDouble(pathTemp.GetParamValue(intInt));
                    if (interPtvy != tmpDbl)
                        pathTemp.SetParamValue(intInt, interPtvy);

                    intInt = pathTemp.GetParamIndex("Absorptivity");
                    tmpDbl = Convert.ToDouble(pathTemp.GetParamValue(intInt));
                    if (absPtvy != tmpDbl)
                        pathTemp.SetParamValue(intInt, absPtvy);

                    // The pathlength is copied only when no subtraction is done, or when manual
                    // subtraction uses a factor of exactly 0.0; absPtvy is reused to hold it
                    // because the absorptivity has already been written.
                    if (UVParmObject.QuantProcessing.ProcSubtractOption == (int)SubtractionTypes.NoSubtraction
                        || (UVParmObject.QuantProcessing.ProcSubtractOption == (int)SubtractionTypes.ManualSubtraction
                        && UVParmObject.QuantProcessing.ProcSubtractFactor == 0.0))
                    {
                        absPtvy = UVParmObject.QuantPathlength.CurrentPathlength;

                        intInt = pathTemp.GetParamIndex("Pathlength");
                        tmpDbl = Convert.ToDouble(pathTemp.GetParamValue(intInt));
                        if (absPtvy != tmpDbl)
                            pathTemp.SetParamValue(intInt, absPtvy);
                    }
                }
            }
            return boolRes;
        }

        /// <summary>
        /// Writes the pathlength parsed from LastResultStr, optionally a default pathlength from
        /// NLastResultStr, and the current subtract factor into the spectrum's PathTempPress
        /// object. Like the absorptivity routine, it returns true on every path and changes only
        /// IRSpectra.
        /// </summary>
        private bool AttachPathlengthToSpectrum(IQuantParameters QuantParmObject, DataVectorInterfaces.IDataVector Spectrum,
            string LastResultStr, string NLastResultStr, bool NLastBool)
        {
            bool
                boolRes = true;

            QuantFileFormat.UVQuantParamObject UVParmObject = QuantParmObject as QuantFileFormat.UVQuantParamObject;

            IDataVector IDV = Spectrum;
            if (IDV == null)
                return boolRes;

            double pathPtvy;
            double pathDefPtvy = 0;
            IParamObjectList IPList = Spectrum as IParamObjectList;

            // parse the main analysis pathlength first
            if (!Double.TryParse(LastResultStr.ToString(
                System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint |
                System.Globalization.NumberStyles.AllowThousands |
                System.Globalization.NumberStyles.AllowExponent,
                System.Globalization.CultureInfo.InvariantCulture,
                out pathPtvy))
            {

                // An unparsable pathlength is written as 0.
                pathPtvy = 0;

            }

            // then see if there is a valid default pass pathlength
            if (NLastBool && !Double.TryParse(NLastResultStr.ToString(
                System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint |
                System.Globalization.NumberStyles.AllowThousands |
                System.Globalization.NumberStyles.AllowExponent,
                System.Globalization.CultureInfo.InvariantCulture,
                out pathDefPtvy))
            {

                NLastBool = false;

            }

            ParamObj.ParamObject pathTemp = null;

            if (Spectrum is DataContainers.IRSpectra)
            {

                // Same find-or-create sequence for PathTempPress as in the absorptivity routine.
                pathTemp = (Spectrum as DataContainers.IRSpectra).GetParamObjectByName("DataContainers.PathTempPress") as ParamObj.ParamObject;
                if (pathTemp == null)
                {
                    IPList = Spectrum as IParamObjectList;
                    if (IPList != null)
                    {
                        DataVectorInterfaces.IParamObjectManager pObjM = null;
                        IPList.GetParamManager(ref pObjM);
                        if (pObjM != null)
                        {
                            System.Collections.IList ilist = pObjM as System.Collections.IList;
                            DataContainers.PathTempPress pathTemp2 = new DataContainers.PathTempPress();
                            ilist.Add(pathTemp2);
                        }
                    }

                    pathTemp = (Spectrum as DataContainers.IRSpectra).GetParamObjectByName("DataContainers.PathTempPress") as ParamObj.ParamObject;
                }
                if (pathTemp != null)
                {
                    // Pathlength is written only when it differs from the stored value.
                    int intInt = pathTemp.GetParamIndex("Pathlength");
                    double tmpDbl = Convert.ToDouble(pathTemp.GetParamValue(intInt));
                    if (pathPtvy != tmpDbl)
                        pathTemp.SetParamValue(intInt, pathPtvy);

                    if (NLastBool)
                    {

                        intInt = pathTemp.GetParamIndex("MeasureDefault");
                        tmpDbl = Convert.ToDouble(pathTemp.GetParamValue(intInt));
                        if (pathDefPtvy != tmpDbl)
                            pathTemp.SetParamValue(intInt, pathDefPtvy);

                    }

                    // The subtract factor is recorded under the same subtraction condition that
                    // attaches the subtraction spectrum to the results; pathPtvy is reused since
                    // the pathlength is already stored.
                    if (UVParmObject.QuantProcessing.ProcSubtractOption != (int)SubtractionTypes.NoSubtraction
                        && UVParmObject.QuantProcessing.ProcSubtractOption != (int)SubtractionTypes.AutoSubtractNoEffect)
                    {
                        pathPtvy = UVParmObject.QuantProcessing.ProcCurrentSubtractFactor;

                        intInt = pathTemp.GetParamIndex("SubtractFactor");
                        tmpDbl = Convert.ToDouble(pathTemp.GetParamValue(intInt));
                        if (pathPtvy != tmpDbl)
                            pathTemp.SetParamValue(intInt, pathPtvy);

                    }


                }
            }
            return boolRes;
        }

        /// <summary>
        /// Base version returns false with the answer "-1".
        /// </summary>
        public virtual bool InflectionMeasure(DataVectorInterfaces.IDataVector Spectrum,
            string MeasureName, double RegionStart, double RegionEnd, int SmoothingType, int SmoothingLevel,
            int DecimalDigits, out string AnswerStr)
        {
            AnswerStr = "-1";

            return false;
        }

        /// <summary>
        /// Forwards with a region of 0.0 to 0.0, so the meaning of that empty region is left to
        /// whichever override of the virtual overload runs.
        /// </summary>
        public bool InflectionMeasure(DataVectorInterfaces.IDataVector Spectrum,
            string MeasureName, int SmoothingType, int SmoothingLevel,
            int DecimalDigits, out string AnswerStr)
        {

            return InflectionMeasure(Spectrum, MeasureName, 0.0, 0.0, SmoothingType, SmoothingLevel, DecimalDigits, out AnswerStr);
        }

        /// <summary>
        /// Base version returns false with the answer "-1".
        /// </summary>
        public virtual bool DoCenterOfGravityMeasurement(DataVectorInterfaces.IDataVector Spectrum, double PercentThreshold,
            double RegionStart, double RegionEnd, int BaselinePoints, double Baseline1Point, double Baseline2Point, out string AnswerStr)
        {
            AnswerStr = "-1";

            return false;
        }

        /// <summary>
        /// Builds a spectrum for component Ind1 scaled by ResultAnswer, taken either from stored
        /// pure-spectrum contributions or from an average of per-unit standard spectra in the
        /// library. The returned value is false on every path; a produced spectrum shows only as a
        /// non-null ScaleSpectrum.
        /// </summary>
        private bool TQComputeScaledAnsSpectrum(IQuantParameters QuantParmObject, int Ind1,
            double ConcentLow, double ConcentHigh, double ResultAnswer, double UncertaintyAnswer,
            out DataVectorInterfaces.IDataVector ScaleSpectrum)
        {
            bool
                boolRes = false;
            double
                dblTmp = 0.0;
            QuantFileFormat.UVQuantParamObject UVPO = QuantParmObject as QuantFileFormat.UVQuantParamObject;
            DataContainers.IRSpectra
                IRSn = null;
            ScaleSpectrum = null;
            // Equal bounds mean no concentration window (-1e20 to 1e20); reversed bounds are
            // swapped, so low 5 and high 2 become 2 to 5.
            if (ConcentLow == ConcentHigh)
            {
                ConcentLow = -1.0E+20;
                ConcentHigh = 1.0E+20;
            }
            else if (ConcentLow > ConcentHigh)
            {
                double dblSwap = ConcentLow;
                ConcentLow = ConcentHigh;
                ConcentHigh = dblSwap;

            }

            // Exits without a spectrum unless the method type is TQAnalyst_BC or TQAnalyst_CG,
            // Ind1 is a valid component index, F ratio is off, and the library name and the three
            // standard arrays are present.
            if (UVPO.QuantGeneral.TQMethodType != (int)QuantMethodType.TQAnalyst_BC
                && UVPO.QuantGeneral.TQMethodType != (int)QuantMethodType.TQAnalyst_CG)
            {
                return boolRes;
            }

            if (Ind1 >= UVPO.QuantComponents.NumberComponents)
                return boolRes;

            if (UVPO.QuantGeneral.UseFRatio)
                return boolRes;

            if (UVPO.QuantStandards.StdLibraryName == null || UVPO.QuantStandards.StdLibraryName.Length == 0)
                return boolRes;

            if (UVPO.QuantStandards.StdConcArray == null)
                return boolRes;

            if (UVPO.QuantStandards.StdUsageArray == null)
                return boolRes;

            if (UVPO.QuantStandards.StdIndexArray == null)
                return boolRes;

            // StdConcArray rows are standards and columns components, as it is indexed [standard,
            // component] below.
            int NumStds = UVPO.QuantStandards.StdConcArray.GetLength(0);
            // Only components reported by PLS1, PCR or ILS get a scaled spectrum.
            if (UVPO.QuantComponents.ComponentList[Ind1].ComponentReportOption != ReportingTypes.ssReportPLS1
                && UVPO.QuantComponents.ComponentList[Ind1].ComponentReportOption != ReportingTypes.ssReportPCR
                && UVPO.QuantComponents.ComponentList[Ind1].ComponentReportOption != ReportingTypes.ssReportILS)
            {
                return boolRes;
            }
            if (UVPO.QuantStandards.PureSpecContrib != null)
            {
                // The first listed standard is read only as a template whose ordinates are
                // replaced; a positive index is shifted to zero-based, so 3 reads entry 2 while 0
                // stays 0.
                int IV = UVPO.QuantStandards.StdIndexArray[0];
                if (IV > 0)
                    IV = IV - 1;

                IRSn = LbReader.makeObj(UVPO.QuantStandards.StdLibraryName, IV);

                if (IRSn != null)
                {
                    bool
                        boolATme = false;
                    // Num1 counts PLS1, PCR and ILS components up to Ind1 and becomes the row of
                    // PureSpecContrib; for components [PLS1, other, PCR] and Ind1 = 2 the count is
                    // 2, giving row 1.
                    int Num1 = 0;
                    for (int i = 0; i <= Ind1; i++)
                    {
                        if (UVPO.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.ssReportPLS1
                            || UVPO.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.ssReportPCR
                            || UVPO.QuantComponents.ComponentList[i].ComponentReportOption == ReportingTypes.ssReportILS)
                        {
                            Num1++;
                            if (i == Ind1)
                                boolATme = true;
                        }
                    }

                    if (Num1 > 0)
                        Num1 = Num1 - 1;

                    if (boolATme)
                    {
                        double[] DblA = null;
                        // The row must exist and the template's point count must equal the
                        // contribution width; otherwise the values are not written and the
                        // template keeps the library ordinates.
                        if (Num1 < UVPO.QuantStandards.PureSpecContrib.GetLength(0))
                        {
                            IRSn.GetDataByType(DataVectorInterfaces.DimensionTypes.Ordinate, ref DblA);

                            if (DblA.GetLength(0) == UVPO.QuantStandards.PureSpecContrib.GetLength(1))
                            {
                                for (int i = 0; i < DblA.GetLength(0); i++)
                                {
                                    DblA[i] = (double)UVPO.QuantStandards.PureSpecContrib[Num1, i];
                                }
                            }
                        }
                    }
                    else
                        IRSn = null;
                }
            }
            else
            {
                // Without contributions, every qualifying standard is divided by its concentration
                // and the results are averaged.
                int NumUsed = 0;
                for (int i = 0; i < NumStds; i++)
                {
                    double dblActConc = UVPO.QuantStandards.StdConcArray[i, Ind1];
                    int intCnt = UVPO.QuantStandards.StdIndexArray[i];

                    // A standard qualifies when its usage flag is 0, its library index is
                    // positive, and its concentration for Ind1 lies inside the window and above
                    // dblTmp, which is 0.
                    if (UVPO.QuantStandards.StdUsageArray[i] == 0
                        && intCnt > 0
                        && dblActConc >= ConcentLow && dblActConc <= ConcentHigh
                        && dblActConc > dblTmp
                        )
                    {
                        //  Count the number of components with concent greater than 0.
                        //    This number needs to be one OR MORE than the component
                        //    currently being inderlined.

                        int NumMeasMe = 0;
                        // NumMeasMe stays 0, so any other PLS1 or PCR component with a positive
                        // concentration in the same standard sets TrueMe false; only standards
                        // where Ind1 is the sole such component are used, and ILS components are
                        // not counted.
                        int NumConsMe = 0;
                        bool TrueMe = true;
                        for (int j = 0; TrueMe && j < UVPO.QuantComponents.NumberComponents; j++)
                        {
                            if (j == Ind1)
                            {
                                continue;
                            }

                            if (UVPO.QuantComponents.ComponentList[j].ComponentReportOption == ReportingTypes.ssReportPLS1
                                || UVPO.QuantComponents.ComponentList[j].ComponentReportOption == ReportingTypes.ssReportPCR)
                            {
                                if (UVPO.QuantStandards.StdConcArray[i, j] > dblTmp)
                                {
                                    NumConsMe++;
                                    if (NumConsMe > NumMeasMe)
                                        TrueMe = false;
                                }
                            }

                        }
                        if (TrueMe)
                        {
                            // Library indexes in StdIndexArray are one-based here, hence intCnt -
                            // 1.
                            DataContainers.IRSpectra IRStd = LbReader.makeObj(UVPO.QuantStandards.StdLibraryName, intCnt - 1);

                            if (IRStd != null)
                            {
                                // Dividing by the concentration gives a per-unit spectrum; a
                                // standard at concentration 4 has every ordinate divided by 4. The
                                // first one becomes IRSn, and later ones are summed into it.
                                VectorOperations.Divide(IRStd, dblActConc);

                                NumUsed++;
                                if (NumUsed == 1)
                                {
                                    IRSn = IRStd;
                                }
                                else
                                {
                                    VectorOperations.AddInPlace(IRSn, IRStd);
                                    IRStd = null;
                                }
                            }
                        }

                    }
                }

                // With three standards used the sum is divided by 3; a single standard needs no
                // division, and none leaves IRSn null so no spectrum is returned.
                if (NumUsed > 1)
                {
                    double dblUsed = (double)NumUsed;
                    VectorOperations.Divide(IRSn, dblUsed);
                    IRSn.Title = UVPO.QuantComponents.ComponentList[Ind1].ComponentName;
                }
            }

            if (IRSn != null)
            {
                // The multiplier falls back from the component value (if at least 0.1) to the
                // general factor, then to 2.5 when outside 0.25 to 200; a component value of 0.05
                // with a general factor of 300 gives 2.5.
                double dblMltFactor = UVPO.QuantComponents.ComponentList[Ind1].ComponentDetectionLevelMult;
                if (dblMltFactor < 0.1)
                    dblMltFactor = UVPO.QuantGeneral.DetectionMultFactor;
                if (dblMltFactor < 0.25 || dblMltFactor > 200)
                    dblMltFactor = 2.5;

                if (UVPO.QuantGeneral.TQMethodType == (int)QuantMethodType.TQAnalyst_CG)
                    // Center of Gravity method should return a very small value here.
                    dblMltFactor = 1.5;

                // An answer below the multiplier times its uncertainty is treated as not detected;
                // with 2.5 and an uncertainty of 0.4, an answer of 0.8 is below 1.0, so the
                // spectrum becomes all zeros.
                if (ResultAnswer < dblMltFactor * UncertaintyAnswer)
                    ResultAnswer = 0;

                // Scaling by the answer makes the per-unit spectrum represent the predicted amount
                // of this component; it is then titled with the component name and made explicit
                // before being handed out.
                VectorOperations.Multiply(IRSn, ResultAnswer);
                IRSn.Title = UVPO.QuantComponents.ComponentList[Ind1].ComponentName;

                ScaleSpectrum = IRSn;
                VectorTools.MakeDataVectorExplicit(ref ScaleSpectrum);
            }

            return boolRes;
        }

    }
}
