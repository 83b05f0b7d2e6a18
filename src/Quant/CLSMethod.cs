/*
 * Implements a CLS quantitation method over a UVQuantParamObject, either the one held by the base
 * class or one passed in per call. Calibrate gathers one response per standard for each region and
 * combines replicates against the predefined standard list. It then fits a correction polynomial
 * per component and stores a component-by-point model matrix in QuantModelCLS. InternalPredict,
 * reached through every Predict overload, reads that matrix back and multiplies it by the sample's
 * region responses. It then reverts each product through the polynomial, pathlength and unit
 * corrections before post factors and composite equations run. Predicting a spectrum returns false
 * until MethodCalibrated is true.
 */
using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using QuantInterfaces;
using QuantFileFormat;
using DataVectorOperations;
using NorleriaDefines;
using CommandEngine;
using EquationParser;
using BasicMathOperations;

namespace Quant {
    /// <summary>
    /// Plugin class with one field of its own. All calibration and prediction state lives in the
    /// parameter object, so calls that share that object see each other's results. MethodCalibrated
    /// must be true on that object before a spectrum can be predicted.
    /// </summary>
    [NorleriaPlugin]
    public class CLSMethod : Quant.BaseQuantMethod, IQuantMethodPlugin {
        /// <summary>
        /// Container name handed to FillInReport when InternalPredict produces a report; only the
        /// property below changes it.
        /// </summary>
        private string m_ResultContainerClassName = "SpectrumResults";  // default name

        public CLSMethod()
			: base() {
		}

        /// <summary>
        /// Constant 1 whatever the parameters hold; no code in this class reads it.
        /// </summary>
        public int MethodType {
            get { return 1; }
        }

        /// <summary>
        /// Returns a fresh instance with default state; unlike Clone, it copies nothing from this
        /// one.
        /// </summary>
        public override IQuantMethodInterface CreateNewObject() {
            return (IQuantMethodInterface)(new CLSMethod());
        }

        /// <summary>
        /// The getter and setter only forward to the base property; the override adds nothing
        /// beyond the ParamAttribute marking.
        /// </summary>
        [ParamAttribute]
        public override IQuantParameters QuantParameters {
            get {
                return base.QuantParameters;
            }
            set {
                base.QuantParameters = value;
            }
        }

        /// <summary>
        /// Read by InternalPredict only when a report is filled in.
        /// </summary>
        public string ResultContainerClassName {
            get {
                return m_ResultContainerClassName;
            }
            set {
                m_ResultContainerClassName = value;
            }
        }

        /// <summary>
        /// Lists the StandardList indexes that count as replicates of predefined standard
        /// CurrentIndex. With combining off, the answer is CurrentIndex alone, unchecked. With
        /// combining on, a standard belongs to the set when its StandardReplicateSet equals
        /// CurrentIndex. If that set is negative, it belongs when every component concentration
        /// equals the predefined one. An out-of-range index gives an empty list and still returns
        /// true; false means only that the parameter object is not a UVQuantParamObject.
        /// </summary>
        public override bool ListReplicatesByIndex(int CurrentIndex, out List<int> Replicates) {
            Replicates = new List<int>();
            bool RetVal = true;

            UVQuantParamObject QuantParmObject;
            QuantParmObject = m_QuantParamObject as UVQuantParamObject;
            if (QuantParmObject == null) {
                return false;
            }

            // Zero means no combining; any other value turns on the matching below.
            int CombineReplicates = QuantParmObject.QuantStandards.CombineReplicateStds;

            int NumComps = QuantParmObject.QuantComponents.NumberComponents;
			int NumStds = QuantParmObject.QuantStandards.NumberStandards;

            // The range check uses the list's Count rather than NumberPredefinedStandards.
            int NumPredef = QuantParmObject.QuantStandards.PredefinedStandardList.Count;

            if (CombineReplicates == 0) {
                // Predefined Standard List section, don't care about combining or not.

                Replicates.Add(CurrentIndex);
            }
            else {
                // Outside this range nothing is added, yet RetVal stays true.
                if (CurrentIndex >= 0 && CurrentIndex < NumPredef) {
                    for (int StdNum = 0; StdNum < NumStds; StdNum++) {
                        bool Compare = true;

                        // An explicit replicate set decides alone; concentrations are compared
                        // only for standards without one.
                        if (QuantParmObject.QuantStandards.StandardList[StdNum].StandardReplicateSet >= 0) {
                            if (QuantParmObject.QuantStandards.StandardList[StdNum].StandardReplicateSet != CurrentIndex) {
                                Compare = false;
                            }
                        }
                        else {
                            // Exact double comparison that stops at the first difference. Example
                            // with two components: predefined 1.0, 2.0 matches a standard with
                            // 1.0, 2.0 but not one with 1.0, 2.5. A predefined standard with no
                            // concentrations matches no standard in this branch.
                            for (int CompNum = 0; Compare == true && CompNum < NumComps; CompNum++) {
                                if (QuantParmObject.QuantStandards.PredefinedStandardList[CurrentIndex].StandardConcentrations.Count == 0 || (QuantParmObject.QuantStandards.PredefinedStandardList[CurrentIndex].StandardConcentrations[CompNum] != 
										QuantParmObject.QuantStandards.StandardList[StdNum].StandardConcentrations[CompNum])) {
                                    Compare = false;
                                }
                            }
                        }

                        if (Compare) {
                            Replicates.Add(StdNum);
                        }
                    }
                }
            }

            return RetVal;
        }

        /// <summary>
        /// Finds the first predefined standard whose StandardName equals CurrentName (ordinal,
        /// case-sensitive string equality) and returns its replicates through
        /// ListReplicatesByIndex. When no name matches, or the parameter object is missing,
        /// Replicates stays null rather than an empty list, so callers must check the return value
        /// first.
        /// </summary>
        public override bool ListReplicatesByName(string CurrentName, out List<int> Replicates) {
            Replicates = null;

            UVQuantParamObject QuantParmObject;
            QuantParmObject = m_QuantParamObject as UVQuantParamObject;
            if (QuantParmObject == null) {
                return false;
            }

            int NumPredefs = QuantParmObject.QuantStandards.NumberPredefinedStandards;
            // Meaningful only once KeepSearching has turned false; the search stops at the first
            // hit, so a duplicated name resolves to its lowest index.
            int FoundIndex = 0;

            bool KeepSearching = true;
            // Bounded by NumberPredefinedStandards rather than by the list's Count.
            for (int PNum = 0; KeepSearching && PNum < NumPredefs; PNum++) {
                if (QuantParmObject.QuantStandards.PredefinedStandardList[PNum].StandardName == CurrentName) {
                    KeepSearching = false;
                    FoundIndex = PNum;
                }
            }

            if (KeepSearching) {
                return false;
            }

            return ListReplicatesByIndex(FoundIndex, out Replicates);
        }

        /// <summary>
        /// Collects the standards whose StandardMultipletSet equals CurrentIndex. Unlike replicate
        /// listing, there is no concentration fallback and no combining switch. An index outside
        /// the predefined list gives an empty list with true.
        /// </summary>
        public override bool ListMultipletsByIndex(int CurrentIndex, out List<int> Multiplets) {
            bool RetVal = true;
            Multiplets = new List<int>();

            UVQuantParamObject QuantParmObject;
            QuantParmObject = m_QuantParamObject as UVQuantParamObject;
            if (QuantParmObject == null) {
                return false;
            }

            int NumComps = QuantParmObject.QuantComponents.NumberComponents;
			int NumStds = QuantParmObject.QuantStandards.NumberStandards;

            int NumMults = QuantParmObject.QuantStandards.PredefinedStandardList.Count;

            if (CurrentIndex >= 0 && CurrentIndex < NumMults) {
                for (int StdNum = 0; StdNum < NumStds; StdNum++) {
                    if (QuantParmObject.QuantStandards.StandardList[StdNum].StandardMultipletSet == CurrentIndex) {
                        Multiplets.Add(StdNum);
                    }
                }
            }

            return RetVal;
        }

        /// <summary>
        /// Calibrates the parameter object this instance already holds.
        /// </summary>
        public override bool Calibrate() {
            return Calibrate(null);
        }

