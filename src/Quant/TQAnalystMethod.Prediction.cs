/*
 * Predicts results for one spectrum from a calibrated UV quant parameter object: component
 * concentrations with uncertainties, a similarity score, or an atmospheric residual spectrum.
 * InternalPredict resolves the parameter object and prepares a working spectrum: optional X shift,
 * ascending X order, limit checks and optional resampling. It then preprocesses the spectrum and
 * gathers the points of every quant region into one row vector. It branches on the TQ method type
 * and writes results into the parameter object's component list. For non-residual runs it then
 * clamps answers by report type, evaluates composite equations and can fill a report and the
 * answer list.
 */
using System;
using System.Collections.Generic;

using DataVectorInterfaces;
using DataVectorResources;
using DataVectorOperations;
using BasicMathOperations;

using ParamObj;
using CommandInterfaces;
using CommandEngine;
using EquationParser;
using NorleriaDefines;
using QuantInterfaces;
using QuantFileFormat;

namespace Quant
{
	public partial class TQAnalystMethod : BaseQuantMethod, QuantInterfaces.IQuantMethodPlugin
	{
		#region Internal Predict

		/// <summary>
		/// Runs one prediction and reports its outcome through the return value and ErrorList. A
		/// null QuantParmObject falls back to m_QuantParamObject. If m_QuantParamObject is still
		/// null, a supplied object is stored there. With PredictSpectrum false, every component,
		/// measurement and composite answer is set to zero instead of being computed. With
		/// DoAtmosResidual true, only the PCA residual branch runs; it skips report-type clamping,
		/// composites and the report, and leaves the residual in component 0's ComponentResidualDV.
		/// </summary>
		private bool InternalPredict(IQuantParameters QuantParmObject, bool PredictSpectrum, IDataVector Spectrum,
			bool DoReport, bool DoAtmosResidual, out List<string> ErrorList)
		{
			// retVal tracks the current step and becomes the return value; the prediction branches
			// keep overwriting it, so it reflects the last step that ran.
			bool retVal = true; 
			// totalRetVal gates composite evaluation and is cleared only when no spectrum is
			// predicted, so composites are not evaluated over zeroed answers.
			bool totalRetVal = true;
			// reportFilled becomes DoReport only when a prediction branch finishes successfully or
			// answers are zeroed. A failed branch therefore leaves the report and answer list
			// empty.
			bool reportFilled = false;

			IVectorAxis XAxis = null;
			double[] YArray = null;
			double[] XArray = null;
			IVectorAxis VectAx = null;
			IVectorAxis XAxisX = null;
			IParamObjectManager OurParamMgr = null;
			IVectorAxis XAxis2 = null;
			double[,] PredMtx = null;
			double[,] tmpMtx = null;
			double[,] PredMtx2 = null;
			double[,] PredMtx3 = null;
			double[,] PredMtx5 = null;
			double[,] PredMtx8 = null;
			double[,] PcaMtx = null;
			double[,] PcaMtxAlt = null;
			double[,] Columns = null;
			double[,] Kstar = null;
			double[,] tmpMtx18 = null;
			double[,] SubKstar = null;
			double[,] Rcal = null;
			double dXInputStart = 15798.0;
			double dAtmosStart = 0.0;
			double dAtmosEnd = 0.0;
			// ErrorList is always assigned before any early return, so callers get a non-null list
			// even when the method fails immediately.
			ErrorList = new List<string>();

			// The untouched input is dumped only for ordinary predictions, not for residual runs;
			// the stage tags passed to the dump calls are numbered in processing order.
			if (!DoAtmosResidual && Spectrum != null)
				DumpDataVector(Spectrum, "qPro1InputPredict");

			// make sure our spectrum is what we want - right direction
			AxisTypes SpectrumAxisType;
			IDataVector WorkingSpectrum = null;
			IDataVector OriginalWorkingSpectrum = null;
			// The original Y axis type is captured before any processing so the residual spectrum
			// can be converted back to it at the end of the PCA residual branch.
			SpectrumAxisType = VectorTools.YAxisType(Spectrum);
			if (DoAtmosResidual)
			{
				// The residual range is taken with Min/Max so it is the same whether the axis runs
				// up or down. If start and end stay equal, the residual is not truncated later.
				Spectrum.GetAxisByType(DimensionTypes.XAxis, ref XAxis);
				dAtmosStart = Math.Min(XAxis.First, XAxis.Last);
				dAtmosEnd = Math.Max(XAxis.First, XAxis.Last);
			}

			// Get parameters data
			UVQuantParamObject QuantParams;
			// A non-UV parameter object casts to null and fails the check below with the same
			// error as a missing method.
			if (QuantParmObject == null)
			{
				QuantParmObject = m_QuantParamObject;
				QuantParams = m_QuantParamObject as UVQuantParamObject;
			}
			else
			{
				QuantParams = QuantParmObject as UVQuantParamObject;
				if (m_QuantParamObject == null)
					m_QuantParamObject = QuantParams;
			}
			if (QuantParams == null)
			{
				ErrorList.Add(Properties.Resources.IDS_PredMethodNotExist);
				return false;
			}

			// Calibration is required only when a spectrum is actually predicted; zeroing answers
			// works on an uncalibrated method.
			if (PredictSpectrum && !QuantParams.QuantGeneral.MethodCalibrated)
			{
				ErrorList.Add(Properties.Resources.IDS_NotCalibrated);
				return false;
			}

			// Get working spectrum
			if (PredictSpectrum)
			{
				// In this branch a spectrum is mandatory; in the measure-only and zeroing paths a
				// null Spectrum is not checked here.
				if (Spectrum == null)
				{
					ErrorList.Add(Properties.Resources.IDS_PredSpectrumNotExist);
					return false;
				}

				// Shift Spectrum
				double dAmount;
				// AmpDoSpectrumShift 0 means no shift, 1 uses the fixed AmpSpectrumShift, and 2
				// tries to derive the shift from peaks measured at collection time, keeping the
				// fixed amount if any lookup on the way fails.
				if (QuantParams.QuantGeneral.AmpDoSpectrumShift > 0)
				{
					dAmount = QuantParams.QuantGeneral.AmpSpectrumShift;
					if (QuantParams.QuantGeneral.AmpDoSpectrumShift == 2)
					{
						((IParamObjectList)Spectrum).GetParamManager(ref OurParamMgr);
						if (OurParamMgr != null)
						{
							// The measured peaks come from the spectrum's own parameter manager,
							// so a spectrum without that collect status object keeps the fixed
							// shift amount.
							if (OurParamMgr.GetParamObjectByName("UVCollectParameters.UVCollectStatus") is ParamObject collectStatus)
							{
								Dictionary<string, double> measuredPeaks = (Dictionary<string, double>)collectStatus.GetByName("MeasuredCalibrationPeaks");
								if (measuredPeaks != null)
								{
									double dMeasDefLeft;
									// For each peak key, a missing or non-positive measured value
									// is replaced by the nominal value, which makes that peak's
									// offset exactly zero. Otherwise the offset is nominal minus
									// measured; for example, "261" measured at 260.5 gives 260.7 -
									// 260.5 = 0.2.
									if (measuredPeaks.TryGetValue("484", out dMeasDefLeft))
									{
										if (dMeasDefLeft <= 0.0)
											dMeasDefLeft = 484.43;
									}
									else
										dMeasDefLeft = 484.43;
									dMeasDefLeft = 484.43 - dMeasDefLeft;

									double dMeasDefMiddle;
									if (measuredPeaks.TryGetValue("529", out dMeasDefMiddle))
									{
										if (dMeasDefMiddle <= 0.0)
											dMeasDefMiddle = 529.2;
									}
									else
										dMeasDefMiddle = 529.2;
									dMeasDefMiddle = 529.2 - dMeasDefMiddle;

									double dMeasDefRight;
									if (measuredPeaks.TryGetValue("261", out dMeasDefRight))
									{
										if (dMeasDefRight <= 0.0)
											dMeasDefRight = 260.7;
									}
									else
										dMeasDefRight = 260.7;
									dMeasDefRight = 260.7 - dMeasDefRight;

									double dMeasAbsLeft;
									if (measuredPeaks.TryGetValue("362", out dMeasAbsLeft))
									{
										if (dMeasAbsLeft <= 0.0)
											dMeasAbsLeft = 362.41;
									}
									else
										dMeasAbsLeft = 362.41;
									dMeasAbsLeft = 362.41 - dMeasAbsLeft;

									double dMeasAbsRight;
									if (measuredPeaks.TryGetValue("823", out dMeasAbsRight))
									{
										if (dMeasAbsRight <= 0.0)
											dMeasAbsRight = 823.2;
									}
									else
										dMeasAbsRight = 823.2;
									dMeasAbsRight = 823.2 - dMeasAbsRight;

									// Only the "261", "362" and "823" offsets enter the amount:
									// the "261" offset minus the mean of the three. Example:
									// offsets 0.3, 0.0 and 0.0 give 0.3 - 0.3/3 = 0.2; if all
									// three offsets are equal, the amount is 0.
									dAmount = (dMeasDefRight - (dMeasDefRight + dMeasAbsLeft + dMeasAbsRight) / 3.0);
								}
							}
						}
					}
					// Amounts within 1e-10 of zero count as no shift, and CloneTo fills
					// WorkingSpectrum instead of calling ShiftXAxis.
					if (dAmount > 0.0000000001 || dAmount < -0.0000000001)
						WorkingSpectrum = DataResolveOperations.ShiftXAxis(Spectrum, dAmount);
					else
						Spectrum.CloneTo(ref WorkingSpectrum);
				}
				else
					Spectrum.CloneTo(ref WorkingSpectrum);
				if (WorkingSpectrum != null)
					DumpDataVector(WorkingSpectrum, "qPro2PostXShift");

				// may need to switch data if data direction is not the same as library
				if (VectorTools.GetPointers(WorkingSpectrum, ref XArray, ref YArray, ref XAxis, ref VectAx))
				{
					// An explicit X array is reversed only when it has one value per Y point and
					// runs downward. An implicit axis (XArray null) with First greater than Last
					// only needs its limits swapped.
					int NumPoints = VectAx.NumElements;
					bool DoReverse = false;
					bool DoSwapLimits = false;
					if (XArray != null)
					{
						if (XAxis.NumElements == NumPoints)
						{
							if (XArray[0] > XArray[NumPoints - 1])
								DoReverse = true;
						}
					}
					else if (XAxis.First > XAxis.Last)
						DoSwapLimits = true;
					// In both cases the Y values are reversed and First/Last swapped. Example: an
					// implicit axis 800 to 200 becomes 200 to 800, with the Y value that sat at
					// 800 moved to the end.
					if (DoReverse || DoSwapLimits)
					{
						if (DoReverse)
						{
							if (XArray != null)
								Array.Reverse(XArray);
							DumpDataVector(WorkingSpectrum, "qPro3ReverseXSpectrum");
						}
						Array.Reverse(YArray);
						double dTemp = XAxis.First;
						XAxis.First = XAxis.Last;
						XAxis.Last = dTemp;
						DumpDataVector(WorkingSpectrum, "qPro4ReverseYSpectrum");
					}
				}

				// if I am using a library - set the data into the library limits
				if (QuantParams.QuantCollectStd.StdLibraryDataPoints > 0)
				{
					// With a library, SetLimitsImplicitExtend is called with the library start and
					// end X before the range checks below. Its result in retVal is overwritten by
					// later steps.
					int iImplicit = 0;
					double dAxStart = QuantParams.QuantCollectStd.StdLibraryStartX;
					double dAxEnd = QuantParams.QuantCollectStd.StdLibraryEndX;
					retVal = VectorTools.SetLimitsImplicitExtend(WorkingSpectrum, ref dAxStart, ref dAxEnd,
						true, ref iImplicit);
					DumpDataVector(WorkingSpectrum, "qPro5SetLimitsImplicit");
				}

				// Check to see if wavelength range of collected spectrum match current standard's 
				//  -- allow a lot of leeway - half a data point - this should not be a problem
				WorkingSpectrum.GetAxisByType(DimensionTypes.XAxis, ref XAxisX);
				double dXStart, dXEnd;
				// The range is read after any reversal and limit change, and Min/Max keep the
				// checks independent of axis direction.
				dXStart = Math.Min(XAxisX.First, XAxisX.Last);
				dXEnd = Math.Max(XAxisX.First, XAxisX.Last);
				// dStep is half the point spacing and serves as tolerance. Example: 200 to 800
				// with 601 points gives spacing 1.0 and dStep 0.5.
				double dStep = (dXEnd - dXStart) / (XAxisX.NumElements - 1) / 2.0;

				// if I am not using a library - check for correct limits
				//  ( I need to add some leeway - accordian spectrum will add a last data point if 
				//   it needs to, so for the endpoint check I need to be lenient
				if (QuantParams.QuantCollectStd.StdLibraryDataPoints == 0)
				{
					// The analytical range check is skipped for CaryFormat and OtherFormat data
					// and when either analytical limit is -1. Otherwise the spectrum must start no
					// more than dStep above AnalyticalStartX and end no more than dStep below
					// AnalyticalEndX. With dStep 0.5 and start 200, a spectrum starting at 200.4
					// passes and one at 200.6 fails.
					if (QuantParams.QuantMeasurements.SpecialFormat != (int)SpecialFormatTypes.CaryFormat &&
						QuantParams.QuantMeasurements.SpecialFormat != (int)SpecialFormatTypes.OtherFormat &&
						QuantParams.QuantCollectStd.AnalyticalStartX != -1 && QuantParams.QuantCollectStd.AnalyticalEndX != -1 &&
						(dXStart > QuantParams.QuantCollectStd.AnalyticalStartX + dStep ||
						dXEnd < QuantParams.QuantCollectStd.AnalyticalEndX - dStep))
					{
						ErrorList.Add(Properties.Resources.IDS_PredSpectrumBadLimits);
						return false;
					}
				}
				else
				{	// if I am using a library - check to see that the data is within library limits
					// Same half-step tolerance, measured against the library start and end X.
					if (dXStart > QuantParams.QuantCollectStd.StdLibraryStartX + dStep ||
						dXEnd < QuantParams.QuantCollectStd.StdLibraryEndX - dStep)
					{
						ErrorList.Add(Properties.Resources.IDS_PredSpectrumBadLimits);
						return false;
					}
					// Half the library point spacing, made positive, then doubled until it reaches
					// at least 8193. Example: 200 to 800 with 601 points gives 0.5, which doubles
					// up to 8192 and then to 16384. Values within 0.002 of 15798 snap to exactly
					// 15798. Zero spacing sets dXInputStart to 0, which disables resampling.
					double dAccord = (QuantParams.QuantCollectStd.StdLibraryEndX - QuantParams.QuantCollectStd.StdLibraryStartX)
						/ (QuantParams.QuantCollectStd.StdLibraryDataPoints - 1.0) / 2.0;
					if (dAccord < 0.0)
						dAccord = -dAccord;
					if (dAccord > 0.0)
					{
						while (dAccord < 8193.0)
							dAccord *= 2.0;
						dXInputStart = dAccord;
						if (Math.Abs(dXInputStart - 15798.0) < 0.002)
							dXInputStart = 15798.0;
					}
					else
						dXInputStart = 0.0;
				}
			}

			// Measure-only methods hand off to MeasureMethod and return at once, without clamping,
			// composites or the report built here. If PredictSpectrum is false, WorkingSpectrum is
			// still null at this point.
			if (!DoAtmosResidual && QuantParmObject.MethodType == ((int)QuantMethodType.PLUG_IN_SPECIAL_MEASURE_ONLY))
			{
				MeasureMethod OurMeasureMethod = new MeasureMethod();
				retVal = OurMeasureMethod.Predict(QuantParmObject, Spectrum, WorkingSpectrum, DoReport);
				if (retVal)
				{
					m_QuantResults = OurMeasureMethod.QuantResults;
					return retVal;
				}
				else
					ErrorList.Add(Properties.Resources.IDS_PredTQMeasureOnlyFail);
				return retVal;
			}

			// initialize data
			QuantParams.QuantGeneral.ValidAnswers = 0;
			// ValidAnswers is reset to 0 before any counts are read, on every path past this
			// point.
			int NumMethodType = QuantParams.QuantGeneral.TQMethodType;
			int NumComponents = QuantParams.QuantComponents.NumberComponents;
			int NumRegions = QuantParams.QuantRegions.NumberRegions;
			int NumMeasurements = QuantParams.QuantMeasurements.NumberMeasurements;
			int NumComposites = QuantParams.QuantComposites.NumberComposites;
			// A zero current pathlength falls back to DefaultPathlength; the value is re-read
			// after preprocessing below.
			double dInputPathlength = QuantParams.QuantPathlength.CurrentPathlength;
			if (dInputPathlength == 0)
				dInputPathlength = QuantParams.QuantPathlength.DefaultPathlength;
			// With composites switched off, one composite slot is still kept for
			// CalibrateAbsorbanceAddConstant calibrations and none for any other type.
			if (!QuantParams.QuantGeneral.UseComposites)
			{
				if (QuantParams.QuantGeneral.MethodCalibrationType == 
					(int)MethodCalibrationTypes.CalibrateAbsorbanceAddConstant)
					NumComposites = 1;
				else
					NumComposites = 0;
			}

			// do this up here because we need things in place to process later data
			if (PredictSpectrum)
			{
				// do the Accordian if necessary 
				if (dXInputStart > 0.0)
				{
					// The working spectrum's half spacing goes through the same doubling and
					// snapping as the library value, so the two can be compared on one scale.
					WorkingSpectrum.GetAxisByType(DimensionTypes.XAxis, ref XAxis2);
					double dXStart2, dXEnd2;
					dXStart2 = Math.Min(XAxis2.First, XAxis2.Last);
					dXEnd2 = Math.Max(XAxis2.First, XAxis2.Last);
					double dStep2 = (dXEnd2 - dXStart2) / (XAxis2.NumElements - 1.0) / 2.0;
				
					// A single-point or zero-width spectrum gives a non-positive or non-finite
					// dStep2, and resampling is skipped.
					if (dStep2 > 0.0)
					{
						while (dStep2 < 8193.0)
							dStep2 *= 2.0;
						if (Math.Abs(dStep2 - 15798.0) < 0.002)
							dStep2 = 15798.0;

						// AccordianSpectrum runs only when the two normalized values differ by
						// more than 0.01. Example: spectrum and library both spaced 1.0 both
						// normalize to 16384, so nothing is resampled. Without a library, the
						// spectrum is compared against the default 15798.
						if (Math.Abs(dXInputStart - dStep2) > 0.01)
						{
							retVal = FourierProcess.AccordianSpectrum(WorkingSpectrum, dStep2, dXInputStart, 
								false);
							DumpDataVector(WorkingSpectrum, "qPro6AccordianSpectrum");
						}
					}
				}

				// pre-process data
				retVal = PreprocessSpectrum(QuantParmObject, false, WorkingSpectrum, dInputPathlength,
					out OriginalWorkingSpectrum, ref ErrorList);
				// PreprocessSpectrum produces OriginalWorkingSpectrum, from which all region
				// points are extracted. A positive CurrentPathlength read after the call replaces
				// the pathlength used for uncorrecting results.
				if (QuantParams.QuantPathlength.CurrentPathlength > 0.0)
					dInputPathlength = QuantParams.QuantPathlength.CurrentPathlength;
				if (!retVal)
					return retVal;

				// Extract out our data from regions, make sure everything is as should be
				bool BadRegionFormat = false;
				int NumPointsPredict = 0;
				int NumPointsInRegion;
				int ExtractedPoints = 0;
				int[] NumPointsArray = new int[NumRegions];
				// retVal is combined with &=, so one failed count keeps it false. NumPointsPredict
				// only sums regions counted while it is still true.
				for (int ip = 0; ip < NumRegions; ip++)
				{
					retVal &= CountPointsInQuantRegion(QuantParams, OriginalWorkingSpectrum, 
						ip, out NumPointsInRegion);
					// For every type except PCA, each region must yield exactly the stored
					// RegPointsInRegion. The CLS residual loop later relies on this when it walks
					// regions by those stored counts.
					if (NumMethodType != (int)QuantMethodType.PLUG_IN_PCA)
					{
						if (retVal && NumPointsInRegion != QuantParams.QuantRegions.RegionList[ip].RegPointsInRegion)
							retVal = false;
					}
					else
					{	// in region math - cannot be base region line or simple
						// PCA skips the count match but rejects regions whose RegBaseRegion is in
						// 100 to 129 or 200 to 229.
						if (QuantParams.QuantRegions.RegionList[ip].RegBaseRegion >= 100 && 
							QuantParams.QuantRegions.RegionList[ip].RegBaseRegion < 130)
							BadRegionFormat = true;
						else if (QuantParams.QuantRegions.RegionList[ip].RegBaseRegion >= 200 && 
							QuantParams.QuantRegions.RegionList[ip].RegBaseRegion < 230)
							BadRegionFormat = true;
					}
					NumPointsArray[ip] = NumPointsInRegion;
					if (retVal)
						NumPointsPredict += NumPointsInRegion;
				}
				if (!retVal || BadRegionFormat)
				{
					ErrorList.Add(Properties.Resources.IDS_PredPointMismatch);
					return false;
				}
				// All regions are packed side by side into one 1 x NumPointsPredict row, in region
				// order.
				double[,] ExtractedPointsR = new double[1, NumPointsPredict];

				// get pointers to extract data from quant regions from working array
				double[] FixedArray;
				double[] ExtractedArray;
				for (int ip = 0; ip < NumRegions; ip++)
				{
					int iComp = 0;
					// For the two Beer's law types, the two Transpect baseline types are set to
					// Flat for extraction only. iComp records which one it was so it can be
					// restored right after, even when extraction fails.
					if (QuantParams.QuantGeneral.TQMethodType == (int)QuantMethodType.PLUG_IN_BEERS_MULTIPOINT_PLS ||
						QuantParams.QuantGeneral.TQMethodType == (int)QuantMethodType.PLUG_IN_BEERS_MULTIWL_LINEAR_REG)
					{
						iComp = 0;
						if (QuantParams.QuantRegions.RegionList[ip].RegBaselineType == BaselineTypes.TranspectFlatSlopeFromMean)
						{
							iComp = 1;
							QuantParams.QuantRegions.RegionList[ip].RegBaselineType = BaselineTypes.Flat;
						}
						if (QuantParams.QuantRegions.RegionList[ip].RegBaselineType == BaselineTypes.TranspectSlopeFromMean)
						{
							iComp = 2;
							QuantParams.QuantRegions.RegionList[ip].RegBaselineType = BaselineTypes.Flat;
						}
					}
					retVal = ExtractPointsInRegion(QuantParams, false, OriginalWorkingSpectrum, ip, 
						out NumPointsInRegion, out FixedArray, out ExtractedArray, ref ErrorList);
					if (retVal)
					{
						for (int ilp = 0; ilp < NumPointsInRegion; ilp++)
						{
							// Each region's points are appended in reverse order. Example:
							// extracted [a, b, c] become c, b, a in the row. The PCA residual
							// branch swaps them back later.
							ExtractedPointsR[0, ExtractedPoints] = ExtractedArray[NumPointsInRegion - 1 - ilp];
							ExtractedPoints++;
						}
					}
					// The baseline type is restored before the failure check, so the stored method
					// is unchanged after a failed extraction.
					if (iComp == 1)
						QuantParams.QuantRegions.RegionList[ip].RegBaselineType = 
							BaselineTypes.TranspectFlatSlopeFromMean;
					else if (iComp == 2)
						QuantParams.QuantRegions.RegionList[ip].RegBaselineType =
							BaselineTypes.TranspectSlopeFromMean;
					if (!retVal)
						break;
				}
				if (!retVal)
				{
					ErrorList.Add(Properties.Resources.IDS_PredPointMismatch);
					return false;
				}
				Dump2DArray(ExtractedPointsR, "qPro7ExtractedPoints");

				// Predict based on method type
				if (!DoAtmosResidual &&
					(QuantParams.QuantGeneral.TQMethodType == (int)QuantMethodType.PLUG_IN_BEERS_MULTIPOINT_PLS ||
					QuantParams.QuantGeneral.TQMethodType == (int)QuantMethodType.PLUG_IN_BEERS_MULTIWL_LINEAR_REG))
				{
					//  linear regression is in the CLS format -- we just have 1 sample (really one component)
					double[,] PMatrixR = QuantParams.QuantCalibration.PArrayList[0];
					// Only the first entries of the P, T and S lists are used. P must have at
					// least NumComponents rows and exactly NumPointsPredict columns.
					double[,] TMatrixR = QuantParams.QuantCalibration.TArrayList[0];
					double[,] SMatrixR = QuantParams.QuantCalibration.SArrayList[0];
					if (NumComponents > PMatrixR.GetLength(0))
					{
						ErrorList.Add(Properties.Resources.IDS_PredComponentMismatch);
						return false;
					}
					if (NumPointsPredict != PMatrixR.GetLength(1))
					{
						ErrorList.Add(Properties.Resources.IDS_PredCLSPointMismatch);
						return false;
					}

					double[,] PredConcTemp = null;		// this will get us pretty close to the PredConc
					double[,] PredUncertainty = new double[NumComponents, 1];
					double[,] SpecCalc = null;

					// Concentrations are P times the transposed spectrum row. The reconstructed
					// spectrum SpecCalc is those concentrations, transposed, times T, which gives
					// one value per extracted point.
					retVal = MatrixTools.MtxTranspose(ExtractedPointsR, ref PredMtx);
					if (retVal)
						retVal = MatrixTools.MtxMultiply(PMatrixR, PredMtx, ref PredConcTemp);
					if (retVal)
					{
						retVal = MatrixTools.MtxTranspose(PredConcTemp, ref tmpMtx);
						if (retVal)
							retVal = MatrixTools.MtxMultiply(tmpMtx, TMatrixR, ref SpecCalc);
					}

					if (retVal)
					{	// calculate uncertainty for concentration prediction
						double CLSResiduals;
						int iCompp = 0;
						// For each component, squared differences between measured and
						// reconstructed points are summed only over regions with RegionUsed set
						// for that component. The index still advances over unused regions so it
						// stays aligned with the packed row.
						for (int repeats = 0; repeats < NumComponents; repeats++)
						{
							CLSResiduals = 0.0;
							iCompp = 0;
							for (int iRegion = 0; iRegion < NumRegions; iRegion++)
							{
								if (QuantParams.QuantRegions.RegionList[iRegion].RegionUsed[repeats] != 0)
								{
									for (int ip = 0; ip < QuantParams.QuantRegions.RegionList[iRegion].RegPointsInRegion; ip++)
									{
										double tmp = ExtractedPointsR[0, iCompp] - SpecCalc[0, iCompp];
										CLSResiduals += tmp * tmp;
										++iCompp;
									}
								}
								else
									iCompp += QuantParams.QuantRegions.RegionList[iRegion].RegPointsInRegion;
							}
							// The sum is divided by the component's degrees of freedom and scaled
							// by S[component, 0]; zero or negative degrees of freedom give zero
							// uncertainty. The uncertainty is 1.96 times the square root.
							if (QuantParams.QuantComponents.ComponentList[repeats].ComponentDegreesOfFreedom > 0)
								CLSResiduals /= (double)QuantParams.QuantComponents.ComponentList[repeats].ComponentDegreesOfFreedom;
							else
								CLSResiduals = 0.0;
							CLSResiduals = CLSResiduals * SMatrixR[repeats, 0];
							PredUncertainty[repeats, 0] = 1.96 * Math.Sqrt(CLSResiduals);
						}
					}
					if (retVal)
					{
						// Post-correction runs on concentrations and uncertainties together, then
						// both are passed through UnCorrectConcForStd with the input pathlength.
						retVal = PostCorrectionPredict(QuantParams, ref PredConcTemp, ref PredUncertainty);
						if (!retVal)
							ErrorList.Add(Properties.Resources.IDS_PredCLSCorrectError);
					}
					else
						ErrorList.Add(Properties.Resources.IDS_PredCLSApplyError);

					if (retVal)
					{
						double dTemp;
						for (int repeats = 0; repeats < NumComponents; repeats++)
						{
							UnCorrectConcForStd(QuantParams, 0, dInputPathlength, PredConcTemp[repeats, 0], out dTemp);
							PredConcTemp[repeats, 0] = dTemp;
							UnCorrectConcForStd(QuantParams, 0, dInputPathlength, PredUncertainty[repeats, 0], out dTemp);
							PredUncertainty[repeats, 0] = dTemp;
						}
					}
					if (retVal)
					{
						// ComponentAnswerPureResult keeps the value before InsightPostFactor.
						// ApplyFactor multiplies and ApplyDilutionTimesOneThousand divides, and a
						// zero factor skips either. Example: 2.0 with factor 10 becomes 20 or 0.2.
						reportFilled = DoReport;
						for (int repeats = 0; repeats < NumComponents; repeats++)
						{
							QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerXValue = double.NaN;
							QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerResult =
								PredConcTemp[repeats, 0];
							QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerPureResult =
								PredConcTemp[repeats, 0];
							QuantParams.QuantComponents.ComponentList[repeats].ComponentUncertaintyResult =
								PredUncertainty[repeats, 0];
							if (QuantParams.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.ApplyFactor)
							{
								if (QuantParams.QuantGeneral.InsightPostFactor != 0)
									QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerResult *=
										QuantParams.QuantGeneral.InsightPostFactor;
							}
							else if (QuantParams.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.ApplyDilutionTimesOneThousand)
							{
								if (QuantParams.QuantGeneral.InsightPostFactor != 0)
									QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerResult /=
										QuantParams.QuantGeneral.InsightPostFactor;
							}
							// No residual spectrum is attached for concentration predictions.
							QuantParams.QuantComponents.ComponentList[repeats].ComponentResidualDV = null;
						}
					}
				}
				else if (!DoAtmosResidual && QuantParams.QuantGeneral.TQMethodType == (int)QuantMethodType.PLUG_IN_PLS)
				{
					// When centering or scaling data exist, their column count must match the
					// extracted point count before any component is processed.
					if (QuantParams.QuantGeneral.CenterData > 0 && QuantParams.QuantCalibration.XAve != null)
					{
						if (NumPointsPredict != QuantParams.QuantCalibration.XAve.GetLength(1))
						{
							ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
							return false;
						}
					}
					if (QuantParams.QuantGeneral.ScaleData > 0 && QuantParams.QuantCalibration.XVar != null)
					{
						if (NumPointsPredict != QuantParams.QuantCalibration.XVar.GetLength(1))
						{
							ErrorList.Add(Properties.Resources.IDS_PredPLSVarianceScaling);
							return false;
						}
					}

					double[,] PredConc = new double[NumComponents, 1];
					double[,] PredUncert = new double[NumComponents, 1];
					double[,] XAverage = null;
					double[,] XVariance = null;
					double[,] PArray;
					double[,] SArray;
					double[,] BArray;
					// Each component gets its own prediction. Centering and scaling use the
					// component's row of XAve or XVar, or row 0 when those arrays have fewer rows
					// than components.
					for (int iComp = 0; iComp < NumComponents; iComp++)
					{
						if (QuantParams.QuantGeneral.CenterData > 0 && QuantParams.QuantCalibration.XAve != null)
						{
							if (iComp == 0)
								Dump2DArray(QuantParams.QuantCalibration.XAve, "qPro8Comp1Average");
							if (iComp < QuantParams.QuantCalibration.XAve.GetLength(0))
							{
								if (!MatrixTools.MtxExtractRow(QuantParams.QuantCalibration.XAve, iComp, ref XAverage))
								{
									ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
									return false;
								}
							}
							else
								if (!MatrixTools.MtxExtractRow(QuantParams.QuantCalibration.XAve, 0, ref XAverage))
							{
								ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
								return false;
							}
							// Centering subtracts the average row. Without centering the row is
							// copied unchanged, so PredMtx2 always holds this component's input.
							if (!MatrixTools.MtxAdd(ExtractedPointsR, 1.0, XAverage, -1.0, ref PredMtx2))
							{
								ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
								return false;
							}
						}
						else
							if (!MatrixTools.MtxClone(ExtractedPointsR, ref PredMtx2))
						{
							ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
							return false;
						}
						if (QuantParams.QuantGeneral.ScaleData > 0 && QuantParams.QuantCalibration.XVar != null)
						{
							if (iComp == 0)
								Dump2DArray(QuantParams.QuantCalibration.XVar, "qPro9Comp1Variance");
							if (iComp < QuantParams.QuantCalibration.XVar.GetLength(0))
							{
								if (!MatrixTools.MtxExtractRow(QuantParams.QuantCalibration.XVar, iComp, ref XVariance))
								{
									ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
									return false;
								}
							}
							else
								if (!MatrixTools.MtxExtractRow(QuantParams.QuantCalibration.XVar, 0, ref XVariance))
							{
								ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
								return false;
							}
							// Scaling divides element by element by the variance row; without
							// scaling PredMtx3 is a copy of PredMtx2.
							if (!MatrixTools.MtxElementDivide(PredMtx2, XVariance, ref PredMtx3))
							{
								ErrorList.Add(Properties.Resources.IDS_PredPLSVarianceScaling);
								return false;
							}
						}
						else
							if (!MatrixTools.MtxClone(PredMtx2, ref PredMtx3))
						{
							ErrorList.Add(Properties.Resources.IDS_PredPLSVarianceScaling);
							return false;
						}

						// NumFactors comes from UsedFactors for this component; P, S and B are
						// taken from this component's entries of the calibration lists.
						int NumFactors = QuantParams.QuantCalibration.UsedFactors[iComp];
						PArray = QuantParams.QuantCalibration.PArrayList[iComp];
						SArray = QuantParams.QuantCalibration.SArrayList[iComp];
						BArray = QuantParams.QuantCalibration.BArrayList[iComp];

						if (iComp == 0)
						{
							if (PArray != null)
								Dump2DArray(PArray, "qPro10PArray");
							if (SArray != null)
								Dump2DArray(SArray, "qPro11SArray");
							if (BArray != null)
								Dump2DArray(BArray, "qPro12BArray");
						}

						// PredMtx5 starts as the prepared row and is deflated factor by factor, so
						// after the loop it holds the spectral residual used for the uncertainty.
						MatrixTools.MtxClone(PredMtx3, ref PredMtx5);
						PredConc[iComp, 0] = 0.0;
						double locAnswer = 0.0;
						// For each factor the score t is PredMtx5 times column f of P. The answer
						// gains a cubic in t with coefficients S[f, 0] to S[f, 3], so S rows need
						// at least four columns. Example: S row [0.1, 2, 0, 0] and t 0.5 add 0.1 +
						// 2 x 0.5 = 1.1.
						for (int ifact = 0; retVal && ifact < NumFactors; ifact++)
						{
							retVal = MatrixTools.MtxExtractRow(SArray, ifact, ref PredMtx8);
							double[,] PArrayTemp = null;
							if (retVal)
								retVal = MatrixTools.MtxExtractColumn(PArray, ifact, ref PArrayTemp);
							double[,] BArrayTemp = null;
							if (retVal)
								MatrixTools.MtxExtractRow(BArray, ifact, ref BArrayTemp);
							double[,] PredMtx9 = null;
							if (retVal)
							{
								retVal = MatrixTools.MtxMultiply(PredMtx5, PArrayTemp, ref PredMtx9);
								if (retVal)
								{
									// polynomial handling
									double yearn = PredMtx8[0, 0];
									double smults = 1.0;
									for (int ikj = 1; ikj < 4; ikj++)
									{
										smults *= PredMtx9[0, 0];
										yearn += (smults * PredMtx8[0, ikj]);
									}
									locAnswer += yearn;
								}
							}
							// Deflation subtracts t times row f of B from PredMtx5 before the next
							// factor's score is taken.
							if (retVal)
								MatrixTools.MtxAddScaledMatrixInPlace(PredMtx5, BArrayTemp, -PredMtx9[0, 0]);
						}
						if (retVal)
						{
							// The summed answer is scaled by YVar and shifted by YAve for this
							// component when those arrays exist.
							PredConc[iComp, 0] = locAnswer;
							if (QuantParams.QuantCalibration.YVar != null)
								PredConc[iComp, 0] *= QuantParams.QuantCalibration.YVar[0, iComp];
							if (QuantParams.QuantCalibration.YAve != null)
								PredConc[iComp, 0] += QuantParams.QuantCalibration.YAve[0, iComp];
							double[,] PArrayTemp2 = null;
							if (retVal)
								retVal = MatrixTools.MtxExtractColumn(PArray, 0, ref PArrayTemp2);
							if (retVal)
							{
								// Residual variance uses only points where the first P column is
								// non-zero. It is divided by count minus factors minus 1 when that
								// is positive. Example: 50 such points and 5 factors divide by 44.
								double ResVar = 0.0;
								int iCntt = 0;
								for (int iiii = 0; iiii < NumPointsPredict; iiii++)
								{
									if (PArrayTemp2[iiii, 0] != 0.0)
									{
										++iCntt;
										ResVar += (PredMtx5[0, iiii] * PredMtx5[0, iiii]);
									}
								}
								if ((iCntt - NumFactors - 1) > 0)
									ResVar /= ((double)iCntt - ((double)NumFactors) - 1.0);
								double predvar;
								// The uncertainty is the square root of YResidualVariance over
								// YValidations, plus the residual variance times YResidualVariance
								// over XResidualVariance when the latter is positive. If either
								// residual-variance array is null, it stays 0.
								if (QuantParams.QuantCalibration.XResidualVariance != null &&
									QuantParams.QuantCalibration.YResidualVariance != null)
								{
									predvar = QuantParams.QuantCalibration.YResidualVariance[0, iComp] /
										QuantParams.QuantCalibration.YValidations;
									if (QuantParams.QuantCalibration.XResidualVariance[0, iComp] > 0.0)
										predvar += ResVar * (QuantParams.QuantCalibration.
											YResidualVariance[0, iComp] /
											QuantParams.QuantCalibration.XResidualVariance[0, iComp]);
									PredUncert[iComp, 0] = Math.Sqrt(predvar);
								}
							}
						}
					}
					if (retVal)
					{
						// As in the CLS branch, PLS results go through post-correction and then
						// pathlength uncorrection for both the answer and the uncertainty.
						Dump2DArray(PredConc, "qPro13CalcConc");
						retVal = PostCorrectionPredict(QuantParams, ref PredConc, ref PredUncert);
						if (!retVal)
							ErrorList.Add(Properties.Resources.IDS_PredPLSCorrectError);
					}
					else
						ErrorList.Add(Properties.Resources.IDS_PredPLSApplyError);

					if (retVal)
					{
						Dump2DArray(PredConc, "qPro14PostCorrectConc");
						double dTemp;
						for (int repeats = 0; repeats < NumComponents; repeats++)
						{
							UnCorrectConcForStd(QuantParams, 0, dInputPathlength, PredConc[repeats, 0], out dTemp);
							PredConc[repeats, 0] = dTemp;
							UnCorrectConcForStd(QuantParams, 0, dInputPathlength, PredUncert[repeats, 0], out dTemp);
							PredUncert[repeats, 0] = dTemp;
						}
						Dump2DArray(PredConc, "qPro15PathlengthCorrectConc");
					}
					if (retVal)
					{
						reportFilled = DoReport;
						for (int repeats = 0; repeats < NumComponents; repeats++)
						{
							QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerXValue = double.NaN;
							QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerResult =
								PredConc[repeats, 0];
							QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerPureResult =
								PredConc[repeats, 0];
							QuantParams.QuantComponents.ComponentList[repeats].ComponentUncertaintyResult =
								PredUncert[repeats, 0];
							if (QuantParams.QuantGeneral.InsightPostCorrect ==
								PostCorrectionTypes.ApplyFactor)
							{
								if (QuantParams.QuantGeneral.InsightPostFactor != 0)
									QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerResult
										*= QuantParams.QuantGeneral.InsightPostFactor;
							}
							else if (QuantParams.QuantGeneral.InsightPostCorrect ==
								PostCorrectionTypes.ApplyDilutionTimesOneThousand)
							{
								if (QuantParams.QuantGeneral.InsightPostFactor != 0)
									QuantParams.QuantComponents.ComponentList[repeats].ComponentAnswerResult
										/= QuantParams.QuantGeneral.InsightPostFactor;
							}
							QuantParams.QuantComponents.ComponentList[repeats].ComponentResidualDV = null;
						}
					}
				}
				else if (!DoAtmosResidual &&
					QuantParams.QuantGeneral.TQMethodType == (int)QuantMethodType.PLUG_IN_SIMILARITY_MATCHING)
				{
					// Similarity matching uses only the first P entry, which must have one row per
					// extracted point.
					double SimilarityAnswer = 0.0;
					double[,] PArrayTemp2 = QuantParams.QuantCalibration.PArrayList[0];
					if (NumPointsPredict != PArrayTemp2.GetLength(0))
					{
						ErrorList.Add(Properties.Resources.IDS_PredSimilarityMatch1);
						return false;
					}

					double[,] XMatch = null;
					double[,] LibMatch = null;
					double[,] LibMatch2 = null;
					// The row is projected onto P's columns (x P), then rebuilt as P times that
					// projection and transposed back into a 1 x points row in tmpMtx.
					retVal = MatrixTools.MtxMultiply(ExtractedPointsR, PArrayTemp2, ref XMatch);
					if (retVal)
					{
						retVal = MatrixTools.MtxTranspose(XMatch, ref LibMatch);
						if (retVal)
							retVal = MatrixTools.MtxMultiply(PArrayTemp2, LibMatch, ref LibMatch2);
						if (retVal)
							retVal = MatrixTools.MtxTranspose(LibMatch2, ref tmpMtx);
					}
					if (retVal)
					{
						// Both sums run only over points where P's first column is non-zero.
						// locXNorm is the squared norm of the input; locLibNorm is the squared
						// distance to the reconstruction.
						double locXNorm = 0.0;
						double locLibNorm = 0.0;
						for (int ilp = 0; ilp < NumPointsPredict; ilp++)
						{
							if (PArrayTemp2[ilp, 0] != 0.0)
							{
								locXNorm += ExtractedPointsR[0, ilp] * ExtractedPointsR[0, ilp];
								locLibNorm += ((ExtractedPointsR[0, ilp] - tmpMtx[0, ilp]) *
									(ExtractedPointsR[0, ilp] - tmpMtx[0, ilp]));
							}
						}
						// A zero-energy input scores 0 rather than dividing by zero.
						if (locXNorm <= 0.0)
							SimilarityAnswer = 0.0;
						else
						{
							locLibNorm = ((locXNorm - locLibNorm) / locXNorm);
							// r is the fraction of input energy explained by the reconstruction,
							// and the score is 100 x (r + r^21) / 2. Example: r = 1 gives 100; r =
							// 0.5 gives about 25.00002.
							SimilarityAnswer = 100.0 * (locLibNorm + Math.Pow(locLibNorm, 21.0)) / 2.0;
						}
					}
					if (retVal)
					{
						reportFilled = DoReport;
						// StraightPearson reports the complement, 100 minus the score.
						if (QuantParams.QuantGeneral.MatchSimilarityAlgorithm ==
							(int)MatchSimilarityAlgorithms.StraightPearson)
							SimilarityAnswer = 100.0 - SimilarityAnswer;
						
						// fill in output structure
						QuantParams.QuantComponents.ComponentList[0].ComponentAnswerXValue = double.NaN;
						// Only component 0 receives the score, with zero uncertainty and no
						// residual spectrum.
						QuantParams.QuantComponents.ComponentList[0].ComponentAnswerResult =
							SimilarityAnswer;
						QuantParams.QuantComponents.ComponentList[0].ComponentAnswerPureResult =
							SimilarityAnswer;
						QuantParams.QuantComponents.ComponentList[0].ComponentUncertaintyResult =
							0.0;
						QuantParams.QuantComponents.ComponentList[0].ComponentResidualDV = null;
					}
					else
						ErrorList.Add(Properties.Resources.IDS_PredSimilarityMatch2);
				}
				// Atmos residual work
				else if (DoAtmosResidual && QuantParams.QuantGeneral.TQMethodType ==
					(int)QuantMethodType.PLUG_IN_PCA && QuantParams.QuantGeneral.DoAtmosResidual)
				{
					// The residual branch runs only when the caller asks for it, the method type
					// is PCA and the method's own DoAtmosResidual flag is set. Otherwise no result
					// is written and retVal stays as extraction left it.
					retVal = true;
					double[,] PArrayTemp2 = QuantParams.QuantCalibration.PArrayList[0];
					double[,] PctSpecInLoading = QuantParams.QuantCalibration.PctSpecInLoading;

					// Unlike PLS, the whole XAve and XVar arrays are applied to the row, not a
					// per-component row.
					if (QuantParams.QuantGeneral.CenterData > 0 && QuantParams.QuantCalibration.XAve != null)
					{
						if (!MatrixTools.MtxAdd(ExtractedPointsR, 1.0, QuantParams.QuantCalibration.XAve, -1.0, ref PcaMtx))
						{
							ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
							return false;
						}
					}
					else
						if (!MatrixTools.MtxClone(ExtractedPointsR, ref PcaMtx))
					{
						ErrorList.Add(Properties.Resources.IDS_PredPLSMeanCentering);
						return false;
					}
					if (QuantParams.QuantGeneral.ScaleData > 0 && QuantParams.QuantCalibration.XVar != null)
					{
						if (!MatrixTools.MtxElementDivide(PcaMtx, QuantParams.QuantCalibration.XVar, ref PcaMtxAlt))
						{
							ErrorList.Add(Properties.Resources.IDS_PredPLSVarianceScaling);
							return false;
						}
					}
					else
						if (!MatrixTools.MtxClone(PcaMtx, ref PcaMtxAlt))
					{
						ErrorList.Add(Properties.Resources.IDS_PredPLSVarianceScaling);
						return false;
					}

					// The factor count starts at P's column count and is capped at the larger of
					// MaximumFactors[0] and UsedFactors[0] when both arrays exist. Example: 12
					// columns, maximum 8 and used 10 give 10.
					int NumFactors = PArrayTemp2.GetLength(1);
					if (QuantParams.QuantCalibration.MaximumFactors != null &&
						QuantParams.QuantCalibration.UsedFactors != null)
					{
						int MaxFactor = QuantParams.QuantCalibration.MaximumFactors[0];
						if (QuantParams.QuantCalibration.UsedFactors[0] > MaxFactor)
							MaxFactor = QuantParams.QuantCalibration.UsedFactors[0];
						if (MaxFactor < NumFactors)
							NumFactors = MaxFactor;
					}
					double[,] PArrayX = null;
					MatrixTools.MtxClone(PArrayTemp2, ref PArrayX);
					int FirstOutsiderIndex = 0;
					double tmpInv;
					double[,] LoadMatrix = null;
					if (retVal)
					{
						// With intensity weighting, the row and the first NumFactors columns of a
						// copy of P are multiplied point by point by the square root of the
						// absolute weight.
						if (QuantParams.QuantCalibration.PCRWgtIntensity > 0 &&
							QuantParams.QuantCalibration.PCRWgtArray != null)
						{
							MatrixTools.MtxClone(PcaMtxAlt, ref tmpMtx);
							for (int iCompp = 0; iCompp < NumPointsPredict; iCompp++)
							{
								double extractVal = QuantParams.QuantCalibration.PCRWgtArray[0, iCompp];
								if (extractVal < 0.0)
									extractVal = -extractVal;
								extractVal = Math.Sqrt(extractVal);
								tmpMtx[0, iCompp] *= extractVal;

								for (int iNF = 0; iNF < NumFactors; iNF++)
									PArrayX[iCompp, iNF] *= extractVal;
							}
							// Weighted loadings are orthonormalized column by column, each against
							// earlier columns from FirstOutsiderIndex on only. A column with zero
							// norm is left unscaled.
							for (int iNF = 0; iNF < NumFactors; iNF++)
							{
								for (int iNF2 = FirstOutsiderIndex; iNF2 < iNF; iNF2++)
								{
									tmpInv = 0.0;
									for (int iComp2 = 0; iComp2 < NumPointsPredict; iComp2++)
										tmpInv += PArrayX[iComp2, iNF] * PArrayX[iComp2, iNF2];
									for (int iComp = 0; iComp < NumPointsPredict; iComp++)
										PArrayX[iComp, iNF] -= (tmpInv * PArrayX[iComp, iNF2]);
								}
								tmpInv = 0.0;
								for (int iComp = 0; iComp < NumPointsPredict; iComp++)
									tmpInv += PArrayX[iComp, iNF] * PArrayX[iComp, iNF];
								if (tmpInv == 0.0)
									tmpInv = 1.0;
								else
									tmpInv = Math.Sqrt(tmpInv);
								for (int iComp2 = 0; iComp2 < NumPointsPredict; iComp2++)
									PArrayX[iComp2, iNF] /= tmpInv;
								// FirstOutsiderIndex moves to the next column when the next gap in
								// PctSpecInLoading is more than twice the previous gap. Example:
								// 10, 20, 50 at factor 0 give gaps 30 and 10, so later columns are
								// not orthogonalized against column 0. PctSpecInLoading needs at
								// least NumFactors + 1 columns.
								if (iNF < (NumFactors - 1))
								{
									double delta1 = PctSpecInLoading[0, iNF + 2] - PctSpecInLoading[0, iNF + 1];
									double delta2 = PctSpecInLoading[0, iNF + 1] - PctSpecInLoading[0, iNF];
									if (delta1 > (2.0 * delta2))
										FirstOutsiderIndex = iNF + 1;
								}
							}
							
							// calculate Load matrix - this will be used to calculate atmos P matrix
							retVal = MatrixTools.MtxMultiply(tmpMtx, PArrayX, ref LoadMatrix);
							// After the weighted scores are formed, the loadings are divided by
							// the square root of the absolute weights, with zero weights treated
							// as 1.
							for (int iCompp = 0; iCompp < NumPointsPredict; iCompp++)
							{
								double extractVal = QuantParams.QuantCalibration.PCRWgtArray[0, iCompp];
								if (extractVal == 0)
									extractVal = 1;
								if (extractVal < 0)
									extractVal = -extractVal;
								extractVal = Math.Sqrt(extractVal);
								for (int iNF = 0; iNF < NumFactors; iNF++)
									PArrayX[iCompp, iNF] /= extractVal;
							}
						}
						else // classic PCR/Maximum spectral variance MCR approach to calculate gramsian to P-Matrix
							retVal = MatrixTools.MtxMultiply(PcaMtxAlt, PArrayTemp2, ref LoadMatrix);
					}

					int MinUsedFactors = 0;
					int MaxUsedFactors = 0;
					if (retVal)
					{
						MinUsedFactors = QuantParams.QuantCalibration.UsedFactors[0];
						MaxUsedFactors = MinUsedFactors;
						for (int iCompp = 1; iCompp < NumComponents; iCompp++)
						{
							if (QuantParams.QuantCalibration.UsedFactors[iCompp] < MinUsedFactors)
								MinUsedFactors = QuantParams.QuantCalibration.UsedFactors[iCompp];
							if (QuantParams.QuantCalibration.UsedFactors[iCompp] > MaxUsedFactors)
								MaxUsedFactors = QuantParams.QuantCalibration.UsedFactors[iCompp];
						}
					}
					if (retVal && QuantParams.QuantGeneral.DoAtmosResidual)
					{
						// Kstar is the loadings times the transposed scores, giving the modelled
						// spectrum. SubKstar is the prepared row minus it, and Rcal multiplies
						// back by XVar when scaling was applied.
						retVal = MatrixTools.MtxTranspose(LoadMatrix, ref Columns);
						if (QuantParams.QuantCalibration.PCRWgtIntensity > 0)
							retVal = MatrixTools.MtxMultiply(PArrayX, Columns, ref Kstar);
						else
							retVal = MatrixTools.MtxMultiply(PArrayTemp2, Columns, ref Kstar);
						if (retVal)
						{
							retVal = MatrixTools.MtxTranspose(Kstar, ref tmpMtx18);
							if (retVal)
								retVal = MatrixTools.MtxAdd(PcaMtxAlt, 1.0, tmpMtx18, -1.0, ref SubKstar);
							else
							{
								string sMethodError = String.Format(Properties.Resources.IDS_MethodTypeNotSupported, 31);
								ErrorList.Add(sMethodError);
								return retVal;
							}
							if (retVal)
							{
								if (QuantParams.QuantGeneral.ScaleData > 0 &&
									QuantParams.QuantCalibration.XVar != null)
									retVal = MatrixTools.MtxElementMultiply(SubKstar, QuantParams.QuantCalibration.XVar, ref Rcal);
								else
									retVal = MatrixTools.MtxClone(SubKstar, ref Rcal);
							}
							else
							{
								string sMethodError = String.Format(Properties.Resources.IDS_MethodTypeNotSupported, 31);
								ErrorList.Add(sMethodError);
								return retVal;
							}
							if (retVal)
							{
								FirstOutsiderIndex = 0;
								// Per region, weighted absolute sums of the residual and of the
								// extracted data are compared. When the data sum is the smaller
								// one, the region's residual is replaced by the extracted points.
								// Example: data sum 3 against residual sum 4 keeps the data.
								for (int ilp = 0; ilp < NumRegions; ilp++)
								{
									double locIntSumCalced = 0.0;
									double locIntSumExtracted = 0.0;
									double divvy;
									double dpower;
									int numer = FirstOutsiderIndex + NumPointsArray[ilp];
									for (int repeatss = FirstOutsiderIndex; repeatss < numer; repeatss++)
									{
										if (QuantParams.QuantCalibration.PCRWgtIntensity > 0 &&
											QuantParams.QuantCalibration.PCRWgtArray != null)
										{
											divvy = QuantParams.QuantCalibration.PCRWgtArray[0, repeatss];
											if (divvy == 0.0)
												divvy = 1.0;
											if (divvy < 0.0)
												divvy = -divvy;
											divvy = Math.Sqrt(divvy);
										}
										else
											divvy = 1.0;
										dpower = Rcal[0, repeatss];
										if (dpower < 0.0)
											dpower = -dpower;
										locIntSumCalced += (dpower * divvy);
										dpower = ExtractedPointsR[0, repeatss];
										if (dpower < 0.0)
											dpower = -dpower;
										locIntSumExtracted += (dpower * divvy);
									}
									if (retVal && (locIntSumExtracted < locIntSumCalced || locIntSumExtracted < -11.0))
									{
										for (int iLps = FirstOutsiderIndex; iLps < numer; iLps++)
											Rcal[0, iLps] = ExtractedPointsR[0, iLps];
									}
									FirstOutsiderIndex = numer;
								}
								
								// flip PCArescale here
								FirstOutsiderIndex = 0;
								// Each region's segment is reversed in place, undoing the reversal
								// made during extraction. Example: 5 points swap 0 with 4 and 1
								// with 3; 4 points swap 0 with 3 and 1 with 2.
								for (int ilp = 0; ilp < NumRegions; ilp++)
								{
									int interimer = FirstOutsiderIndex + NumPointsArray[ilp];
									int numsofar = (interimer + FirstOutsiderIndex - 1) / 2;
									double holder;
									for (int repeats = FirstOutsiderIndex; repeats <= numsofar; repeats++)
									{
										holder = Rcal[0, repeats];
										Rcal[0, repeats] = (Rcal[0, (interimer - (repeats - FirstOutsiderIndex + 1))]);
										Rcal[0, (interimer - (repeats - FirstOutsiderIndex + 1))] = holder;
									}
									FirstOutsiderIndex = interimer;
								}
								
								// This then is adding the PcaRAdd in from iLinXpoints
								if (QuantParams.QuantCalibration.PCRFirstYs != null)
								{
									// With PCRFirstYs, each region is rebuilt: its first value is
									// set from column 1, values are summed cumulatively, then a
									// linear ramp makes the last value equal column 2. Example:
									// [1, 3, 6] with target 9 gives slope 1.5 and [1, 4.5, 9].
									FirstOutsiderIndex = 0;
									for (int ilp = 0; ilp < NumRegions; ilp++)
									{
										int interimer = FirstOutsiderIndex + NumPointsArray[ilp];
										Rcal[0, FirstOutsiderIndex] = QuantParams.QuantCalibration.PCRFirstYs[ilp, 1];
										double slopArray;
										for (int repeats = FirstOutsiderIndex + 1; repeats < interimer; repeats++)
											Rcal[0, repeats] += Rcal[0, repeats - 1];
										slopArray = (QuantParams.QuantCalibration.PCRFirstYs[ilp, 2] - Rcal[0,
											(interimer - 1)]) / ((interimer - 1) - FirstOutsiderIndex);
										for (int repeats = FirstOutsiderIndex + 1; repeats < interimer; repeats++)
											Rcal[0, repeats] += slopArray * (repeats - FirstOutsiderIndex);
										FirstOutsiderIndex = interimer;
									}
								} // next ilp
								// The array obtained from OriginalWorkingSpectrum starts at
								// PCRYzero and is replaced by its running sum, so every point
								// holds the total of the values up to it.
								retVal = DataVectorOperations.VectorTools.GetPointers(OriginalWorkingSpectrum, ref XArray);
								int iDataSize = XArray.Length;
								XArray[0] = QuantParams.QuantCalibration.PCRYzero;
								double pointer;
								for (int repeatss = 1; repeatss < iDataSize; repeatss++)
								{
									pointer = XArray[repeatss];
									XArray[repeatss] = XArray[repeatss - 1] + pointer;
								}
								
								FirstOutsiderIndex = 0;
								for (int ilp = 0; ilp < NumRegions; ilp++)
								{
									int interimer = FirstOutsiderIndex + NumPointsArray[ilp];
									// Each region's rebuilt values are copied into that array
									// starting at the index in column 5 of PCRFirstYs, so
									// PCRFirstYs needs at least six columns.
									int iInsert = (int)QuantParams.QuantCalibration.PCRFirstYs[ilp, 5];
									for (int repeatss = FirstOutsiderIndex; repeatss < interimer; repeatss++)
									{
										XArray[iInsert] = Rcal[0, repeatss];
										++iInsert;
									}
									FirstOutsiderIndex = interimer;
								}
							}
							else
							{
								string sMethodErr = String.Format(Properties.Resources.IDS_MethodTypeNotSupported, 31);
								ErrorList.Add(sMethodErr);
								return retVal;
							}
						}
					}
					if (retVal)
					{
						// Component 0 carries no numeric answer here; its result is the residual
						// spectrum, optionally truncated to the input's X range and converted back
						// to the input's Y axis type.
						QuantParams.QuantComponents.ComponentList[0].ComponentAnswerXValue = double.NaN;
						QuantParams.QuantComponents.ComponentList[0].ComponentAnswerResult = 0.0;
						QuantParams.QuantComponents.ComponentList[0].ComponentAnswerPureResult = 0.0;
						QuantParams.QuantComponents.ComponentList[0].ComponentUncertaintyResult = 0.0;
						if (!dAtmosStart.Equals(dAtmosEnd))
							VectorOperations.Truncate(OriginalWorkingSpectrum, dAtmosStart, dAtmosEnd);
						VectorConversions.Convert(OriginalWorkingSpectrum, SpectrumAxisType);
						QuantParams.QuantComponents.ComponentList[0].ComponentResidualDV = OriginalWorkingSpectrum;
					}
					else
					{
						string sMethodErr = String.Format(Properties.Resources.IDS_MethodTypeNotSupported, 31);
						ErrorList.Add(sMethodErr);
						return retVal;
					}
				} // end if
			}

			// this isn't really methodology specific
			else
			{
				// Without a spectrum, all component, measurement and composite answers are zeroed.
				// totalRetVal is cleared so the composite step below is skipped.
				for (int iComp = 0; iComp < NumComponents; iComp++)
				{
					QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerXValue = double.NaN;
					QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerResult = 0.0;
					QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerUncorrected = 0.0;
					QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerPureResult = 0.0;
					QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerNanType = 0;
					QuantParams.QuantComponents.ComponentList[iComp].ComponentResidualDV = null;
				}

				for (int ip = 0; ip < NumMeasurements; ip++)
					QuantParams.QuantMeasurements.MeasurementList[ip].MeasAnswerResult = 0.0;

				totalRetVal = false;
				for (int ipp = 0; ipp < NumComposites; ipp++)
					QuantParams.QuantComposites.CompositeList[ipp].CompositeAnswerResult = 0.0;
				reportFilled = DoReport;
			}
			
			// now we can do some things for most runs
			//  see if we need to mark answers as error answers
			if (!DoAtmosResidual)
			{
				// common stuff across methodology
				for (int iComp = 0; iComp < NumComponents; iComp++)
				{
					// Only ComponentAnswerResult is changed by the report-type rules;
					// ComponentAnswerPureResult keeps the unclamped value. tempAnswer carries any
					// earlier clamp into the next check.
					double tempAnswer = QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerResult;
					// Both concentration report types clamp negative answers to zero.
					if (QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
						(int)ResultReportTypes.ConcentrationGreaterZero ||
						QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
						(int)ResultReportTypes.ConcentrationLessOrEqZero)
					{
						if (tempAnswer < 0.0)
						{
							tempAnswer = 0.0;
							QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerResult =
								tempAnswer;
						}
					}
					double tempUncertainty = QuantParams.QuantComponents.ComponentList[iComp].ComponentUncertaintyResult;
					// The ratio and detection-limit rules apply only to a non-negative, non-NaN
					// uncertainty. In the ratio rule, answers below one uncertainty are zeroed.
					if (tempUncertainty >= 0.0 && !double.IsNaN(tempUncertainty))
					{
						if (QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
							(int)ResultReportTypes.ConcentrationToUncertaintyRatioGreaterOne ||
							QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
							(int)ResultReportTypes.ConcentrationToUncertaintyRatioLessOrEqOne)
						{
							if (tempAnswer < tempUncertainty)
							{
								tempAnswer = 0.0;
								QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerResult =
									tempAnswer;
							}
						}
						else if (
							QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
							(int)ResultReportTypes.LessThanDetectionLimit ||
							QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
							(int)ResultReportTypes.GreaterOrEqDetectionLimit ||
							QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
							(int)ResultReportTypes.UndefinedDetectionLimit ||
							QuantParams.QuantComponents.ComponentList[iComp].ComponentReportType ==
							(int)ResultReportTypes.UcligDetectionLimit)
						{
							// The detection multiplier falls back to the general factor below 0.1
							// and becomes 2.5 outside 0.25 to 200. BEERS_MULTIPOINT_PLS always
							// uses 1.5. Example: uncertainty 0.4 with 2.5 zeroes answers below
							// 1.0.
							double DetectMultiplier;
							DetectMultiplier = QuantParams.QuantComponents.ComponentList[iComp].ComponentDetectionLevelMult;
							if (DetectMultiplier < 0.1)
								DetectMultiplier = QuantParams.QuantGeneral.DetectionMultFactor;
							if (DetectMultiplier < 0.25 || DetectMultiplier > 200.0)
								DetectMultiplier = 2.5;
							if (QuantParams.QuantGeneral.TQMethodType ==
								(int)QuantMethodType.PLUG_IN_BEERS_MULTIPOINT_PLS)
								DetectMultiplier = 1.5;
							if (tempAnswer < (DetectMultiplier * tempUncertainty))
							{
								tempAnswer = 0.0;
								QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerResult =
									tempAnswer;
							}
						}
					}
				}

				// calculate compositing
				IResultContext OurContext = new CommandContext();
				// Composite equations can refer to component results, their uncertainties,
				// measurement results and earlier composites, all by name.
				EvaluateEquation OurEQ = new EvaluateEquation();
				object OurResult = null;
				if (totalRetVal && NumComposites > 0 && OurEQ != null)
				{
					OurEQ.SetSpectrumDataVector(WorkingSpectrum);
					if (NumComponents > 0)
					{
						// With duplicate component names, the first component's value is kept.
						// Uncertainty keys are the component name followed by "Uncertainty".
						Dictionary<string, double> pCompData = new Dictionary<string, double>();
						for (int iComp = 0; iComp < NumComponents; iComp++)
						{
							string ComponentName = QuantParams.QuantComponents.ComponentList[iComp].ComponentName;
							double ComponentResult = QuantParams.QuantComponents.ComponentList[iComp].ComponentAnswerResult;
							if(!pCompData.ContainsKey(ComponentName))
								pCompData.Add(ComponentName, ComponentResult);
						}
						OurEQ.SetComponentResultDictionary(pCompData);
						Dictionary<string, double> pUncertData = new Dictionary<string, double>();
						for (int iComp = 0; iComp < NumComponents; iComp++)
						{
							string ComponentName = QuantParams.QuantComponents.ComponentList[iComp].ComponentName;
							ComponentName += "Uncertainty";
							double ComponentResult = QuantParams.QuantComponents.ComponentList[iComp].ComponentUncertaintyResult;
							if(!pUncertData.ContainsKey(ComponentName))
								pUncertData.Add(ComponentName, ComponentResult);
						}
						OurEQ.SetUncertaintyResultDictionary(pUncertData);
					}
					if (NumMeasurements > 0)
					{
						Dictionary<string, double> pMeasData = new Dictionary<string, double>();
						for (int iMeas = 0; iMeas < NumMeasurements; iMeas++)
						{
							string MeasName = QuantParams.QuantMeasurements.MeasurementList[iMeas].MeasName;
							double MeasResult = QuantParams.QuantMeasurements.MeasurementList[iMeas].MeasAnswerResult;
							if(!pMeasData.ContainsKey(MeasName))
								pMeasData.Add(MeasName, MeasResult);
						}
						OurEQ.SetMeasurementResultDictionary(pMeasData);
					}
					// Composites are evaluated in list order, and the dictionary is updated after
					// each one, so an equation can use only composites listed before it.
					Dictionary<string, double> pCompositeData = new Dictionary<string, double>();
					for (int iComposite = 0; iComposite < NumComposites; iComposite++)
					{
						QuantParams.QuantComposites.CompositeList[iComposite].CompositeAnswerResult = 0.0;
						string sEquation = QuantParams.QuantComposites.CompositeList[iComposite].CompositeEquation;
						// Empty equations keep the zero result and are not added to the composite
						// dictionary.
						if (sEquation.Length > 0)
						{
							string sPreParsed = PreParseEquation(QuantParams, sEquation);
							if (OurEQ != null)
							{
								try
								{
									double dTempResult = 0.0;
									OurEQ.Evaluate(OurContext, sPreParsed, ref OurResult);
									// A double result sets the uncertainty to -1; an int result
									// leaves the uncertainty as it was; a bool result becomes 0 or
									// 1.
									if (OurResult is double)
									{
										dTempResult = (double)OurResult;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerResult = dTempResult;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerString = "";
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeUncertaintyResult = -1.0;
									}
									else if (OurResult is int)
									{
										dTempResult = (int)OurResult;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerResult = dTempResult;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerString = "";
									}
									else if (OurResult is bool)
									{
										if ((bool)OurResult == false)
											dTempResult = 0.0;
										else
											dTempResult = 1.0;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerResult = dTempResult;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerString = "";
									}
									else
									{
										// Any other result type stores this fixed value with the
										// result cast to a string, which is null when the result
										// is not a string.
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerResult = -7049325.0;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeAnswerString = OurResult as string;
										QuantParams.QuantComposites.CompositeList[iComposite].
											CompositeUncertaintyResult = -1.0;
									}
								}
								catch
								{
									// A throwing evaluation adds an error with the composite's
									// index, and its zero result is still entered into the
									// dictionary.
									ErrorList.Add(String.Format(Properties.Resources.IDS_PredComposite1, iComposite));
								}
								string CompositionName = QuantParams.QuantComposites.CompositeList[iComposite].CompositeName;
								double CompositeResult = QuantParams.QuantComposites.CompositeList[iComposite].CompositeAnswerResult;
								if(!pCompositeData.ContainsKey(CompositionName))
									pCompositeData.Add(CompositionName, CompositeResult);
								OurEQ.SetCompositeResultDictionary(pCompositeData);
							}
						}
					}
				}
				// The answer list is cleared on every non-residual run and refilled only when a
				// report is due.
				QuantParams.QuantGeneral.AnswerList.Clear();

				// save report information
				if (reportFilled)
				{
					// Method types other than the five listed get an empty processing type name.
					string ProcessingType = "";
					if (QuantParams.QuantGeneral.TQMethodType ==
						(int)QuantMethodType.PLUG_IN_BEERS_MULTIWL_LINEAR_REG)
						ProcessingType = Properties.Resources.IDS_TQBeersLaw;
					else if (QuantParams.QuantGeneral.TQMethodType ==
						(int)QuantMethodType.PLUG_IN_BEERS_MULTIPOINT_PLS)
						ProcessingType = Properties.Resources.IDS_TQCLS;
					else if (QuantParams.QuantGeneral.TQMethodType ==
						(int)QuantMethodType.PLUG_IN_PLS)
						ProcessingType = Properties.Resources.IDS_TQPLS;
					else if (QuantParams.QuantGeneral.TQMethodType ==
						(int)QuantMethodType.PLUG_IN_SIMILARITY_MATCHING)
						ProcessingType = Properties.Resources.IDS_TQSimilarityMatch;
					else if (QuantParams.QuantGeneral.TQMethodType ==
						(int)QuantMethodType.PLUG_IN_PCA)
						ProcessingType = Properties.Resources.IDS_TQPCR;

					if (!FillInReport(QuantParmObject, ProcessingType, ResultContainerClassName))
						ErrorList.Add(Properties.Resources.IDS_ReportBadPlugInManager);
					// An empty measurement list adds an error, but it is still assigned as the
					// answer list.
					SaveMeasureAnswers(QuantParmObject, Spectrum, out List<MeasurementAnswers> MeasList);
					if (MeasList.Count == 0)
						ErrorList.Add(Properties.Resources.IDS_NoAnswersToSave);
					QuantParams.QuantGeneral.AnswerList = MeasList;
				}
			}
			// The result reflects the last prediction step. Clamping, composite and report
			// problems only add to ErrorList, and the zeroing path returns true.
			return retVal;
		}

		#endregion Internal Predict
	}
}
