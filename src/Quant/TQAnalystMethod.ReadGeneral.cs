/*
 * Maps a TQ method file's header data onto a UVQuantParamObject and runs predictions through
 * InternalPredict. Every Predict overload and PseudoPredictOutput forwards to InternalPredict with
 * fixed flags, and ResidualAtmosSpectrum wraps that call in a log transform before it and an
 * exponential after it. GetTQGeneralInfo and GetTQPathlength read a DataFileIO.QntHeaderInfo into
 * the QuantGeneral and QuantPathlength sections. Both take ErrorList and DoUncalibrate by ref:
 * each setting they cannot convert adds a message and sets DoUncalibrate to true, and neither
 * method ever sets it back to false. The TQMake* helpers copy header arrays element by element
 * into newly allocated arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices; // HandleProcessCorruptedStateExceptions;

using NorleriaDefines;
using NorleriaUtilities;

using CommandInterfaces;
using DataVectorInterfaces;
using QuantInterfaces;
using DataVectorBaseItems;   // VectorProperties
using QuantFileFormat;
using SpectraFileFormat;
using ParamObject;      // StringParameters

using Quant.Properties;
using ParameterObject;
using QuantMethods;
using LBReader;

namespace Quant
{
   public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
    {
        /// <summary>
        /// Passes a null parameter object, true as the second argument, DoReport true and false as
        /// the fifth argument, and discards the error list InternalPredict returns.
        /// </summary>
        public override bool Predict(IDataVector Spectrum)
        {
            List<string> ErrorList;
            return this.InternalPredict(null, true, Spectrum, true, false, out ErrorList);
        }

        /// <summary>
        /// Same as the single-spectrum overload but with the caller's parameter object and report
        /// flag; the error list is still discarded.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport)
        {
            List<string> ErrorList;
            return this.InternalPredict(QuantParmObject, true, Spectrum,DoReport, false, out ErrorList);
        }

        /// <summary>
        /// Forwards Spectrum, not SpectrumOrig, to InternalPredict, with the same flags as the
        /// three-argument overload.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector SpectrumOrig, IDataVector Spectrum, bool DoReport)
        {
            List<string> ErrorList;
            return this.InternalPredict(QuantParmObject, true, Spectrum, DoReport, false, out ErrorList);
        }

        /// <summary>
        /// Same call as the one-argument overload, but the caller receives the error list.
        /// </summary>
        public override bool Predict(IDataVector Spectrum, out List<string> ErrorList)
        {
            return this.InternalPredict(null, true, Spectrum, true, false, out ErrorList);
        }

        /// <summary>
        /// Passes the caller's parameter object and report flag through and hands back the error
        /// list.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport, out List<string> ErrorList)
        {
            return this.InternalPredict(QuantParmObject, true, Spectrum, DoReport, false, out ErrorList);
        }

        /// <summary>
        /// As with the non-out four-argument overload, only Spectrum reaches InternalPredict.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector SpectrumOrig, IDataVector Spectrum, bool DoReport, out List<string> ErrorList)
        {
            return this.InternalPredict(QuantParmObject, true, Spectrum, DoReport, false, out ErrorList);
        }

        /// <summary>
        /// Predicts on the CloneTo result of SpectrumInput, not on SpectrumInput, and returns
        /// component 0's residual as SpectrumOutput. For Absorbance or LogReciprocal data the
        /// points are put through -ln before the prediction and exp(-x) afterwards. Returns false
        /// if the prediction fails or no residual is available; in both cases SpectrumOutput stays
        /// null.
        /// </summary>
        public override bool ResidualAtmosSpectrum(IQuantParameters QuantParmObject, IDataVector SpectrumInput, out IDataVector SpectrumOutput, out List<string> ErrorList)
        {
            SpectrumOutput = null;
            IDataVector Spectrum1i;
            SpectrumInput.CloneTo(out Spectrum1i);
            double[] TempData = null;

            // Don't want atmos residual to be super small if atmos suppr was on
            AxisTypes YAxisType = DataVectorOperations.VectorTools.YAxisType(Spectrum1i);
            // The transform below runs only if GetPointers succeeds; otherwise the prediction
            // still runs on the untouched clone.
            bool Status = DataVectorOperations.VectorTools.GetPointers(Spectrum1i, out TempData);
            if (Status)
            {
                // Only absorbance-like Y axes are transformed; every other axis type goes into
                // InternalPredict as it is.
                if (YAxisType == AxisTypes.Absorbance || YAxisType == AxisTypes.LogReciprocal)
                {
                    int NPoints = TempData.Length;
                    int i;
                    double MaxPos;
                    // TempData[0] is read before the loop, so this branch needs at least one data
                    // point.
                    MaxPos = TempData[0];
                    for (i = 1; i < NPoints; i++)
                    {
                        if (TempData[i] > MaxPos)
                        {
                            MaxPos = TempData[i];
                        }
                    }
                    // The floor is one millionth of the largest value, so every value passed to
                    // Math.Log below is at least this floor. Example: a maximum of 2.0 gives a
                    // floor of 2e-6.
                    MaxPos = MaxPos / 1000000;
                    for (i = 0; i < NPoints; i++)
                    {
                        // Negative values are first made positive, then raised to the floor. With
                        // a floor of 2e-6, -0.5 becomes 0.5 and maps to -ln(0.5) = 0.693, while 0
                        // becomes 2e-6 and maps to about 13.12.
                        if (TempData[i] < 0) TempData[i] = -TempData[i];
                        if (TempData[i] < MaxPos) TempData[i] = MaxPos;
                        TempData[i] = -Math.Log(TempData[i]);
                    }
                }

            }
            // This is the one call in this file that passes true as InternalPredict's fifth
            // argument; every Predict overload passes false there. DoReport is false here.
            Status = InternalPredict(QuantParmObject, true, Spectrum1i, false, true, out ErrorList);
            if (Status)
            {
                UVQuantParamObject UVParamObject;
                // Without a caller object, the method's own m_QuantParamObject is the one whose
                // residual is read.
                if (QuantParmObject == null)
                {
                    QuantParmObject = this.m_QuantParamObject;
                    UVParamObject = m_QuantParamObject as UVQuantParamObject;
                }
                else
                {
                    // A caller object that is not a UVQuantParamObject gives null here, which
                    // leaves SpectrumOutput null and the result false.
                    UVParamObject = QuantParmObject as UVQuantParamObject;
                    // Preserve the first time by QuantParamObject
                    if (m_QuantParamObject == null) m_QuantParamObject = UVParamObject;
                }
                if (UVParamObject != null)
                {
                    // ComponentList must have at least one entry; only component 0's residual is
                    // used.
                    if (UVParamObject.QuantComponents.ComponentList[0].ComponentResidualDV != null)
                    {
                        // Uses the Y axis type of the input taken before the log transform, so the
                        // exponential undoes exactly the step applied above. Example: 0.693 maps
                        // back to exp(-0.693) = 0.5.
                        if (YAxisType == AxisTypes.Absorbance || YAxisType == AxisTypes.LogReciprocal)
                        {
                            // The return value of GetPointers is not checked here, unlike at the
                            // first call.
                            DataVectorOperations.VectorTools.GetPointers(UVParamObject.QuantComponents.ComponentList[0].ComponentResidualDV, out TempData);
                            int NPoints = TempData.Length;
                            for (int i = 0; i < NPoints; i++)
                            {
                                TempData[i] = Math.Exp(-(TempData[i]));
                            }
                        }
                    }
                    // The residual is returned without a CloneTo step, so SpectrumOutput is the
                    // same object that component 0 holds.
                    SpectrumOutput = UVParamObject.QuantComponents.ComponentList[0].ComponentResidualDV;
                }
                // A null residual turns an otherwise successful prediction into a false result.
                if (SpectrumOutput == null) Status = false;
            }
            return Status;
        }

        /// <summary>
        /// Calls InternalPredict with false as the second argument, no parameter object and a null
        /// spectrum. Report flag is true and the error list is dropped.
        /// </summary>
        public override bool PseudoPredictOutput()
        {
            List<string> ErrorList;
            return this.InternalPredict(null, false, null, true, false, out ErrorList);
        }

        /// <summary>
        /// Ignores every argument, always sets CanCalibrate to 0 and returns true.
        /// </summary>
        public override bool CanMethodBeCalibrated(IQuantParameters QuantParmObject, int ComponentNum, int CorrectOrder, int CorrectZero,
                                           int PredefStdNum, int ReplicateNum, out int CanCalibrate)
        {
            CanCalibrate = 0;
            return true;
        }

        /// <summary>
        /// Ignores its inputs and always reports that standards are neither supported nor present,
        /// returning true.
        /// </summary>
        public override bool DoesMethodSupportStandards(IQuantParameters QuantParmObject, int ComponentNum, out bool SupportStandards, out bool DoStandardsAlreadyExist)
        {
            SupportStandards = false;
            DoStandardsAlreadyExist = false;
            return true;
        }

        /// <summary>
        /// Copies a 2-D array into a new array of the same shape, element by element. Example: a
        /// 2x3 input gives a new 2x3 array with equal values. A null input gives false and a null
        /// OutArray.
        /// </summary>
        private bool TQMakeArray(double[,] Array, out double[,] OutArray)
        {
            OutArray = null;
            if (Array == null) return false;
            if (Array.Rank != 2) return false;
             int Dim1 = Array.GetLength(0);
            int Dim2 = Array.GetLength(1);
            OutArray = new Double[Dim1, Dim2];
            for (int i = 0; i < Dim1; i++)
            {
                for (int j = 0; j < Dim2; j++)
                {
                    OutArray[i, j] = Array[i, j];
                }
            }
            return true;
        }

        /// <summary>
        /// One-dimensional version of TQMakeArray. A null input gives false and leaves OutArray
        /// null, so callers that ignore the return value get null.
        /// </summary>
        private bool TQMake1DArray(double[] Array, out double[] OutArray)
        {
            OutArray = null;
            if (Array == null) return false;
            if (Array.Rank != 1) return false;
            int Dim1 = Array.GetLength(0);
            OutArray = new Double[Dim1];
            for (int i = 0; i < Dim1; i++)
            {
                    OutArray[i] = Array[i];
            }
            return true;
        }

        /// <summary>
        /// Same copy for int vectors: a new Int32 array of equal length with the same values, or
        /// false and null for a null input.
        /// </summary>
        private bool TQMakeIntVector(int[] Vector, out int[] OutVector)
        {
            OutVector = null;
            if (Vector == null) return false;
            if (Vector.Rank != 1) return false;
            int Dim1 = Vector.GetLength(0);
            OutVector = new Int32[Dim1];
            for (int i = 0; i < Dim1; i++)
            {
                OutVector[i] = Vector[i];
            }
            return true;
        }

        /// <summary>
        /// Fills QuantGeneral from the TQ header, misc and report blocks. The wQuantType code
        /// decides MethodType, the description and whether atmospheric residuals apply.
        /// QuantParmObject must be a UVQuantParamObject, because the result of the as-cast is used
        /// without a null check. Every field after the type branch is copied whatever the type, so
        /// unsupported methods still get a complete QuantGeneral.
        /// </summary>
        private void GetTQGeneralInfo(IQuantParameters QuantParmObject, DataFileIO.QntHeaderInfo TQInfo, string FileName,ref List<string> ErrorList, ref Boolean DoUncalibrate)
        {
            string ErrorItem;
            UVQuantParamObject UVQuantParmObject = QuantParmObject as UVQuantParamObject;
            // Main Method
            if (TQInfo.TQHeader.wQuantType == 29) // PLS
            {
                // Codes 29, 30, 65, 69 and 31-with-PCRSpecial-12 all get MethodType 8. Only 68
                // gets 3, and any other code falls to the final else with MethodType 0.
                UVQuantParmObject.QuantGeneral.MethodType = 8;
                UVQuantParmObject.QuantGeneral.MethodTypeDescription = Resources.IDS_TQPLS;
                UVQuantParmObject.QuantGeneral.TQMethodType = 29;
                UVQuantParmObject.QuantGeneral.DoAtmosResidual = false;
            }
            else if (TQInfo.TQHeader.wQuantType == 30) // CLS
            {
                UVQuantParmObject.QuantGeneral.MethodType = 8;
                UVQuantParmObject.QuantGeneral.MethodTypeDescription = Resources.IDS_TQCLS;
                UVQuantParmObject.QuantGeneral.TQMethodType = 30;
                UVQuantParmObject.QuantGeneral.DoAtmosResidual = false;
                // CLS is accepted, but any nonzero augmentation flag adds an error and marks the
                // method for uncalibration.
                if (TQInfo.TQMiscInfo.wAugmentCLS != 0)
                { // Do not know how augmentation was made so cannot convert
                    ErrorItem = Resources.IDS_NoAugmentedCLS;
                    ErrorList.Add(ErrorItem);
                    DoUncalibrate = true;                
                }
            }
            else if (TQInfo.TQHeader.wQuantType == 65) // Regular Beers Law
            {
                UVQuantParmObject.QuantGeneral.MethodType = 8;
                UVQuantParmObject.QuantGeneral.MethodTypeDescription = Resources.IDS_TQBeersLaw;
                UVQuantParmObject.QuantGeneral.TQMethodType = 65;
                UVQuantParmObject.QuantGeneral.DoAtmosResidual = false;
            }
            else if (TQInfo.TQHeader.wQuantType == 68) // Measure Only
            {
                UVQuantParmObject.QuantGeneral.MethodType = 3;
                UVQuantParmObject.QuantGeneral.MethodTypeDescription = Resources.IDS_TQMeasureOnly;
                UVQuantParmObject.QuantGeneral.TQMethodType = 68;
                UVQuantParmObject.QuantGeneral.DoAtmosResidual = false;
                // This assignment must come before the bCalibrated test further down. It makes
                // that test take the calibrated branch for Measure Only, so no IDS_NotCalibrated
                // message is added for this type.
                TQInfo.TQMiscInfo.bCalibrated = 1; // Mark as calibrated since this is not really needed.  It is the one non-calibrated TQ Method
            }
            else if (TQInfo.TQHeader.wQuantType == 69) // Similarity
            {
                UVQuantParmObject.QuantGeneral.MethodType = 8;
                UVQuantParmObject.QuantGeneral.MethodTypeDescription = Resources.IDS_TQSimilarityMatch;
                UVQuantParmObject.QuantGeneral.TQMethodType = 69;
                UVQuantParmObject.QuantGeneral.DoAtmosResidual = false;
            }
            else if (TQInfo.TQHeader.wQuantType == 31 && TQInfo.TQMiscInfo.wPCRSpecial == 12) // Atmospheric Suppression
            {
                UVQuantParmObject.QuantGeneral.MethodType = 8;
                UVQuantParmObject.QuantGeneral.MethodTypeDescription = Resources.IDS_TQAtmos;
                UVQuantParmObject.QuantGeneral.TQMethodType = 31;
                // Atmospheric suppression is the only type here that turns DoAtmosResidual on. It
                // requires code 31 together with PCRSpecial 12; code 31 with any other PCRSpecial
                // value falls to the else branch and is reported as PCR.
                UVQuantParmObject.QuantGeneral.DoAtmosResidual = true;
            }
            else
            {
 
                // Unsupported types keep their raw code in TQMethodType, but MethodTypeDescription
                // is not set in this branch.
                UVQuantParmObject.QuantGeneral.MethodType = 0;
                UVQuantParmObject.QuantGeneral.TQMethodType = TQInfo.TQHeader.wQuantType;

                String Str;
                if (TQInfo.TQHeader.wQuantType == 31)
                    Str = "PCR";
                else if (TQInfo.TQHeader.wQuantType == 66)
                    Str = "Discriminant Analysis";
                else if (TQInfo.TQHeader.wQuantType == 67)
                    Str = "Search";
                else if (TQInfo.TQHeader.wQuantType == 10)
                    Str = "Undecided";
                else if (TQInfo.TQHeader.wQuantType == 128)
                    Str = "QC Compare";
                else if (TQInfo.TQHeader.wQuantType == 133)
                    Str = "SMLR";
                else if (TQInfo.TQHeader.wQuantType == 134)
                    Str = "Distance Match";
                else if (TQInfo.TQHeader.wQuantType == 89)
                    Str = "Combine Multiple Methods";
                else
                    Str = "";
                // A known code puts its name into the message; an unknown code puts the number
                // itself. Example: 66 gives "Discriminant Analysis", while 200 gives 200.
                if (Str.Length == 0)
                {
                    ErrorItem = String.Format(Resources.IDS_MethodTypeNotSupported, TQInfo.TQHeader.wQuantType);
                }
                else
                {
                    ErrorItem = String.Format(Resources.IDS_MethodTypeNotSupported, Str);
                }
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            }
            UVQuantParmObject.QuantGeneral.MethodFileName = FileName;

            // From here on the values are copied whatever the method type, including types already
            // flagged as unsupported.
            UVQuantParmObject.QuantGeneral.MethodName = TQInfo.TQReportInfo.szMethodTitle;
            UVQuantParmObject.QuantGeneral.MethodCalibrationType = 0;
            UVQuantParmObject.QuantGeneral.MethodDescription = "";
            UVQuantParmObject.QuantGeneral.RevisionNumber = TQInfo.TQHeader.wRevisionNumber;
            UVQuantParmObject.QuantGeneral.PCRSpecial = TQInfo.TQMiscInfo.wPCRSpecial;
            UVQuantParmObject.QuantGeneral.CenterData = TQInfo.TQHeader.wCenterData;
            UVQuantParmObject.QuantGeneral.ScaleData = TQInfo.TQHeader.wMeanScale;
            UVQuantParmObject.QuantGeneral.OtherDecimalDigits = TQInfo.TQReportInfo.wOtherRepDecimalDigits;
            UVQuantParmObject.QuantGeneral.NumStds = TQInfo.TQHeader.wNumStandards;
            UVQuantParmObject.QuantGeneral.DecimalSeparator = TQInfo.TQMiscInfo.wComposDecimalSep;
            UVQuantParmObject.QuantGeneral.ItemSeparator = TQInfo.TQMiscInfo.wComposItemSep;
            UVQuantParmObject.QuantGeneral.SaveTextReport = TQInfo.TQMiscInfo.wSaveTextReport;
            // dwRevDate is rebased from the 1899 epoch to the Unix epoch before the offset is
            // added to 1970-01-01. Example: a dwRevDate of 2209075200 + 86400 gives TotalSeconds
            // 86400, which is 1970-01-02.
            uint TotalSeconds = TQInfo.TQMiscInfo.dwRevDate - 2209075200; // Seconds between Dec/31/1899 and Jan/01/1970 = 2209075200
            DateTime DateBegin = new DateTime(1970, 1, 1);
            System.TimeSpan Span = new System.TimeSpan(0, 0, 0, (int)TotalSeconds, 0);
            DateBegin = DateBegin.Add(Span);
            // Creation and last-update dates both get the one revision date, since the header
            // supplies only that single value.
            UVQuantParmObject.QuantGeneral.DateLastUpdate = DateBegin;
            UVQuantParmObject.QuantGeneral.DateMethodCreated = DateBegin;
            // The byte flags below all follow the same rule: 0 means false and any nonzero value
            // means true.
            if (TQInfo.TQReportInfo.bAttachToSpectrum == 0)
            {
                UVQuantParmObject.QuantGeneral.AttachAnswersToSpectrum = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.AttachAnswersToSpectrum = true;
            }
            if (TQInfo.TQReportInfo.bAttachPathToSpectrum == 0)
            {
                UVQuantParmObject.QuantGeneral.AttachPathlengthToSpectrum = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.AttachPathlengthToSpectrum = true;
            }
            if (TQInfo.TQReportInfo.bAttachSlopeToSpectrum == 0)
            {
                UVQuantParmObject.QuantGeneral.AttachSlopeToSpectrum = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.AttachSlopeToSpectrum = true;
            }
            if (TQInfo.TQMiscInfo.bUseFRatioLimits == 0)
            {
                UVQuantParmObject.QuantGeneral.UseFRatio = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.UseFRatio = true;
            }
            // More than one sub-calibration is reported and forces uncalibration, but reading
            // carries on.
            if (TQInfo.TQMiscInfo.wNumSubCalibrations > 1)
            {
                ErrorItem = Resources.IDS_NoTargetStandards;
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            }

            // Calibration Information

            if (TQInfo.TQMiscInfo.bCalibrated == 0)
            {
                // An uncalibrated file adds a message but, unlike the unsupported settings, does
                // not set DoUncalibrate.
                UVQuantParmObject.QuantGeneral.MethodCalibrated = false;
                ErrorItem = Resources.IDS_NotCalibrated;
                ErrorList.Add(ErrorItem);
            }
            else
            {
                UVQuantParmObject.QuantGeneral.MethodCalibrated = true;
            }
            UVQuantParmObject.QuantGeneral.PureSpectrumContrib = TQInfo.TQReportInfo.wPureSpectrumContrib;
            UVQuantParmObject.QuantGeneral.DetectionMultFactor = TQInfo.TQReportInfo.nfDetectionMultFactor;
            // Data types 3 and 4 both map to Time. Type 5, and any type not listed, counts as an
            // unknown X axis and forces uncalibration.
            if (TQInfo.TQMiscInfo.wDataType == 1)
            {
                UVQuantParmObject.QuantGeneral.SpectrumXAxisType = AxisTypes.WaveNum;
            }
            else if (TQInfo.TQMiscInfo.wDataType == 2)
            {
                UVQuantParmObject.QuantGeneral.SpectrumXAxisType = AxisTypes.WaveLen;
            }
            else if (TQInfo.TQMiscInfo.wDataType == 3)
            {
                UVQuantParmObject.QuantGeneral.SpectrumXAxisType = AxisTypes.Time;
            }
            else if (TQInfo.TQMiscInfo.wDataType == 4)
            {
                UVQuantParmObject.QuantGeneral.SpectrumXAxisType = AxisTypes.Time;
            }
            else if (TQInfo.TQMiscInfo.wDataType == 6)
            { // Need to use this for bands as the x axis is not defined
                UVQuantParmObject.QuantGeneral.SpectrumXAxisType = AxisTypes.NoType;
            }
            else
            {
                ErrorItem = Resources.IDS_NoXAxisType;
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            }
            // Y unit codes 0, 1, 2, 4 and 6 are mapped; 3, 5 and any other value are reported and
            // force uncalibration.
            if (TQInfo.TQHeader.wYUnits == 1)
            {
                UVQuantParmObject.QuantGeneral.SpectrumYAxisType = AxisTypes.Transmission;
            }
            else if (TQInfo.TQHeader.wYUnits == 2)
            {
                UVQuantParmObject.QuantGeneral.SpectrumYAxisType = AxisTypes.Reflectance;
            }
            else if (TQInfo.TQHeader.wYUnits == 4)
            {
                UVQuantParmObject.QuantGeneral.SpectrumYAxisType = AxisTypes.KubelkaMunk;
            }
            else if (TQInfo.TQHeader.wYUnits == 0)
            {
                UVQuantParmObject.QuantGeneral.SpectrumYAxisType = AxisTypes.Absorbance;
            }
            else if (TQInfo.TQHeader.wYUnits == 6)
            {
                UVQuantParmObject.QuantGeneral.SpectrumYAxisType = AxisTypes.ppmAbsorbance;
            }
            else
            {
                ErrorItem = Resources.IDS_NoYAxisType;
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            }
            // Match & Other Specific Inforamtion
            UVQuantParmObject.QuantGeneral.MatchSimilarityAlgorithm  = TQInfo.TQReportInfo.nSimilarityAlgorithm;
            UVQuantParmObject.QuantGeneral.MatchType = TQInfo.TQMiscInfo.wMatchType;
            UVQuantParmObject.QuantGeneral.MatchPassFailThreshold  = TQInfo.TQReportInfo.nfPassFailThreshold;

            UVQuantParmObject.QuantGeneral.FRatioAsUncertainty = TQInfo.TQMiscInfo.wFRatioAsUncertainty;
            UVQuantParmObject.QuantGeneral.IsSimulated = false;
            // Only the exact value 1 enables AllowAlwaysPass; any other nonzero value leaves it
            // false.
            if (TQInfo.TQMiscInfo.wAllowAlwaysPass == 1)
            {
                UVQuantParmObject.QuantGeneral.AllowAlwaysPass = true;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.AllowAlwaysPass = false;
            }
            UVQuantParmObject.QuantGeneral.AmpDoSpectrumShift = TQInfo.TQMiscInfo.wAmp_DoSpectrumShift;
            UVQuantParmObject.QuantGeneral.AmpDoSpectrumCalibShift = TQInfo.TQMiscInfo.wAmp_DoSpectrumCalibShift;
            UVQuantParmObject.QuantGeneral.AmpSpectrumShift = TQInfo.TQMiscInfo.nfAmp_SpectrumShift;
            // A shift within ±1e-10 counts as zero: it is stored as exactly 0 and both shift
            // switches are turned off if they were 1. Example: a shift of 5e-12 becomes 0 with
            // AmpDoSpectrumShift cleared. Switch values other than 1 are kept.
            if (UVQuantParmObject.QuantGeneral.AmpSpectrumShift < 1e-10 && UVQuantParmObject.QuantGeneral.AmpSpectrumShift > -1e-10)
            {
                UVQuantParmObject.QuantGeneral.AmpSpectrumShift = 0;
                if (UVQuantParmObject.QuantGeneral.AmpDoSpectrumShift == 1)
                {
                    UVQuantParmObject.QuantGeneral.AmpDoSpectrumShift = 0;
                }
                if (UVQuantParmObject.QuantGeneral.AmpDoSpectrumCalibShift == 1)
                {
                    UVQuantParmObject.QuantGeneral.AmpDoSpectrumCalibShift = 0;
                }
            }

            // Only the first entry of wNumCLSBaselines is read; any further entries are not
            // carried over.
            UVQuantParmObject.QuantGeneral.NumCLSBaselines = TQInfo.TQMiscInfo.wNumCLSBaselines[0];

            UVQuantParmObject.QuantGeneral.DAMethod = TQInfo.TQMiscInfo.wDAMethod;
            // The discriminant-analysis options below also use the rule that 0 means false and
            // anything else means true.
            if (TQInfo.TQMiscInfo.bMahalDist == 0)
            {
                UVQuantParmObject.QuantGeneral.DAasMahalanobis = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.DAasMahalanobis = true;
            }
            if (TQInfo.TQMiscInfo.bDASpecResidual == 0)
            {
                UVQuantParmObject.QuantGeneral.DASpecResidual = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.DASpecResidual = true;
            }
            if (TQInfo.TQMiscInfo.bDAFStatistic == 0)
            {
                UVQuantParmObject.QuantGeneral.DAFStatistic = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.DAFStatistic = true;
            }
            if (TQInfo.TQReportInfo.bOneMatchCheck == 0)
            {
                UVQuantParmObject.QuantGeneral.OneMatchCheck = false;
            }
            else
            {
                UVQuantParmObject.QuantGeneral.OneMatchCheck = true;
            }
            UVQuantParmObject.QuantGeneral.OneMatchIndex = TQInfo.TQReportInfo.wOneMatchIndex;
            UVQuantParmObject.QuantGeneral.AutopathlengthOption = TQInfo.TQMiscInfo.wAutopathlengthOption;
            UVQuantParmObject.QuantGeneral.AutopathlengthWaven1 = TQInfo.TQMiscInfo.nfAutopathlengthWaven1;
            UVQuantParmObject.QuantGeneral.AutopathlengthWaven2 = TQInfo.TQMiscInfo.nfAutopathlengthWaven2;
        }

        /// <summary>
        /// Fills QuantPathlength from the header's path type, misc fields and the slope/intercept
        /// and region arrays. Unknown codes are added to ErrorList and set DoUncalibrate.
        /// QuantParmObject must be a UVQuantParamObject, since the as-cast result is used without a
        /// null check.
        /// </summary>
        private void GetTQPathlength(IQuantParameters QuantParmObject, DataFileIO.QntHeaderInfo TQInfo, ref List<string> ErrorList, ref Boolean DoUncalibrate)
        {

            string ErrorItem;
            UVQuantParamObject UVQuantParmObject= QuantParmObject as UVQuantParamObject;
            if (TQInfo.PathType == 0)
            {
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.NOHARDWARE;
            }
            else if (TQInfo.PathType == 1)
            {
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.HARDWARE;
            }
            else if (TQInfo.PathType == 2)
            {
                // Path types 2 and 3 still record their PathlengthType, but they are reported as
                // unsupported and force uncalibration.
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.MODEL;
                ErrorItem = Resources.IDS_NoPredictPathlength;
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            } 
            else if (TQInfo.PathType == 3)
            {
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.INTREGION;
                ErrorItem = Resources.IDS_NoIntRefPathlength;
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            } 
            else if (TQInfo.PathType == 4)
            {
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.REFREGION;
            } 
            else if (TQInfo.PathType == 5)
            {
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.OHAUS;
                Double[] Reference;
                // The return value is ignored, so a null MSCReference leaves the stored reference
                // null.
                TQMake1DArray(TQInfo.MSCReference, out Reference);
                UVQuantParmObject.QuantPathlength.MSCReference = Reference;
            }
            else if (TQInfo.PathType == 6)
            {
                UVQuantParmObject.QuantPathlength.PathlengthType = PathlengthTypes.Standard;
            }
            else
            {
                ErrorItem = Resources.IDS_NoPathType;
                ErrorList.Add(ErrorItem);
                DoUncalibrate = true;
            }
            UVQuantParmObject.QuantPathlength.DefaultPathlength = TQInfo.TQMiscInfo.nfDefPathlength;
            UVQuantParmObject.QuantPathlength.CurrentPathlength = TQInfo.TQMiscInfo.nfCurrentPathlength;
            UVQuantParmObject.QuantPathlength.ReferencePathlength = TQInfo.TQMiscInfo.nfReferencePathlength;
            UVQuantParmObject.QuantPathlength.PromptForPath = TQInfo.TQMiscInfo.wPromptForPathlength;
            UVQuantParmObject.QuantPathlength.CorrectPathlength = TQInfo.TQMiscInfo.wCorrectPathlength;
            UVQuantParmObject.QuantPathlength.CorrectFromReference = TQInfo.TQMiscInfo.wPathCorrectFromRef;
            UVQuantParmObject.QuantPathlength.SNVRegionStart = TQInfo.TQMiscInfo.nfSNVRegStart;
            UVQuantParmObject.QuantPathlength.SNVRegionEnd = TQInfo.TQMiscInfo.nfSNVRegEnd;
            // Slope and intercept are set only when pathlength correction is on. A missing array
            // gives the identity correction of intercept 0 and slope 1; otherwise row 0 holds the
            // intercept and row 1 the slope, both in column 0.
            if (TQInfo.TQMiscInfo.wCorrectPathlength > 0)
            {
                if (TQInfo.SlopeInterceptArray == null)
                {
                    UVQuantParmObject.QuantPathlength.CorrectPathIntercept = 0;
                    UVQuantParmObject.QuantPathlength.CorrectPathSlope = 1;
                }
                else
                {
                    UVQuantParmObject.QuantPathlength.CorrectPathIntercept = TQInfo.SlopeInterceptArray[0, 0];
                    UVQuantParmObject.QuantPathlength.CorrectPathSlope = TQInfo.SlopeInterceptArray[1, 0];
                }
            }
            // && binds tighter than ||, so this reads as (hardware path with prompt mode 2) or
            // path type 3 or path type 4. The body reads PathRegionArray up to column 12, so the
            // array must be non-null with at least 13 columns in row 0.
            if (TQInfo.PathType == 1 && TQInfo.TQMiscInfo.wPromptForPathlength == 2 ||
                TQInfo.PathType == 3 ||
                TQInfo.PathType == 4)
            {
                // The code in column 0 picks the region shape. Any other code adds an error and
                // forces uncalibration, yet the columns below are still copied.
                if (TQInfo.PathRegionArray[0, 0] == 101)
                {
                    UVQuantParmObject.QuantPathlength.PathlengthRegionType = PathlengthRegionTypes.LinearIS;
                }
                else if (TQInfo.PathRegionArray[0, 0] == 103)
                {
                    UVQuantParmObject.QuantPathlength.PathlengthRegionType = PathlengthRegionTypes.Corr2ISLINE;
                }
                else if (TQInfo.PathRegionArray[0, 0] == 105)
                {
                    UVQuantParmObject.QuantPathlength.PathlengthRegionType = PathlengthRegionTypes.TriangleIS;
                }
                else if (TQInfo.PathRegionArray[0, 0] == 104)
                {
                    UVQuantParmObject.QuantPathlength.PathlengthRegionType = PathlengthRegionTypes.Corr3ISLINE;
                }
                else if (TQInfo.PathRegionArray[0, 0] == 107)
                {
                    UVQuantParmObject.QuantPathlength.PathlengthRegionType = PathlengthRegionTypes.DualLineIS;
                }
                else
                {
                    ErrorItem = Resources.IDS_NoPathRegionType;
                    ErrorList.Add(ErrorItem);
                    DoUncalibrate = true;
                }
                // Column 1 holds the baseline code. Each pair 1/11, 7/17, 0/10 and 6/16 fixes the
                // type with a Region range. Codes 2 to 5 take the side from column 2, where 1
                // means left, 2 means right and anything else None, and map to ranges Region,
                // Left, Right and Both in that order. Any other code leaves the baseline type and
                // range unchanged and adds no error.
                if (TQInfo.PathRegionArray[0, 1] == 1 || TQInfo.PathRegionArray[0, 1] == 11)
                {
                    UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.Line;
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Region;
                }
                else if (TQInfo.PathRegionArray[0, 1] == 7 || TQInfo.PathRegionArray[0, 1] == 17)
                {
                    UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.TwoPoint;
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Region;
                }
                else if (TQInfo.PathRegionArray[0, 1] == 0 || TQInfo.PathRegionArray[0, 1] == 10)
                {
                    UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.Offset;
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Region;
                    // This column 8 offset is overwritten by the column 3 assignment at the end of
                    // this block, so it does not survive the method.
                    UVQuantParmObject.QuantPathlength.PathBaselineOffset = TQInfo.PathRegionArray[0, 8];
                }
                else if (TQInfo.PathRegionArray[0, 1] == 6 || TQInfo.PathRegionArray[0, 1] == 16)
                {
                    UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.None;
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Region;
                }
                else if (TQInfo.PathRegionArray[0, 1] == 2)
                {
                    // The same column 2 side test repeats for codes 3, 4 and 5; only the range
                    // assigned afterwards differs.
                    if (TQInfo.PathRegionArray[0, 2] == 1)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.LeftLine;
                    }
                    else if (TQInfo.PathRegionArray[0, 2] == 2)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.RightLine;
                    }
                    else
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.None;
                    }
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Region;
                }
                else if (TQInfo.PathRegionArray[0, 1] == 3)
                {
                    if (TQInfo.PathRegionArray[0, 2] == 1)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.LeftLine;
                    }
                    else if (TQInfo.PathRegionArray[0, 2] == 2)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.RightLine;
                    }
                    else
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.None;
                    }
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Left;
                }
                else if (TQInfo.PathRegionArray[0, 1] == 4)
                {
                    if (TQInfo.PathRegionArray[0, 2] == 1)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.LeftLine;
                    }
                    else if (TQInfo.PathRegionArray[0, 2] == 2)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.RightLine;
                    }
                    else
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.None;
                    }
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Right;
                }
                else if (TQInfo.PathRegionArray[0, 1] == 5)
                {
                    if (TQInfo.PathRegionArray[0, 2] == 1)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.LeftLine;
                    }
                    else if (TQInfo.PathRegionArray[0, 2] == 2)
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.RightLine;
                    }
                    else
                    {
                        UVQuantParmObject.QuantPathlength.PathBaselineType = BaselineTypes.None;
                    }
                    UVQuantParmObject.QuantPathlength.PathBaselineRange = BaselineRangeTypes.Both;
                }
                // Columns 4 and 6 bound the region and columns 7/9 and 10/12 the two baseline
                // regions; columns 5, 8 and 11 are not read in these assignments.
                UVQuantParmObject.QuantPathlength.PathRegionXStart = TQInfo.PathRegionArray[0, 4];   // X position for current baselie
                UVQuantParmObject.QuantPathlength.PathRegionXEnd = TQInfo.PathRegionArray[0, 6];   // X position for current baselie
                UVQuantParmObject.QuantPathlength.PathBase1Start = TQInfo.PathRegionArray[0, 7];   // Left Region Start
                UVQuantParmObject.QuantPathlength.PathBase1End = TQInfo.PathRegionArray[0, 9];   // Left Region End
                UVQuantParmObject.QuantPathlength.PathBase2Start = TQInfo.PathRegionArray[0, 10]; // Right Region Start
                UVQuantParmObject.QuantPathlength.PathBase2End = TQInfo.PathRegionArray[0, 12];   // Right Region End
                // This runs after every baseline branch, so for codes 0 and 10 this column 3 value
                // replaces the column 8 offset set earlier.
                UVQuantParmObject.QuantPathlength.PathBaselineOffset = TQInfo.PathRegionArray[0, 3]; // For chk button 3 -- Y Offset
            }
        }
    }
}