        /// <summary>
        /// Builds the CLS model from the standards. Per-standard and predefined Beers lists are
        /// reset first; validation then yields each region's component and the column layout of the
        /// model matrix. Regions tied to an extinction component get that extinction in the matrix,
        /// while standards-based regions get 1.0 and a fitted correction polynomial. The return
        /// value reports whether every step worked. MethodCalibrated additionally requires the R²
        /// check to pass, so true can come back with the method still marked uncalibrated.
        /// </summary>
        public override bool Calibrate(IQuantParameters QuantParmObject) {
            // Success flag for the whole run. Later steps AND their results into it, so one failed
            // standard or region leaves it false while the loops carry on.
            bool FineStatus = false;
            // Filled by MonotonicLeastSquares; a false value there marks the component's
            // polynomial as monotonic below.
            bool IsNotMono = true;
            // Failure code from CheckValidRegionsComponents, turned into a reason message when
            // validation fails.
            int CanCalibrate = 0;

            UVQuantParamObject LocalQuantParam;
            if (QuantParmObject == null) {
                LocalQuantParam = m_QuantParamObject as UVQuantParamObject;
            }
            else {
                LocalQuantParam = QuantParmObject as UVQuantParamObject;
            }
            if (LocalQuantParam == null) {
                return false;
            }

            // Raised for the run and lowered again on the validation exit and at the end.
            LocalQuantParam.QuantCalibration.DoingCalibration = true;

            bool CalibrationIsGood = false;

            // Cleared now so a failed run cannot keep the flag or reason from an earlier success;
            // both are set again only on the success path.
            LocalQuantParam.QuantGeneral.MethodCalibIgnoreR2 = false;
            LocalQuantParam.QuantGeneral.UncalibratedReason = "";

            // True re-measures every standard spectrum; false reuses the responses already stored
            // in each standard's Beers lists.
            bool DoMeasures = LocalQuantParam.QuantStandards.MeasureStandards;

            int NumComps = LocalQuantParam.QuantComponents.NumberComponents;
            int NumRegs = LocalQuantParam.QuantRegions.NumberRegions;
			int NumStds = LocalQuantParam.QuantStandards.NumberStandards;
            int NumMeasures = LocalQuantParam.QuantMeasurements.NumberMeasurements;
            int NumComposites = LocalQuantParam.QuantComposites.NumberComposites;

            int ModelPoints = 0;
            // these arrays are the 'Points' created and
            // used her in the calibration.
            int[] CalibPointNumber = null;
            int[] CalibPointCount = null;
            double[,] ModelMatrix = null;

            // With no components the whole block is skipped: the run counts as fine and a null
            // matrix with zero points is stored.
            if (NumComps > 0) {
                if (LocalQuantParam.QuantStandards.StandardList.Count > 0) {
                    int NumSpecs = LocalQuantParam.QuantStandards.StandardList.Count;
                    for (int SpecNum = 0; SpecNum < NumSpecs; SpecNum++) {
                        // Replicate counts are rebuilt as zeros, one per component. X, Y and StDev
                        // are emptied only when re-measuring; otherwise they are padded with 0.0
                        // up to NumComps so stored values survive. Example: a stored Y list of 0.4
                        // with three components becomes 0.4, 0.0, 0.0.
                        LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersReplicateCount.Clear();
                        if (DoMeasures) {
                            LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersXValue.Clear();
                            LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue.Clear();
                            LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYStDev.Clear();
                        }
                        for (int CompNum = 0; CompNum < NumComps; CompNum++) {
                            LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersReplicateCount.Add(0);
                            if (DoMeasures) {
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersXValue.Add(0.0);
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue.Add(0.0);
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYStDev.Add(0.0);
                            }
                            else {
                                if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersXValue.Count < CompNum + 1) {
                                    LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersXValue.Add(0.0);
                                }
                                if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue.Count < CompNum + 1) {
                                    LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue.Add(0.0);
                                }
                                if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYStDev.Count < CompNum + 1) {
                                    LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYStDev.Add(0.0);
                                }
                            }
                        }
                    }
                }
                if (LocalQuantParam.QuantStandards.PredefinedStandardList.Count > 0) {
                    int NumPreds = LocalQuantParam.QuantStandards.PredefinedStandardList.Count;
                    for (int PredefNum = 0; PredefNum < NumPreds; PredefNum++) {
                        // Predefined lists are rebuilt in every case. X starts as the component's
                        // concentration, or 0.0 when the concentration list is shorter. Count, Y
                        // and StDev start at zero until replicate groups are written back after
                        // each fit.
                        LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersReplicateCount.Clear();
                        LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersXValue.Clear();
                        LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersYValue.Clear();
                        LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersYStDev.Clear();
                        for (int CompNum = 0; CompNum < NumComps; CompNum++) {
                            double StdXValue;
                            if (LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardConcentrations.Count > CompNum) {
                                StdXValue = LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardConcentrations[CompNum];
                            }
                            else {
                                StdXValue = 0.0;
                            }
                            LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersReplicateCount.Add(0);
                            LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersXValue.Add(StdXValue);
                            LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersYValue.Add(0.0);
                            LocalQuantParam.QuantStandards.PredefinedStandardList[PredefNum].StandardBeersYStDev.Add(0.0);
                        }
                    }
                }

                // RegionComponentIndex gives each region's component, offset by 1000 for
                // extinction components; regions with a negative index are skipped below.
                // CanCalibrate explains a failure.
                FineStatus = CheckValidRegionsComponents(LocalQuantParam, out bool RegionIsGCPeak, out int[] RegionComponentIndex, out int[] RegionComponentZeroIndex, out CanCalibrate);
                if (FineStatus) {
                    // Sets ModelPoints, each region's first matrix column (CalibPointNumber) and
                    // its point count (CalibPointCount); a failure here reports invalid
                    // parameters.
                    FineStatus = SetPointsPerRegion(LocalQuantParam, RegionIsGCPeak, out ModelPoints, out CalibPointNumber, out CalibPointCount);
                    if (FineStatus == false) {
                        LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_InvalidParams;
                        CalibPointNumber = null;
                        CalibPointCount = null;
                    }
                }
                else if (CanCalibrate == 1) {
                    // Each validation failure code maps to one resource message. Codes 6 and 7
                    // both report missing standards, and any other code leaves the reason empty.
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_InvalidParams;
                }
                else if (CanCalibrate == 2) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_NoRegions;
                }
                else if (CanCalibrate == 3) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_MoreRegions;
                }
                else if (CanCalibrate == 4) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_MorePoints;
                }
                else if (CanCalibrate == 5) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_MoreComponents;
                }
                else if (CanCalibrate == 6) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_NoStandards;
                }
                else if (CanCalibrate == 7) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_NoStandards;
                }

                // Any validation or layout failure ends the run with the method marked
                // uncalibrated and the calibration flag lowered.
                if (!FineStatus) {
                    RegionComponentIndex = null;
                    RegionComponentZeroIndex = null;
                    LocalQuantParam.QuantGeneral.MethodCalibrated = false;
                    LocalQuantParam.QuantCalibration.DoingCalibration = false;
                    return false;
                }

                // Reset before fitting; it will hold the index of the first component whose fit
                // comes back monotonic.
                LocalQuantParam.QuantGeneral.FirstNonMonotone = -1;
                for (int CompNum = 0; CompNum < NumComps; CompNum++) {
                    // -1.0 marks a component as not fitted. Extinction components keep this value,
                    // and the R² check at the end skips negative values.
                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentSqCorrelationCoeff = -1.0;
                    LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolyMonotonic = 0;
                }

                // ultimately the catch all for no components and/or no regions.
                if (NumComps == 0 || ModelPoints == 0) {
                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_NoComponents;
                    LocalQuantParam.QuantGeneral.MethodCalibrated = false;
                    return false;
                }

                // Rows are components and columns are model points; prediction multiplies this
                // matrix by a response vector of the same point count.
                ModelMatrix = new double[NumComps, ModelPoints];
                for (int CompNum = 0; CompNum < NumComps; CompNum++) {
                    for (int PointNum = 0; PointNum < ModelPoints; PointNum++) {
                        ModelMatrix[CompNum, PointNum] = 0.0;
                    }
                }

                // Each region fills its own column(s) independently, using the layout from
                // SetPointsPerRegion.
                for (int RegNum = 0; RegNum < NumRegs; RegNum++) {
                    // Indexes of 1000 and up encode an extinction component as 1000 plus its
                    // index; for example, 1002 is component 2.
                    if (RegionComponentIndex[RegNum] >= 1000) {
                        int CompNum = RegionComponentIndex[RegNum] - 1000;
                        GetExtinction(LocalQuantParam, CompNum, out double Extinction);
                        // Only a single-point region writes a cell; for wider regions the column
                        // stays 0.0.
                        if (CalibPointCount[RegNum] == 1) {
                            ModelMatrix[CompNum, CalibPointNumber[RegNum]] = Extinction;
                        }
                    }
                    else if (RegionComponentIndex[RegNum] >= 0) {
                        // Standards-based region: every usable standard is measured or reused,
                        // replicates are combined, and the component's polynomial is fitted.
                        int CompNum = RegionComponentIndex[RegNum];
                        int NumCalibSpects = 0;
                        // Sized for every standard but filled compactly from index 0;
                        // NumCalibSpects counts the used entries.
                        int[] CalibSpecNum = new int[NumStds];
                        StandardUsageTypes[] CalibSpecType = new StandardUsageTypes[NumStds];
                        double[] CalibSpecStdConc = new double[NumStds];
                        double[] CalibSpecRespVal = new double[NumStds];

                        for (int SpecNum = 0; SpecNum < NumStds; SpecNum++) {
                            bool UseThisStd = false;
                            // A standard is used when it holds this component, or when all its
                            // concentrations are zero so it serves as a blank for every component.
                            // Example with three components: 0, 0, 0 is used for all three; 0, 2,
                            // 0 only for component 1.
                            if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations[CompNum] == 0.0) {
                                UseThisStd = true;
                                for (int CNum = 0; UseThisStd && CNum < NumComps; CNum++) {
                                    if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations[CNum] != 0.0) {
                                        UseThisStd = false;
                                    }
                                }
                            }
                            if (UseThisStd || LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations[CompNum] != 0.0) {
                                double CompCorrectedConc;
                                double StdPathlength = LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardPathlength;
                                double StdConcentration = LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations[CompNum];
                                // The corrected concentration is used only when pathlengths vary;
                                // with a fixed path, the raw concentration goes into the fit.
                                CorrectConcForStd(LocalQuantParam, RegNum, StdPathlength, StdConcentration, out CompCorrectedConc);

                                if (DoMeasures) {
                                    // Only the first data vector of the standard is measured.
                                    IDataVector StandardData = LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardData[0];
                                    ExtractAllMeasures(LocalQuantParam, StandardData, true);

                                    CalibSpecNum[NumCalibSpects] = SpecNum;
                                    CalibSpecType[NumCalibSpects] = LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardUsage;

                                    if (LocalQuantParam.QuantPathlength.PathAlwaysTheSame) {
                                        CalibSpecStdConc[NumCalibSpects] = StdConcentration;
                                    }
                                    else {
                                        CalibSpecStdConc[NumCalibSpects] = CompCorrectedConc;
                                    }

                                    // The preprocessed spectrum comes back through ClonedSpectrum,
                                    // and this region's points are taken from it.
                                    FineStatus &= PreprocessSpectrum(LocalQuantParam, false, StandardData, StdPathlength, out IDataVector ClonedSpectrum);
                                    FineStatus &= ExtractPointsInRegion(LocalQuantParam, false, ClonedSpectrum, RegNum, out int NumSpectPoints, out double[] XValues, out double[] YValues);
                                    // Exactly one point is required per region here. Any other
                                    // count sets the MoreThanOnePoint reason if none is set yet,
                                    // fails the run and records a 0.0 response.
                                    if (NumSpectPoints == 1) {
                                        // The response stored for the standard is the region value
                                        // after RemoveMeasureContribution.
                                        FineStatus &= RemoveMeasureContribution(LocalQuantParam, RegNum, YValues[0], out double FixYValue);
                                        CalibSpecRespVal[NumCalibSpects] = FixYValue;
                                    }
                                    else {
                                        if (LocalQuantParam.QuantGeneral.UncalibratedReason.Length == 0) {
                                            LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_MoreThanOnePoint;
                                        }
                                        FineStatus = false;
                                        CalibSpecRespVal[NumCalibSpects] = 0.0;
                                    }
                                    // Written now so the lists hold the latest values even if the
                                    // fit below fails; a successful fit writes them again per
                                    // standard.
                                    LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersXValue[CompNum] = CalibSpecStdConc[NumCalibSpects];
                                    LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue[CompNum] = CalibSpecRespVal[NumCalibSpects];
                                    LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYStDev[CompNum] = 0.0;

                                    NumCalibSpects++;
                                    XValues = null;
                                    YValues = null;
                                }
                                else {
                                    CalibSpecNum[NumCalibSpects] = SpecNum;
                                    CalibSpecType[NumCalibSpects] = LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardUsage;

                                    if (LocalQuantParam.QuantPathlength.PathAlwaysTheSame) {
                                        CalibSpecStdConc[NumCalibSpects] = StdConcentration;
                                    }
                                    else {
                                        CalibSpecStdConc[NumCalibSpects] = CompCorrectedConc;
                                    }

                                    // Without re-measuring, the response already stored in
                                    // StandardBeersYValue for this component is reused, as the
                                    // lists were preserved at 216.
                                    CalibSpecRespVal[NumCalibSpects] = LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue[CompNum];

                                    NumCalibSpects++;
                                }
                            }
                        }

                        // Standards-based columns carry 1.0; the concentration mapping for such a
                        // component is applied at prediction through its correction polynomial.
                        if (CalibPointCount[RegNum] == 1) {
                            ModelMatrix[CompNum, CalibPointNumber[RegNum]] = 1.0;
                        }

                        // Replicate Calculations !
                        int[] ReplicateSpecNumber = new int[NumCalibSpects];
                        // Replicate arrays keep the per-standard values. Combined arrays hold one
                        // entry per replicate group, filled from index 0 up to ReplicateOffset.
                        StandardUsageTypes[] ReplicateSpecType = new StandardUsageTypes[NumCalibSpects];
                        double[] ReplicateSpecStdConc = new double[NumCalibSpects];
                        double[] ReplicateSpecRespVal = new double[NumCalibSpects];
                        int[] CombinedSpecNumber = new int[NumCalibSpects];
                        StandardUsageTypes[] CombinedSpecType = new StandardUsageTypes[NumCalibSpects];
                        int[] CombinedConCount = new int[NumCalibSpects];
                        int[] CombinedValCount = new int[NumCalibSpects];
                        double[] CombinedStdConc = new double[NumCalibSpects];
                        double[] CombinedConAver = new double[NumCalibSpects];
                        double[] CombinedConStdDev = new double[NumCalibSpects];
                        double[] CombinedValAver = new double[NumCalibSpects];
                        double[] CombinedValStdDev = new double[NumCalibSpects];

                        for (int SpecNum = 0; SpecNum < NumCalibSpects; SpecNum++) {
                            ReplicateSpecNumber[SpecNum] = CalibSpecNum[SpecNum];
                            ReplicateSpecType[SpecNum] = CalibSpecType[SpecNum];
                            ReplicateSpecStdConc[SpecNum] = CalibSpecStdConc[SpecNum];
                            ReplicateSpecRespVal[SpecNum] = CalibSpecRespVal[SpecNum];
                            CombinedSpecNumber[SpecNum] = 0;
                            CombinedSpecType[SpecNum] = StandardUsageTypes.MainType;
                            CombinedConCount[SpecNum] = 0;
                            CombinedStdConc[SpecNum] = 0.0;
                            CombinedConAver[SpecNum] = 0.0;
                            CombinedConStdDev[SpecNum] = 0.0;
                            CombinedValAver[SpecNum] = 0.0;
                            CombinedValStdDev[SpecNum] = 0.0;
                        }
                        // The per-standard working arrays are dropped once copied; the Replicate
                        // copies remain for the final per-standard write-back.
                        CalibSpecNum = null;
                        CalibSpecType = null;
                        CalibSpecStdConc = null;
                        CalibSpecRespVal = null;

                        // ReplicateOffset counts replicate groups; ReplicateValCount counts the
                        // groups that contain at least one MainType standard and therefore enter
                        // the fit.
                        int ReplicateOffset = 0;
                        int ReplicateValCount = 0;
                        for (int ReplicateNum = 0; ReplicateNum < NumCalibSpects; ReplicateNum++) {
                            // A standard opens a group only when ReplicateStatus returns it as its
                            // group's first standard. Example: standards 2, 5 and 7 share first
                            // standard 2, so one group starts at 2 and gathers 5 and 7. Standards
                            // 5 and 7 open nothing when the outer loop reaches them.
                            ReplicateStatus(LocalQuantParam, true, ReplicateSpecNumber[ReplicateNum], out int ReplicateFirstSpec);
                            if (ReplicateFirstSpec == ReplicateSpecNumber[ReplicateNum]) {
                                CombinedSpecNumber[ReplicateOffset] = ReplicateSpecNumber[ReplicateNum];
                                CombinedSpecType[ReplicateOffset] = ReplicateSpecType[ReplicateNum];
                                int ReplicateSize = 0;
                                double ReplicateValSum = 0.0;
                                double ReplicateSqrvSum = 0.0;
                                // Two statistics per group: the Con sums cover every member, the
                                // Val sums only MainType members.
                                int ReplicateConSize = 1;
                                double ReplicateConSum = ReplicateSpecRespVal[ReplicateNum];
                                double ReplicateSqrcSum = ReplicateSpecRespVal[ReplicateNum] * ReplicateSpecRespVal[ReplicateNum];
                                if (ReplicateSpecType[ReplicateNum] == StandardUsageTypes.MainType) {
                                    ReplicateSize = 1;
                                    ReplicateValSum = ReplicateSpecRespVal[ReplicateNum];
                                    ReplicateSqrvSum = ReplicateSpecRespVal[ReplicateNum] * ReplicateSpecRespVal[ReplicateNum];
                                }
                                for (int ReplicateNum2 = ReplicateNum + 1; ReplicateNum2 < NumCalibSpects; ReplicateNum2++) {
                                    ReplicateStatus(LocalQuantParam, true, ReplicateSpecNumber[ReplicateNum2], out ReplicateFirstSpec);
                                    if (ReplicateFirstSpec == ReplicateSpecNumber[ReplicateNum]) {
                                        ReplicateConSize++;
                                        ReplicateConSum += ReplicateSpecRespVal[ReplicateNum2];
                                        ReplicateSqrcSum += ReplicateSpecRespVal[ReplicateNum2] * ReplicateSpecRespVal[ReplicateNum2];
                                        if (ReplicateSpecType[ReplicateNum2] == StandardUsageTypes.MainType) {
                                            ReplicateSize++;
                                            ReplicateValSum += ReplicateSpecRespVal[ReplicateNum2];
                                            ReplicateSqrvSum += ReplicateSpecRespVal[ReplicateNum2] * ReplicateSpecRespVal[ReplicateNum2];
                                            // The group's type becomes MainType once any later
                                            // member is MainType.
                                            CombinedSpecType[ReplicateOffset] = ReplicateSpecType[ReplicateNum2];
                                        }
                                    }
                                }
                                // The group keeps its first member's concentration, both member
                                // counts and the mean over all members.
                                CombinedConCount[ReplicateOffset] = ReplicateConSize;
                                CombinedValCount[ReplicateOffset] = ReplicateSize;
                                CombinedStdConc[ReplicateOffset] = ReplicateSpecStdConc[ReplicateNum];
                                CombinedConAver[ReplicateOffset] = ReplicateConSum / ReplicateConSize;

                                CombinedConStdDev[ReplicateOffset] = 0.0;
                                if (ReplicateConSize > 1) {
                                    // Sample standard deviation from running sums: (Σy² −
                                    // (Σy)²/n)/(n − 1), square-rooted. Example: responses 1.0,
                                    // 1.2, 1.4 give Σy = 3.6 and Σy² = 4.4. Then 4.4 − 4.32 =
                                    // 0.08, divided by 2 is 0.04, so the deviation is 0.2.
                                    double Xnew = ReplicateSqrcSum - ReplicateConSum * ReplicateConSum / ReplicateConSize;
                                    Xnew = Xnew / (ReplicateConSize - 1);
                                    CombinedConStdDev[ReplicateOffset] = System.Math.Sqrt(Xnew);
                                }

                                CombinedValAver[ReplicateOffset] = 0.0;
                                CombinedValStdDev[ReplicateOffset] = 0.0;
                                // Groups with no MainType member keep a zero Val average and are
                                // left out of the fit.
                                if (ReplicateSize > 0) {
                                    CombinedValAver[ReplicateOffset] = ReplicateValSum / ReplicateSize;
                                    ReplicateValCount++;
                                }
                                if (ReplicateSize > 1) {
                                    double Xnew = ReplicateSqrvSum - ReplicateValSum * ReplicateValSum / ReplicateSize;
                                    Xnew = Xnew / (ReplicateSize - 1);
                                    CombinedValStdDev[ReplicateOffset] = System.Math.Sqrt(Xnew);
                                }

                                ReplicateOffset++;
                            }
                        }

                        // The fit range covers only groups that enter the fit; with none, both
                        // limits stay 0.0.
                        double MaximumX = 0.0;
                        double MinimumX = 0.0;
                        int[] ValidNumberReplicates = new int[ReplicateValCount];
                        int[] ValidSpecNumber = new int[ReplicateValCount];
                        double[] ValidStdConc = new double[ReplicateValCount];
                        double[] ValidConAver = new double[ReplicateValCount];
                        double[] ValidValAver = new double[ReplicateValCount];
                        int[] AdjustedNumberReplicates = new int[ReplicateOffset];
                        int[] AdjustedSpecNumber = new int[ReplicateOffset];
                        double[] AdjustedStdConc = new double[ReplicateOffset];
                        double[] AdjustedRespAver = new double[ReplicateOffset];
                        double[] AdjustedRespStdDev = new double[ReplicateOffset];
                        int RefinedReplicateCount = 0;
                        // Valid arrays are compact and feed the fit. Adjusted arrays stay parallel
                        // to the groups and feed the write-back to predefined standards. They use
                        // Val statistics where a group has MainType members and Con statistics
                        // otherwise.
                        for (int SpecNum = 0; SpecNum < ReplicateOffset; SpecNum++) {
                            if (CombinedValCount[SpecNum] > 0) {
                                ValidSpecNumber[RefinedReplicateCount] = CombinedSpecNumber[SpecNum];
                                ValidNumberReplicates[RefinedReplicateCount] = CombinedConCount[SpecNum];
                                ValidStdConc[RefinedReplicateCount] = CombinedStdConc[SpecNum];
                                ValidConAver[RefinedReplicateCount] = CombinedConAver[SpecNum];
                                ValidValAver[RefinedReplicateCount] = CombinedValAver[SpecNum];

                                if (RefinedReplicateCount == 0) {
                                    MaximumX = ValidStdConc[RefinedReplicateCount];
                                    MinimumX = ValidStdConc[RefinedReplicateCount];
                                }
                                else if (ValidStdConc[RefinedReplicateCount] > MaximumX) {
                                    MaximumX = ValidStdConc[RefinedReplicateCount];
                                }
                                else if (ValidStdConc[RefinedReplicateCount] < MinimumX) {
                                    MinimumX = ValidStdConc[RefinedReplicateCount];
                                }

                                RefinedReplicateCount++;
                                AdjustedSpecNumber[SpecNum] = CombinedSpecNumber[SpecNum];
                                AdjustedNumberReplicates[SpecNum] = CombinedValCount[SpecNum];
                                AdjustedStdConc[SpecNum] = CombinedStdConc[SpecNum];
                                AdjustedRespAver[SpecNum] = CombinedValAver[SpecNum];
                                AdjustedRespStdDev[SpecNum] = CombinedValStdDev[SpecNum];
                            }
                            else {
                                AdjustedSpecNumber[SpecNum] = CombinedSpecNumber[SpecNum];
                                AdjustedNumberReplicates[SpecNum] = CombinedConCount[SpecNum];
                                AdjustedStdConc[SpecNum] = CombinedStdConc[SpecNum];
                                AdjustedRespAver[SpecNum] = CombinedConAver[SpecNum];
                                AdjustedRespStdDev[SpecNum] = CombinedConStdDev[SpecNum];
                            }
                        }
                        CombinedConCount = null;
                        CombinedValCount = null;
                        CombinedSpecType = null;
                        CombinedStdConc = null;
                        CombinedConAver = null;
                        CombinedConStdDev = null;
                        CombinedValAver = null;
                        CombinedValStdDev = null;

                        // Stored as the component's extrapolation limits, from the lowest and
                        // highest fitted concentration.
                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentExtrapolateMin = MinimumX;
                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentExtrapolateMax = MaximumX;

                        // A component without correction settings gets order 1 and zero treatment
                        // 1, written back into the component.
                        if (LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompUsed == false) {
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompUsed = true;
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompPolyOrder = 1;
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompZeroTreatment = 1;
                        }
                        int CalibrationOrder = LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompPolyOrder;
                        bool ForceValZero = false;
                        bool ForceConZero = false;
                        bool IsMonotone = LocalQuantParam.QuantGeneral.CheckMonotone;
                        bool IsWeighted = true;
                        // Only the RulesNoZero3 requirement turns weighting off.
                        if (LocalQuantParam.QuantGeneral.FitRequires == FitOrderRequirements.RulesNoZero3) {
                            IsWeighted = false;
                        }
                        double[] PolyCoeff = null;
                        // Zero treatment 1 sets ForceValZero, 2 sets ForceConZero, and any other
                        // value forces neither.
                        if (LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompZeroTreatment == 1) {
                            ForceValZero = true;
                        }
                        else if (LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompZeroTreatment == 2) {
                            ForceConZero = true;
                        }
                        double Beers_XAverage = 0.0;
                        double Beers_RSqrCalib = 0.0;
                        double RSTDCalib = 0.0;
                        bool quantitizedResult = false;
                        // Order 100 skips the fit: R² is taken as 1.0 and no coefficients are
                        // produced. Prediction later interpolates piecewise over the predefined
                        // standards instead.
                        if (CalibrationOrder == 100) {
                            Beers_RSqrCalib = 1.0;
                            quantitizedResult = true;
                        }
                        else {
                            bool forceXZero = false;
                            int sampleMultiplets = LocalQuantParam.QuantGeneral.SampleMultiplets;
                            // Values below 2, including zero or negative ones, become 1.
                            if (sampleMultiplets < 2) {
                                sampleMultiplets = 1;
                            }

                            // Fits ValidValAver against ValidStdConc at the component's order. The
                            // x average, coefficients, monotone flag, R² and RSTD come back
                            // through the ref arguments.
                            quantitizedResult = BasicArrayMath.MonotonicLeastSquares(ValidStdConc, ValidValAver, CalibrationOrder,
								ForceValZero, ForceConZero, sampleMultiplets, forceXZero, IsWeighted, IsMonotone, false, true, 
								ref Beers_XAverage, ref PolyCoeff, ref IsNotMono, ref Beers_RSqrCalib, ref RSTDCalib);

                            // A failed fit with no MainType group at all is turned into a
                            // zero-statistic success. If PolyCoeff is still null, the identity
                            // check below keeps PolyCalibratesIdent true and the run ends with the
                            // invalid-curve reason.
                            if (quantitizedResult == false && ReplicateValCount == 0) {
                                Beers_XAverage = 0.0;
                                IsNotMono = true;
                                Beers_RSqrCalib = 0.0;
                                RSTDCalib = 0.0;
                                quantitizedResult = true;
                            }
                        }

                        if (quantitizedResult) {
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectXAverage = Beers_XAverage;
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentSqCorrelationCoeff = Beers_RSqrCalib;
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolynomial.Clear();
                            // Stays true while every coefficient after the constant lies within
                            // ±1e-12, meaning the fitted curve is flat; a null PolyCoeff leaves it
                            // true.
                            bool PolyCalibratesIdent = true;
                            int PolyCoeffSize = 0;

                            if (PolyCoeff != null) {
                                PolyCoeffSize = PolyCoeff.GetLength(0);
                                // A false IsNotMono sets the monotonic mark and records the first
                                // such component.
                                if (IsNotMono == false) {
                                    LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolyMonotonic = 1;
                                    if (LocalQuantParam.QuantGeneral.FirstNonMonotone == -1) {
                                        LocalQuantParam.QuantGeneral.FirstNonMonotone = CompNum;
                                    }
                                }
                                // Every coefficient is stored in the order the fit returned, index
                                // 0 being the constant skipped by the flatness test.
                                for (int CNum = 0; CNum < PolyCoeffSize; CNum++) {
                                    LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolynomial.Add(PolyCoeff[CNum]);
                                    if (CNum != 0) {
                                        if (PolyCoeff[CNum] < -1.0e-12) {
                                            PolyCalibratesIdent = false;
                                        }
                                        else if (PolyCoeff[CNum] > 1.0e-12) {
                                            PolyCalibratesIdent = false;
                                        }
                                    }
                                }

                                // A flat fit is judged further. Without zero forcing, it counts as
                                // invalid only if every group's mean response equals the first
                                // group's. With forcing, it stays invalid only when the curve is
                                // flat and every fitted concentration is zero. Example:
                                // coefficients 0.3, 0.0 with group means 0.5, 0.5, 0.5 and no
                                // forcing give the invalid-curve reason.
                                if (PolyCalibratesIdent == true || ForceValZero == true || ForceConZero == true) {
                                    if (PolyCalibratesIdent && ForceValZero == false && ForceConZero == false) {
                                        for (int CNum = 1; CNum < ReplicateValCount; CNum++) {
                                            if (ValidConAver[CNum] != ValidConAver[0]) {
                                                PolyCalibratesIdent = false;
                                            }
                                        }
                                    }
                                    else {
                                        for (int CNum = 0; CNum < ReplicateValCount; CNum++) {
                                            if (ValidStdConc[CNum] != 0.0) {
                                                PolyCalibratesIdent = false;
                                            }
                                        }
                                    }
                                }
                            }

                            // Order 100 is exempt, since it produces no coefficients.
                            if (PolyCalibratesIdent && CalibrationOrder != 100) {
                                if (LocalQuantParam.QuantGeneral.UncalibratedReason.Length == 0) {
                                    LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_InvalidCurve;
                                }
                                FineStatus = false;
                            }

                            // Writes each group's statistics back into a predefined standard for
                            // this component, but only when there are no more groups than
                            // predefined standards.
                            int PredStdCount = LocalQuantParam.QuantStandards.PredefinedStandardList.Count;
                            if (ReplicateOffset <= PredStdCount) {
                                for (int IndexNum = 0; IndexNum < ReplicateOffset; IndexNum++) {
                                    // Groups whose first standard has no concentrations are not
                                    // written back.
                                    if (LocalQuantParam.QuantStandards.StandardList[AdjustedSpecNumber[IndexNum]].StandardConcentrations.Count > 0) {
                                        for (int PredNum = 0; PredNum < PredStdCount; PredNum++) {
                                            if (LocalQuantParam.QuantStandards.PredefinedStandardList[PredNum].StandardConcentrations.Count > 0) {
                                                int UseAdjusted = 1;
                                                // With CombineReplicateStds exactly 1, a group
                                                // matches a predefined standard through its explicit
                                                // replicate set or, lacking one, by equal
                                                // concentrations. With any other value, group N goes
                                                // to predefined N by position.
                                                if (LocalQuantParam.QuantStandards.CombineReplicateStds == 1) {
                                                    if (LocalQuantParam.QuantStandards.StandardList[AdjustedSpecNumber[IndexNum]].StandardReplicateSet >= 0) {
                                                        if (LocalQuantParam.QuantStandards.StandardList[AdjustedSpecNumber[IndexNum]].StandardReplicateSet != PredNum) {
                                                            UseAdjusted = 0;
                                                        }
                                                    }
                                                    else {
                                                        for (int CNum = 0; CNum < NumComps; CNum++) {
                                                            if (LocalQuantParam.QuantStandards.StandardList[AdjustedSpecNumber[IndexNum]].StandardConcentrations[CNum] != 
																LocalQuantParam.QuantStandards.PredefinedStandardList[PredNum].StandardConcentrations[CNum]) {
                                                                UseAdjusted = 0;
                                                            }
                                                        }
                                                    }
                                                }
                                                else {
                                                    if (PredNum != IndexNum) {
                                                        UseAdjusted = 0;
                                                    }
                                                }
                                                // The first matching predefined standard takes the
                                                // group; break stops at it.
                                                if (UseAdjusted == 1) {
                                                    double ThisStdConc = AdjustedStdConc[IndexNum];
                                                    LocalQuantParam.QuantStandards.PredefinedStandardList[PredNum].StandardBeersReplicateCount[CompNum] = AdjustedNumberReplicates[IndexNum];
                                                    LocalQuantParam.QuantStandards.PredefinedStandardList[PredNum].StandardBeersXValue[CompNum] = ThisStdConc;
                                                    LocalQuantParam.QuantStandards.PredefinedStandardList[PredNum].StandardBeersYValue[CompNum] = AdjustedRespAver[IndexNum];
                                                    LocalQuantParam.QuantStandards.PredefinedStandardList[PredNum].StandardBeersYStDev[CompNum] = AdjustedRespStdDev[IndexNum];
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            ValidSpecNumber = null;
                            ValidNumberReplicates = null;
                            ValidStdConc = null;
                            ValidConAver = null;
                            ValidValAver = null;
                            AdjustedSpecNumber = null;
                            AdjustedNumberReplicates = null;
                            AdjustedStdConc = null;
                            AdjustedRespAver = null;
                            AdjustedRespStdDev = null;

                            // Per-standard lists get each standard's own values: count 1,
                            // concentration, response and zero deviation.
                            for (int AddNum = 0; AddNum < NumCalibSpects; AddNum++) {
                                int SpecNum = ReplicateSpecNumber[AddNum];
                                double Conc = ReplicateSpecStdConc[AddNum];
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersReplicateCount[CompNum] = 1;
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersXValue[CompNum] = Conc;
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYValue[CompNum] = ReplicateSpecRespVal[AddNum];
                                LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardBeersYStDev[CompNum] = 0.0;
                            }

                            ReplicateSpecNumber = null;
                            ReplicateSpecType = null;
                            ReplicateSpecStdConc = null;
                            ReplicateSpecRespVal = null;
                        }
                        else {
                            // Fit failure: keep any earlier reason, otherwise report a calibration
                            // error.
                            if (LocalQuantParam.QuantGeneral.UncalibratedReason.Length == 0) {
                                LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_CalibError;
                            }
                            FineStatus = false;
                        }
                    }
                }
            }
            else {
                // No components: nothing to fit, and the run counts as fine.
                FineStatus = true;
            }

            // Measurement answer history is cleared after every calibration that gets past
            // validation.
            for (int MeasureNum = 0; MeasureNum < NumMeasures; MeasureNum++) {
                LocalQuantParam.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory.Clear();
            }

            // Stored even when FineStatus is false. InternalPredict reads ModelCLSTerms as its
            // component count and ModelCLSPoint as the response vector length.
            LocalQuantParam.QuantModelCLS.ModelCLSTerms = NumComps;
            LocalQuantParam.QuantModelCLS.ModelCLSPoint = ModelPoints;
            LocalQuantParam.QuantModelCLS.ModelCLSData = ModelMatrix;

            // Success sets the ignore-R² flag, clears the reason and bumps the revision and date,
            // whether or not the R² check passes.
            if (FineStatus == true) {
                CalibrationIsGood = true;
                LocalQuantParam.QuantGeneral.MethodCalibIgnoreR2 = true;
                LocalQuantParam.QuantGeneral.UncalibratedReason = "";

                if (LocalQuantParam.QuantGeneral.CheckRSquared) {
                    int NumberComps = LocalQuantParam.QuantComponents.NumberComponents;
                    for (int CompNum = 0; CompNum < NumberComps; CompNum++) {
                        // Components still at -1.0 were not fitted and are skipped; any fitted R²
                        // below CriticalRSquared marks the method uncalibrated.
                        if (LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentSqCorrelationCoeff >= 0.0 && 
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentSqCorrelationCoeff < LocalQuantParam.QuantGeneral.CriticalRSquared) {
                            if (LocalQuantParam.QuantGeneral.UncalibratedReason.Length == 0) {
                                LocalQuantParam.QuantGeneral.UncalibratedReason = Properties.Resources.IDS_BadCalib_LowCorrelation;
                            }
                            CalibrationIsGood = false;
                        }
                    }
                }
                LocalQuantParam.QuantGeneral.RevisionNumber++;
                LocalQuantParam.QuantGeneral.DateLastUpdate = System.DateTime.Now;
            }

            // The method is uncalibrated after a failed R² check, even though FineStatus, and so
            // the return value, stays true.
            LocalQuantParam.QuantGeneral.MethodCalibrated = CalibrationIsGood;

            LocalQuantParam.QuantCalibration.DoingCalibration = false;

            return FineStatus;
        }

        /// <summary>
        /// Shared body of all prediction entry points. With PredictSpectrum false it only zeroes
        /// every answer. With true it needs a calibrated method, builds the sample's response
        /// vector region by region, multiplies it by the stored matrix and converts each product
        /// back into a reported concentration. ErrorList is returned empty. A report is produced
        /// only when DoReport is set and the zeroing or matrix step was reached.
        /// </summary>
        private bool InternalPredict(IQuantParameters QuantParmObject, bool PredictSpectrum, IDataVector Spectrum, bool DoReport, out List<String> ErrorList) {
            bool RetVal = true;
            bool PseudoPredict = false;
            ErrorList = new List<string>();

            IDataVector ClonedSpectrum = null;
            UVQuantParamObject LocalQuantParam;
            if (QuantParmObject == null) {
                LocalQuantParam = m_QuantParamObject as UVQuantParamObject;
            }
            else {
                LocalQuantParam = QuantParmObject as UVQuantParamObject;
                // A passed object becomes this instance's own when none is held, so later
                // parameterless calls use it.
                if (m_QuantParamObject == null) {
                    m_QuantParamObject = LocalQuantParam;
                }
            }
            if (LocalQuantParam == null) {
                return false;
            }
            // Spectrum prediction refuses an uncalibrated method; the zeroing path does not check.
            if (PredictSpectrum && LocalQuantParam.QuantGeneral.MethodCalibrated == false) {
                return false;
            }

            // Reset to 0 at the start of each prediction.
            LocalQuantParam.QuantGeneral.ValidAnswers = 0;

            CleanDuplicateNames(LocalQuantParam);

            int NumberComponents = LocalQuantParam.QuantComponents.NumberComponents;
            int NumberRegions = LocalQuantParam.QuantRegions.NumberRegions;
            int NumberMeasures = LocalQuantParam.QuantMeasurements.NumberMeasurements;
            int NumberComposites = LocalQuantParam.QuantComposites.NumberComposites;
            // With composites switched off, calibration type 4 still evaluates one composite, the
            // first; any other type evaluates none.
            if (LocalQuantParam.QuantGeneral.UseComposites == false) {
                if (LocalQuantParam.QuantGeneral.MethodCalibrationType == 4) {
                    NumberComposites = 1;
                }
                else {
                    NumberComposites = 0;
                }
            }

            // Read back from Calibrate: ModelPoints receives the stored term count, which is the
            // component count, and SpecPointNumber receives the number of model points.
            double[,] ModelInvertedMatrix = LocalQuantParam.QuantModelCLS.ModelCLSData;
            int ModelPoints = LocalQuantParam.QuantModelCLS.ModelCLSTerms;
            int SpecPointNumber = LocalQuantParam.QuantModelCLS.ModelCLSPoint;

            // Used to preprocess the sample and, later, to derive the pure result.
            double CurrentPathlength = LocalQuantParam.QuantPathlength.CurrentPathlength;

            if (PredictSpectrum) {
                RetVal = ExtractAllMeasures(LocalQuantParam, Spectrum, false);
                RetVal = PreprocessSpectrum(LocalQuantParam, false, Spectrum, CurrentPathlength, out ClonedSpectrum);
                int DataCount = 0;
                // One slot per model point, filled region by region in the same order as the
                // calibration columns.
                double[] SampleResponse = new double[SpecPointNumber];
                for (int RegNum = 0; RegNum < NumberRegions; RegNum++) {
                    double[] XValues = null;
                    double[] YValues = null;
                    RetVal &= ExtractPointsInRegion(LocalQuantParam, false, ClonedSpectrum, RegNum, out int NumSpectPoints, out XValues, out YValues);
                    // For a single-point region with the percent-measure flag set, the measure
                    // contribution is removed as it was for the standards.
                    if (NumSpectPoints == 1 && LocalQuantParam.QuantRegions.RegionList[RegNum].RegUsePctMeasCorrect == true) {
                        double MeasResp = YValues[0];
                        RetVal &= RemoveMeasureContribution(LocalQuantParam, RegNum, YValues[0], out MeasResp);
                        YValues[0] = MeasResp;
                    }
                    // A region that would overflow the vector is only counted, so DataCount ends
                    // above SpecPointNumber and no prediction follows. Example: with 3 points
                    // expected, regions of 1, 1 and 2 points give counts of 1, 2, then 4.
                    if (DataCount + NumSpectPoints <= SpecPointNumber) {
                        for (int PointNum = 0; PointNum < NumSpectPoints; PointNum++) {
                            SampleResponse[DataCount] = YValues[PointNum];
                            DataCount++;
                        }
                    }
                    else {
                        DataCount += NumSpectPoints;
                    }
                }
            
                // Only an exact count predicts; otherwise component answers stay as they were and
                // no report is made.
                if (DataCount == SpecPointNumber) {
                    double[,] rSolution = null;
                    // Matrix times vector: a components-by-points matrix and a points-long vector
                    // give one row per component in column 0.
                    RetVal = MatrixTools.MtxMultiply(ModelInvertedMatrix, SampleResponse, ref rSolution);

                    // Conversion runs only when the stored term count covers every current
                    // component.
                    if (ModelPoints >= NumberComponents) {
                        for (int CompNum = 0; CompNum < NumberComponents; CompNum++) {
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerXValue = double.NaN;
                            // With one region per component, the raw sample response of the
                            // matching slot is kept as the component's x value; otherwise it stays
                            // NaN.
                            if (LocalQuantParam.QuantComponents.NumberComponents == LocalQuantParam.QuantRegions.NumberRegions && CompNum < SampleResponse.GetLength(0)) {
                                LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerXValue = SampleResponse[CompNum];
                            }
                            // The uncorrected answer keeps the raw product before any conversion.
                            double FixXvalue = rSolution[CompNum, 0];
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerUncorrected = FixXvalue;
                            // Only standards-based components with correction settings are
                            // converted; extinction components keep the matrix product.
                            if (LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentUseExtinction == ExtinctionCoefficientTypes.ExtinctionNone && LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompUsed) {
                                if (LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectCompPolyOrder == 100) {
                                    int NumMeasuredStandards = 0;
                                    // Counts the predefined MainType standards that received at
                                    // least one replicate, reading the first component's entries.
                                    for (int SpecNum = 0; SpecNum < LocalQuantParam.QuantStandards.PredefinedStandardList.Count; SpecNum++) {
                                        if (LocalQuantParam.QuantStandards.PredefinedStandardList[SpecNum].StandardUsage == StandardUsageTypes.MainType && 
                                            LocalQuantParam.QuantStandards.PredefinedStandardList[SpecNum].StandardBeersReplicateCount[0] > 0) {
                                            NumMeasuredStandards++;
                                        }
                                    }
                                    if (NumMeasuredStandards > 0) {
                                        double[] XValuesX = new double[NumMeasuredStandards];
                                        double[] YValuesY = new double[NumMeasuredStandards];
                                        int AddStdNum = 0;
                                        for (int SpecNum = 0; SpecNum < LocalQuantParam.QuantStandards.PredefinedStandardList.Count; SpecNum++) {
                                            if (LocalQuantParam.QuantStandards.PredefinedStandardList[SpecNum].StandardUsage == StandardUsageTypes.MainType && 
                                                LocalQuantParam.QuantStandards.PredefinedStandardList[SpecNum].StandardBeersReplicateCount[0] > 0) {
                                                XValuesX[AddStdNum] = LocalQuantParam.QuantStandards.PredefinedStandardList[SpecNum].StandardBeersXValue[0];
                                                YValuesY[AddStdNum] = LocalQuantParam.QuantStandards.PredefinedStandardList[SpecNum].StandardBeersYValue[0];
                                                AddStdNum++;
                                            }
                                        }
                                        // Interpolates the concentration for this response from
                                        // the predefined standards' stored x and y values; with no
                                        // such standards the conversion fails.
                                        RetVal = BasicArrayMath.PiecewiseXGivenY(XValuesX, YValuesY, rSolution[CompNum, 0], ref FixXvalue);
                                    }
                                    else {
                                        RetVal = false;
                                    }
                                }
                                else if (LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolynomial != null) {
                                    // The stored coefficients are copied into an array and solved
                                    // for the x matching this response, using the stored x
                                    // average.
                                    int CorrIndex = LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolynomial.Count;
                                    double[] CorrPolynomial = new double[CorrIndex];
                                    for (int CIndex = 0; CIndex < CorrIndex; CIndex++) {
                                        CorrPolynomial[CIndex] = LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectionPolynomial[CIndex];
                                    }
                                    double FixAverageVal = LocalQuantParam.QuantComponents.ComponentList[CompNum].CorrectXAverage;
                                    RetVal = BasicArrayMath.PolyXGivenY(CorrPolynomial, rSolution[CompNum, 0], FixAverageVal, ref FixXvalue);
                                }
                                else {
                                    RetVal = false;
                                }
                                if (RetVal) {
                                    rSolution[CompNum, 0] = FixXvalue;
                                }
                            }

                            double PathCorrected;
                            // With varying pathlengths, the value is taken back through
                            // UnCorrectConcForStd, passing 0.0 as the pathlength; a failed step
                            // leaves FixXvalue unchanged.
                            if (LocalQuantParam.QuantPathlength.PathAlwaysTheSame) {
                                PathCorrected = FixXvalue;
                                RetVal = true;
                            }
                            else {
                                RetVal = UnCorrectConcForStd(LocalQuantParam, CompNum, 0.0, FixXvalue, out PathCorrected);
                            }
                            if (RetVal) {
                                FixXvalue = PathCorrected;
                            }

                            // Unit conversion follows the same pattern and is applied only when it
                            // reports success.
                            RetVal = UnitCorrect(LocalQuantParam, CompNum, FixXvalue, out PathCorrected);
                            if (RetVal) {
                                FixXvalue = PathCorrected;
                            }
                            // rSolution now holds the final corrected concentration for this
                            // component.
                            rSolution[CompNum, 0] = FixXvalue;
                        }
                    }

                    // Second pass: derives the pure result, marks unprocessable values, then
                    // applies sample and post corrections in that order.
                    for (int CompNum = 0; CompNum < NumberComponents; CompNum++) {
                        double MultConc;
                        // The pure result re-applies the pathlength correction for the current
                        // pathlength. A fixed path or the -1000.0 value passes through unchanged.
                        if (LocalQuantParam.QuantPathlength.PathAlwaysTheSame) {
                            MultConc = rSolution[CompNum, 0];
                        }
                        else if (rSolution[CompNum, 0] == -1000.0) {
                            MultConc = rSolution[CompNum, 0];
                        }
                        else {
                            double ThisPath = LocalQuantParam.QuantPathlength.CurrentPathlength;
                            CorrectConcForStd(LocalQuantParam, 0, ThisPath, rSolution[CompNum, 0], out MultConc);
                        }
                        // -1000.0 yields a pure result of 0.0; below, the answer becomes NaN with
                        // the CantProcessTheSpectrum reason.
                        if (MultConc == -1000.0)
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerPureResult = 0.0;
                        else {
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerPureResult = MultConc;
                        }
                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = rSolution[CompNum, 0];
                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerNanType = WhyANaN.IsAValidNumber;
                        if (LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult == -1000.0) {
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerXValue = System.Double.NaN;
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = System.Double.NaN;
                            LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerNanType = WhyANaN.CantProcessTheSpectrum;
                        }

                        if (LocalQuantParam.QuantGeneral.WeightVolumeCorrectSample) {
                            // Corrects the answer in place through ref.
                            WgtVolCorrectSample(LocalQuantParam, CompNum, ref LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult);
                        }

                        // Fixed factors apply only to valid numbers and only when the factor is
                        // non-zero, so a zero factor leaves the answer unscaled. Example: answer
                        // 2.0 with DivFactor 4.0 becomes 0.5.
                        if (LocalQuantParam.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.MultFactor || LocalQuantParam.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.DivFactor) {
                            if (LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerNanType == WhyANaN.IsAValidNumber) {
                                if (LocalQuantParam.QuantGeneral.InsightPostFactor != 0.0) {
                                    if (LocalQuantParam.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.MultFactor) {
                                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult * LocalQuantParam.QuantGeneral.InsightPostFactor;
                                    }
                                    else {
                                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult / LocalQuantParam.QuantGeneral.InsightPostFactor;
                                    }
                                }
                            }
                        }
                        else if (LocalQuantParam.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.MultEquation || LocalQuantParam.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.DivEquation) {
                            if (LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerNanType == WhyANaN.IsAValidNumber) {
                                // The equation result replaces InsightPostFactor, which starts
                                // from 1.0, and scales the answer. If evaluation throws, the
                                // answer stays unscaled and the factor stays 1.0. A result that is
                                // not a double, int or bool counts as 0.0.
                                LocalQuantParam.QuantGeneral.InsightPostFactor = 1.0;
                                CommandContext cmdContext = new CommandContext();
                                EvaluateEquation _equationEvaluator = new EvaluateEquation();
                                if (_equationEvaluator != null) {
                                    _equationEvaluator.SetSpectrumDataVector(Spectrum);
                                    string ExtEquation = LocalQuantParam.QuantGeneral.InsightPostEquation;
                                    if (ExtEquation.Length > 0) {
                                        // The equation text passes through PreParseEquation before
                                        // it reaches the evaluator.
                                        string ExtNewEquation = PreParseEquation(LocalQuantParam, ExtEquation);
                                        if (_equationEvaluator != null) {
                                            try {
                                                double _resultValue = 0.0;
                                                object _result = null;
                                                _equationEvaluator.Evaluate(cmdContext, ExtNewEquation, ref _result);
                                                if (_result is Double) {
                                                    _resultValue = (Double)_result;
                                                }
                                                else if (_result is int) {
                                                    _resultValue = (int)_result;
                                                }
                                                else if (_result is bool) {
                                                    // Boolean results map to 0.0 or 1.0.
                                                    if (((bool)_result) == false) { _resultValue = 0.0; } else _resultValue = 1.0;
                                                }
                                                if (LocalQuantParam.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.MultEquation) {
                                                    LocalQuantParam.QuantGeneral.InsightPostFactor = _resultValue;
                                                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult * _resultValue;
                                                }
                                                else {
                                                    LocalQuantParam.QuantGeneral.InsightPostFactor = _resultValue;
                                                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult / _resultValue;
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Composite equations see the spectrum, every component answer and every
                    // measurement answer by name; the first entry wins when names repeat.
                    if (NumberComposites > 0) {
                        CommandContext cmdContext = new CommandContext();
                        EvaluateEquation _equationEvaluator = new EvaluateEquation();
                        if (_equationEvaluator != null) {
                            _equationEvaluator.SetSpectrumDataVector(Spectrum);
                            if (NumberComponents > 0) {
                                Dictionary<string, double> components = new Dictionary<string, double>();
                                for (int CompNum = 0; CompNum < NumberComponents; CompNum++) {
                                    string key = LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentName;
                                    double value = LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult;
                                    if (!components.ContainsKey(key))
                                        components.Add(key, value);
                                }

                                _equationEvaluator.SetComponentResultDictionary(components);
                            }
                            if (NumberMeasures > 0) {
                                Dictionary<string, double> measurements = new Dictionary<string, double>();
                                for (int MeasureNum = 0; MeasureNum < NumberMeasures; MeasureNum++) {
                                    string key = LocalQuantParam.QuantMeasurements.MeasurementList[MeasureNum].MeasName;
                                    double value = LocalQuantParam.QuantMeasurements.MeasurementList[MeasureNum].MeasAnswerResult;
                                    if (!measurements.ContainsKey(key))
                                        measurements.Add(key, value);
                                }

                                _equationEvaluator.SetMeasurementResultDictionary(measurements);

                            }
                        }

                        // Grows as composites are evaluated and is handed to the evaluator after
                        // each one, so later equations are evaluated with earlier composite
                        // results available.
                        Dictionary<string, double> composites = new Dictionary<string, double>();
                        for (int CompNum = 0; CompNum < NumberComposites; CompNum++) {

                            // Reset before evaluation; a composite with an empty equation stays
                            // 0.0 and is not added to the dictionary.
                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult = 0.0;
                            string ExtEquation = LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeEquation;
                            if (ExtEquation.Length > 0) {
                                string ExtNewEquation = PreParseEquation(LocalQuantParam, ExtEquation);
                                if (_equationEvaluator != null) {

                                    try {
                                        double _resultValue = 0.0;
                                        object _result = null;
                                        _equationEvaluator.Evaluate(cmdContext, ExtNewEquation, ref _result);
                                        // Numeric and boolean results fill CompositeAnswerResult
                                        // and clear the answer string.
                                        if (_result is Double) {
                                            _resultValue = (Double)_result;
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult = _resultValue;
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerString = "";
                                        }
                                        else if (_result is int) {
                                            _resultValue = (int)_result;
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult = _resultValue;
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerString = "";
                                        }
                                        else if (_result is bool) {
                                            if (((bool)_result) == false) { _resultValue = 0.0; } else _resultValue = 1.0;
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult = _resultValue;
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerString = "";
                                        }
                                        else {
                                            // Any other result type gives NaN. If the result is a
                                            // string, its text becomes the answer string;
                                            // otherwise the string is left null.
                                            LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult = System.Double.NaN;
                                            if (_result is bool) {
                                                if (((bool)_result) == true) {
                                                    LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerString = Properties.Resources.IDS_True;
                                                }
                                                else {
                                                    LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerString = Properties.Resources.IDS_False;
                                                }
                                            }
                                            else {
                                                LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerString = _result as string;
                                            }
                                        }
                                    }
                                    catch { }

                                    // Reached even when evaluation threw, in which case the
                                    // composite enters the dictionary with 0.0.
                                    string key = LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeName;
                                    double value = LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult;
                                    if (!composites.ContainsKey(key))
                                        composites.Add(key, value);

                                    _equationEvaluator.SetCompositeResultDictionary(composites);

                                }
                            }
                        }
                    }
                    // Reports are made only after a completed matrix step.
                    if (DoReport) {
                        PseudoPredict = true;
                    }
                }
            }
            else {
                // Zeroing path: every answer becomes 0.0 and valid. The x value is 0.0 when there
                // is one region per component and NaN otherwise, matching the rule used when
                // predicting.
                for (int CompNum = 0; CompNum < NumberComponents; CompNum++) {
                    if (LocalQuantParam.QuantComponents.NumberComponents == LocalQuantParam.QuantRegions.NumberRegions) {
                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerXValue = 0.0;
                    }
                    else {
                        LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerXValue = double.NaN;
                    }
                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerResult = 0.0;
                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerUncorrected = 0.0;
                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerPureResult = 0.0;
                    LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentAnswerNanType = WhyANaN.IsAValidNumber;
                }
                for (int MeasureNum = 0; MeasureNum < NumberMeasures; MeasureNum++) {
                    LocalQuantParam.QuantMeasurements.MeasurementList[MeasureNum].MeasAnswerResult = 0.0;
                }
                // Zeroes only the composites counted by the rule above.
                for (int CompNum = 0; CompNum < NumberComposites; CompNum++) {
                    LocalQuantParam.QuantComposites.CompositeList[CompNum].CompositeAnswerResult = 0.0;
                }
                if (DoReport) {
                    PseudoPredict = true;
                }
            }

            // Runs on every path past the early returns, including when the response count did not
            // match.
            ProcessRepeats(LocalQuantParam);

            if (PseudoPredict) {
                // Source label for the report.
                string Source = @"Basic CLS method";
                FillInReport(QuantParmObject, Source, ResultContainerClassName);
                // Measurement answers are gathered and stored as the parameter object's
                // AnswerList.
                SaveMeasureAnswers(QuantParmObject, Spectrum, out List<MeasurementAnswers> currentMeasureAnswers);
                LocalQuantParam.QuantGeneral.AnswerList = currentMeasureAnswers;
            }

            return RetVal;
        }

        /// <summary>
        /// Uses the held parameter object and always reports.
        /// </summary>
        public override bool Predict(IDataVector Spectrum) {
            return InternalPredict(null, true, Spectrum, true, out _);
        }
		
        /// <summary>
        /// Takes an explicit parameter object; DoReport decides whether a report is made.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport) {
            return InternalPredict(QuantParmObject, true, Spectrum, DoReport, out _);
        }

        /// <summary>
        /// Forwards Spectrum as the spectrum to predict.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector SpectrumOrig, IDataVector Spectrum, bool DoReport) {
            return InternalPredict(QuantParmObject, true, Spectrum, DoReport, out _);
        }

        /// <summary>
        /// Same as the single-spectrum form, but also returns the error list, which InternalPredict
        /// leaves empty.
        /// </summary>
        public override bool Predict(IDataVector Spectrum, out List<String> ErrorList) {
            return InternalPredict(null, true, Spectrum, true, out ErrorList);
        }
		
        /// <summary>
        /// Explicit parameter object and report choice, plus the error list.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport, out List<String> ErrorList) {
            return InternalPredict(QuantParmObject, true, Spectrum, DoReport, out ErrorList);
        }

        /// <summary>
        /// Forwards Spectrum as the spectrum to predict, along with the error list.
        /// </summary>
        public override bool Predict(IQuantParameters QuantParmObject, IDataVector SpectrumOrig, IDataVector Spectrum, bool DoReport, out List<String> ErrorList) {
            return InternalPredict(QuantParmObject, true, Spectrum, DoReport, out ErrorList);
        }

        /// <summary>
        /// Returns false with a null output spectrum and an empty error list, without touching the
        /// input.
        /// </summary>
        public override bool ResidualAtmosSpectrum(IQuantParameters QuantParmObject, IDataVector SpectrumInput, out IDataVector SpectrumOutput, out List<String> ErrorList) {
            SpectrumOutput = null;
            ErrorList = new List<string>();

            return false;
        }

        /// <summary>
        /// Zeroes every answer and reports, without needing a calibration or a spectrum.
        /// </summary>
        public override bool PseudoPredictOutput() {
            return InternalPredict(null, false, null, true, out _);
        }

        /// <summary>
        /// Applies the same composite count rule as prediction, then lets the base class fill the
        /// three answer lists.
        /// </summary>
        public override bool ReportComponentValues(IQuantParameters QuantParmObject, out List<string> AnswerType, out List<string> AnswerTrans, out List<string> AnswerUnit) {
            AnswerType = null;
            AnswerTrans = null;
            AnswerUnit = null;

            UVQuantParamObject LocalQuantParam;
            if (QuantParmObject == null) {
                LocalQuantParam = m_QuantParamObject as UVQuantParamObject;
            }
            else {
                LocalQuantParam = QuantParmObject as UVQuantParamObject;
            }
            if (LocalQuantParam == null) {
                return false;
            }

            int NumberComponents = LocalQuantParam.QuantComponents.NumberComponents;
            int NumberMeasures = LocalQuantParam.QuantMeasurements.NumberMeasurements;
            int NumberComposites = LocalQuantParam.QuantComposites.NumberComposites;
            if (LocalQuantParam.QuantGeneral.UseComposites == false) {
                if (LocalQuantParam.QuantGeneral.MethodCalibrationType == 4) {
                    NumberComposites = 1;
                }
                else {
                    NumberComposites = 0;
                }
            }

            return base.ReportComponentValues(QuantParmObject, NumberComponents, NumberMeasures, NumberComposites, out AnswerType, out AnswerTrans, out AnswerUnit);
        }

        /// <summary>
        /// Answers whether the component could still be calibrated after removing replicates from
        /// one predefined standard. It returns false for an invalid CorrectOrder (not -1, 1, 2 or
        /// 3) or CorrectZero (not 0, 1 or 2), missing standards, or an unknown component or one
        /// without correction settings. Otherwise it counts, per predefined standard, the MainType
        /// standards that match it, subtracts the removal and sets CanCalibrate to 1 or 0 under the
        /// FitRequires rule; other rules leave 0. A true return means only that the question was
        /// answered.
        /// </summary>
        public override bool CanMethodBeCalibrated(IQuantParameters QuantParmObject, int ComponentNum, int CorrectOrder, int CorrectZero,
            int PredefStdNum, int ReplicateNum, out int CanCalibrate) {
            CanCalibrate = 0;

            if (CorrectOrder != -1 && CorrectOrder != 1 &&
                    CorrectOrder != 2 && CorrectOrder != 3) {
                return false;
            }

            if (CorrectZero != 0 && CorrectZero != 1 && CorrectZero != 2) {
                return false;
            }

            UVQuantParamObject LocalQuantParam;
            if (QuantParmObject == null) {
                LocalQuantParam = m_QuantParamObject as UVQuantParamObject;
            }
            else {
                LocalQuantParam = QuantParmObject as UVQuantParamObject;
            }
            if (LocalQuantParam == null) {
                return false;
            }

            // Missing standards or predefined standards end with false before any counting.
            if (LocalQuantParam.QuantStandards.NumberStandards == 0 || LocalQuantParam.QuantStandards.StandardList == null) {
                return false;
            }

            if (LocalQuantParam.QuantStandards.NumberPredefinedStandards == 0 || LocalQuantParam.QuantStandards.PredefinedStandardList == null) {
                return false;
            }

            int CombineReplicate = LocalQuantParam.QuantStandards.CombineReplicateStds;

            int NumStandards = LocalQuantParam.QuantStandards.NumberStandards;
            int NumPredefs = LocalQuantParam.QuantStandards.NumberPredefinedStandards;

            // The component count comes from the first standard's concentration list.
            int NumberComps = 0;
			if (NumStandards > 0 && LocalQuantParam.QuantStandards.StandardList[0].StandardConcentrations != null) {
                NumberComps = LocalQuantParam.QuantStandards.StandardList[0].StandardConcentrations.Count;
            }

            if (NumberComps == 0 || ComponentNum >= NumberComps) {
                return false;
            }

            if (LocalQuantParam.QuantComponents.ComponentList[ComponentNum].CorrectCompUsed == false) {
                return false;
            }

            int[] ThisStdReplicates = new int[NumPredefs];

            double[] ThisStdConc = new double[NumPredefs];
            // -1 means not yet credited. It is used only without combining, where one standard may
            // credit only one predefined standard.
            int[] StdCountedAlready = new int[NumStandards];
            for (int SNum = 0; SNum < NumStandards; SNum++) {
                StdCountedAlready[SNum] = -1;
            }

            for (int SNum = 0; SNum < NumPredefs; SNum++) {
                ThisStdReplicates[SNum] = 0;
                // Predefined standards without concentrations keep zero replicates and
                // concentration 0.0.
                if (LocalQuantParam.QuantStandards.PredefinedStandardList[SNum].StandardConcentrations.Count > 0) {
                ThisStdConc[SNum] = LocalQuantParam.QuantStandards.PredefinedStandardList[SNum].StandardConcentrations[ComponentNum];
                    bool KeepScanning = true;
                    for (int StdNum = 0; KeepScanning && StdNum < NumStandards; StdNum++) {
                        if (LocalQuantParam.QuantStandards.StandardList[StdNum].StandardUsage == StandardUsageTypes.MainType) {
                            // Combining counts every matching standard: by explicit replicate set,
                            // or by equal concentrations when the set is negative.
                            if (CombineReplicate > 0) {
                                if (LocalQuantParam.QuantStandards.StandardList[StdNum].StandardReplicateSet < 0) {
                                    bool SameConcs = true;
                                    for (int CNum = 0; SameConcs && CNum < NumberComps; CNum++) {
                                        if (LocalQuantParam.QuantStandards.PredefinedStandardList[SNum].StandardConcentrations[CNum] != 
                                                LocalQuantParam.QuantStandards.StandardList[StdNum].StandardConcentrations[CNum]) {
                                            SameConcs = false;
                                        }
                                    }
                                    if (SameConcs == true) {
                                        ThisStdReplicates[SNum]++;
                                    }
                                }
                                else {
                                    if (LocalQuantParam.QuantStandards.StandardList[StdNum].StandardReplicateSet == SNum) {
                                        ThisStdReplicates[SNum]++;
                                    }
                                }
                            }
                            else {
                                // Without combining, a concentration match stops the scan, so each
                                // predefined standard gains at most one such standard and each
                                // standard is credited once. Example: predefined P0 and P1 with
                                // equal concentrations, and matching standards S0 and S1: P0 takes
                                // S0 and P1 takes S1.
                                if (LocalQuantParam.QuantStandards.StandardList[StdNum].StandardReplicateSet < 0) {
                                if (StdCountedAlready[StdNum] < 0) {
                                        bool SameConcs = true;
                                        for (int CNum = 0; SameConcs && CNum < NumberComps; CNum++) {
                                            if (LocalQuantParam.QuantStandards.PredefinedStandardList[SNum].StandardConcentrations[CNum] != 
                                                    LocalQuantParam.QuantStandards.StandardList[StdNum].StandardConcentrations[CNum]) {
                                                SameConcs = false;
                                            }
                                        }
                                        if (SameConcs == true) {
                                            KeepScanning = false;
                                            StdCountedAlready[StdNum] = 1;
                                            ThisStdReplicates[SNum]++;
                                        }
                                    }
                                }
                                else {
                                    if (LocalQuantParam.QuantStandards.StandardList[StdNum].StandardReplicateSet == SNum) {
                                        ThisStdReplicates[SNum]++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A negative ReplicateNum removes the whole predefined standard; an index below its
            // count removes one replicate; anything else gives false. Example: with three
            // replicates, ReplicateNum 1 leaves two, while ReplicateNum 3 returns false.
            if (ReplicateNum < 0) {
                ThisStdReplicates[PredefStdNum] = 0;
            }
            else if (ReplicateNum < ThisStdReplicates[PredefStdNum]) {
                ThisStdReplicates[PredefStdNum]--;
            }
            else {
                return false;
            }

            // After removal, calibration stays possible if any predefined standard with replicates
            // left has a non-zero concentration.
            if (LocalQuantParam.QuantGeneral.FitRequires == FitOrderRequirements.RulesNeed4) { // 0 - Need Full Order
                bool NoConc = false;
                for (int SNum = 0; NoConc == false && SNum < NumPredefs; SNum++) {
                    if (ThisStdReplicates[SNum] > 0 && ThisStdConc[SNum] != 0.0) {
                        NoConc = true;
                    }
                }
                if (NoConc) {
                    CanCalibrate = 1;
                }
                else {
                    CanCalibrate = 0;
                }
            }
            else if (LocalQuantParam.QuantGeneral.FitRequires == FitOrderRequirements.RulesNoZero3) { // 1 - If zero standard, order 3 is quadric, else if order 2 is okay.
                // Counts distinct non-zero concentrations among the predefined standards that keep
                // replicates, and notes whether a zero one is present. Equal later concentrations
                // are marked so they are not counted again. Example: 0, 1, 1, 2, all with
                // replicates, give NumConcs 2 and HasZeroConc 1.
                int[] PredefAlreadyChecked = new int[NumPredefs];
                int NumConcs, HasZeroConc;
                for (int PNum = 0; PNum < NumPredefs; PNum++) {
                    PredefAlreadyChecked[PNum] = -1;
                }
                NumConcs = 0; HasZeroConc = 0;
                for (int PNum = 0; PNum < NumPredefs; PNum++) {
                    if (ThisStdReplicates[PNum] > 0 && PredefAlreadyChecked[PNum] < 0) {
                        PredefAlreadyChecked[PNum] = 1;
                        if (ThisStdConc[PNum] != 0.0) {
                            NumConcs++;
                            for (int TNum = PNum + 1; TNum < NumPredefs; TNum++) {
                                if (ThisStdConc[PNum] == ThisStdConc[TNum]) {
                                    PredefAlreadyChecked[TNum] = 1;
                                }
                            }
                        }
                        else {
                            HasZeroConc = 1;
                            for (int TNum = PNum + 1; TNum < NumPredefs; TNum++) {
                                if (ThisStdConc[PNum] == ThisStdConc[TNum]) {
                                    PredefAlreadyChecked[TNum] = 1;
                                }
                               }
                        }
                    }
                }

                // Order -1 needs at least two distinct non-zero concentrations. Forcing zero (1 or
                // 2) needs as many as the order. No forcing needs order + 1 points, counting a
                // zero. Example: NumConcs 2, HasZeroConc 1 and order 2 without forcing give 3 ≥ 3,
                // so CanCalibrate is 1.
                if (CorrectOrder == -1) {
                    if (NumConcs > 1) {
                        CanCalibrate = 1;
                    }
                    else {
                        CanCalibrate = 0;
                    }
                }
                else if (CorrectZero == 1) {
                    if (NumConcs >= CorrectOrder) {
                        CanCalibrate = 1;
                    }
                    else {
                        CanCalibrate = 0;
                    }
                }
                else if (CorrectZero == 2) {
                    if (NumConcs >= CorrectOrder) {
                        CanCalibrate = 1;
                    }
                    else {
                        CanCalibrate = 0;
                    }
                }
                else {
                    if (NumConcs + HasZeroConc >= CorrectOrder + 1) {
                        CanCalibrate = 1;
                    }
                    else {
                        CanCalibrate = 0;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks one component, or all when ComponentNum is negative. SupportStandards becomes
        /// true when any checked component is not extinction-based. DoStandardsAlreadyExist becomes
        /// true when such a component has a standard with a non-zero concentration for it, or a
        /// blank whose concentrations are all zero. False means only a missing parameter object or
        /// a too-large index.
        /// </summary>
        public override bool DoesMethodSupportStandards(IQuantParameters QuantParmObject, int ComponentNum, out bool SupportStandards, out bool DoStandardsAlreadyExist) {
            SupportStandards = false;
            DoStandardsAlreadyExist = false;

            UVQuantParamObject LocalQuantParam;
            if (QuantParmObject == null) {
                LocalQuantParam = m_QuantParamObject as UVQuantParamObject;
            }
            else {
                LocalQuantParam = QuantParmObject as UVQuantParamObject;
            }
            if (LocalQuantParam == null) {
                return false;
            }

            if (ComponentNum >= LocalQuantParam.QuantComponents.NumberComponents) {
                return false;
            }

            int StartOffset = ComponentNum;
            int EndOffset = ComponentNum;
            if (ComponentNum < 0) {
                StartOffset = 0;
                EndOffset = LocalQuantParam.QuantComponents.NumberComponents - 1;
            }

            for (int CompNum = StartOffset; CompNum <= EndOffset; CompNum++) {
                if (LocalQuantParam.QuantComponents.ComponentList[CompNum].ComponentUseExtinction == ExtinctionCoefficientTypes.ExtinctionNone) {
                    SupportStandards = true;

                    if (LocalQuantParam.QuantStandards.NumberStandards > 0 && LocalQuantParam.QuantStandards.StandardList.Count > 0) {
                        bool KeepScanning = true;
                        for (int SpecNum = 0; KeepScanning && SpecNum < LocalQuantParam.QuantStandards.NumberStandards; SpecNum++) {
                            if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations.Count > 0) {
                                if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations[CompNum] != 0.0) {
                                    DoStandardsAlreadyExist = true;
                                    KeepScanning = false;
                                }
                                else {
                                    bool AllArZero = true;
                                    for (int CNum = 0; CNum < LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations.Count; CNum++) {
                                        if (LocalQuantParam.QuantStandards.StandardList[SpecNum].StandardConcentrations[CNum] != 0.0) {
                                            AllArZero = false;
                                        }
                                    }
                                    if (AllArZero) {
                                        DoStandardsAlreadyExist = true;
                                        KeepScanning = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a new instance and copies this one into it; the clone is returned even if Copy
        /// reports false.
        /// </summary>
        public override Object Clone() {
            CLSMethod Clone = new CLSMethod();
            if (Clone != null) {
                this.Copy(Clone);
            }
            return Clone;
        }

        /// <summary>
        /// True only when the base copy succeeds and the target is a CLSMethod.
        /// </summary>
        public override bool Copy(Object TargetObject) {
            bool RetVal = false;
            if (base.Copy(TargetObject)) {
                if (TargetObject != null && TargetObject is CLSMethod) {
                    RetVal = true;
                }
            }
            return RetVal;
        }
    }
}
