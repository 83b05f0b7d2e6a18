/*
 * Runs basic single-value measurements on a spectrum, such as horizontal and sloping intercepts,
 * inflection points and centre of gravity, as a quant method plugin on top of BaseQuantMethod.
 * Every path works on a UVQuantParamObject, either the one passed in or the base class's
 * m_QuantParamObject. Calibrate does no regression; it only marks the parameter set as calibrated.
 * All Predict overloads and PseudoPredictOutput run through InternalPredict, which picks a working
 * copy of the spectrum, extracts the measurements, applies corrections and composite equations,
 * checks for invalid answers and can fill a report and answer list. The one-shot helpers build a
 * fresh one-measurement parameter set, call PreExperiment, Calibrate and Predict in that order,
 * and return the first answer's text.
 */
using System;
using System.Collections.Generic;
using NorleriaDefines;
using DataVectorInterfaces;
using DataVectorOperations;
using QuantInterfaces;
using QuantFileFormat;
using CommandInterfaces;
using CommandEngine;
using EquationParser;
using DataVectorResources;
using BasicMathOperations;

namespace Quant
{
	/// <summary>
	/// Measurement plugin whose only state of its own is the result container name; the parameter
	/// set it measures with is kept in the base class's m_QuantParamObject.
	/// </summary>
	[NorleriaPlugin()]
	public class MeasureMethod : BaseQuantMethod, IQuantMethodPlugin
	{
        public MeasureMethod()
        {
        }

        /// <summary>
        /// Default container name "SpectrumResults"; it can be replaced through
        /// ResultContainerClassName.
        /// </summary>
        private string m_ResultContainerClassName = "SpectrumResults";

		#region IQuantMethodPlugin Members

		/// <summary>
		/// Reports the plugin kind as the basic-measurement member of PluginMethodTypes, cast to
		/// int.
		/// </summary>
		public int MethodType
		{
			 get { return (int) QuantInterfaces.PluginMethodTypes.PluginBasicMeasurementMethod; }
		}

		/// <summary>
		/// Returns a new instance with default state; unlike Clone, it copies nothing from this
		/// object.
		/// </summary>
		public override IQuantMethodInterface CreateNewObject()
		{
			return new MeasureMethod();
		}

		/// <summary>
		/// Passes straight through to the base storage; the ParamAttribute marks the property as
		/// this plugin's parameter set.
		/// </summary>
		[ParamAttribute]
		public override IQuantParameters QuantParameters
		{
			get { return base.QuantParameters; }
			set { base.QuantParameters = value;	}
		}

        public  string ResultContainerClassName
        {
            get { return m_ResultContainerClassName;}
            set { m_ResultContainerClassName = value;  }
		}

		/// <summary>
		/// A null argument makes the overload below use the stored m_QuantParamObject.
		/// </summary>
		public override bool Calibrate()
		{
			return Calibrate(null);
		}
		/// <summary>
		/// Performs no fit. It only sets flags, bumps the revision and stamps the time. Returns
		/// false when the resolved object is null or is not a UVQuantParamObject, and true
		/// otherwise.
		/// </summary>
		public override bool Calibrate(IQuantParameters QuantParmObject)
		{
			UVQuantParamObject QuantParm;
			if (QuantParmObject == null)
				QuantParm = m_QuantParamObject as UVQuantParamObject;
			else
				QuantParm = QuantParmObject as UVQuantParamObject;

			// The `as` cast gives null both for a missing object and for a parameter type other
			// than UVQuantParamObject.
			if (QuantParm == null)
				return false;
			
			// DoingCalibration is true only while the general settings below are updated, and is
			// cleared again before returning.
			QuantParm.QuantCalibration.DoingCalibration = true;
			QuantParm.QuantStandards.MeasureStandards = false;

			QuantParm.QuantGeneral.MethodCalibrated = true;
			// MethodCalibIgnoreR2 is set because no calibration curve, and so no R2, is produced
			// by this method.
			QuantParm.QuantGeneral.MethodCalibIgnoreR2 = true;
			// Rises by one on every call, so helpers that call Calibrate repeatedly, such as
			// AddMeasureMethod, advance it each time.
			QuantParm.QuantGeneral.RevisionNumber++;
			QuantParm.QuantGeneral.DateLastUpdate = DateTime.Now;
			QuantParm.QuantCalibration.DoingCalibration = false;
			return true;
		}

		/// <summary>
		/// Shared worker for Predict and PseudoPredictOutput. When PredictSpectrum is true it
		/// measures Spectrum; when false it zeroes all answers so a report can still be produced
		/// without a spectrum. SpectrumOrig is used only as the vector the answers are saved
		/// against. Early failures return false with a resource message in ErrorList; otherwise the
		/// result is the status of ExtractAllMeasures.
		/// </summary>
		private bool InternalPredict(
				IQuantParameters QuantParmObject,
				bool PredictSpectrum,			//  False = don't get results; true = get results
				IDataVector SpectrumOrig,
				IDataVector Spectrum,
				bool DoReport,
				out List<string> ErrorList)
		{
			IDataVector pWorkVector = null;
			IVectorAxis pSpectralAxis = null;
			IVectorAxis pYAxis = null;
			object obj = null;
			object vtQuantInfo = null;
			bool bStatus = true;
			bool bDoReport = false;
			// A new list is created on every call, so errors never carry over from an earlier
			// prediction.
			ErrorList = new List<string>();

			UVQuantParamObject QuantParm;
			// With no argument the stored parameters are used. A parameter object passed in
			// becomes the stored default only when none is stored yet, so the first caller to pass
			// one installs it.
			if (QuantParmObject == null)
				QuantParm = m_QuantParamObject as UVQuantParamObject;
			else
			{
				QuantParm = QuantParmObject as UVQuantParamObject;
				if (m_QuantParamObject == null)
					m_QuantParamObject = QuantParm;
			}
			if (QuantParm == null)
			{
				ErrorList.Add (Properties.Resources.IDS_PredMethodNotExist);
				return false;
			}

			// The calibrated flag and the spectrum are required only for real prediction; the
			// zeroing path needs neither.
			if (PredictSpectrum)
			{
				if (QuantParm.QuantGeneral.MethodCalibrated == false)
				{
					ErrorList.Add(Properties.Resources.IDS_NotCalibrated);
					return false;
				}
				if (Spectrum == null)
				{
					ErrorList.Add(Properties.Resources.IDS_PredSpectrumNotExist);
					return false;
				}
			}

			// Answers are marked invalid while the work runs; ValidAnswers is set back to 1 only
			// by the check near the end.
			QuantParm.QuantGeneral.ValidAnswers = 0;
			// Runs before any measurement or composite names are read below, because later steps
			// build dictionaries keyed by those names.
			CleanDuplicateNames(QuantParm);

			int iNumMeasurements = QuantParm.QuantMeasurements.NumberMeasurements;
			int iNumComposites = QuantParm.QuantComposites.NumberComposites;
			// When UseComposites is off, the composite count is forced to 0, so no composite is
			// evaluated or zeroed.
			if (!QuantParm.QuantGeneral.UseComposites)
				iNumComposites = 0;

			// A current pathlength of exactly 0.0 is replaced by the default pathlength before any
			// measuring.
			if (QuantParm.QuantPathlength.CurrentPathlength == 0.0)
			{
				QuantParm.QuantPathlength.CurrentPathlength = QuantParm.QuantPathlength.DefaultPathlength;
			}

			if (PredictSpectrum)
			{
				IDataVector pSingleBeamVector = null;
				IDataVector pSBFilterVect = null;
				IVectorAxis pYaxis = null;	// Type

				// For interferogram formats, an interferogram background support vector is tried
				// first. If none exists, a single-beam background is tried, and the PlusForeground
				// format then drops it so the spectrum itself is measured. When an interferogram
				// background exists and the format is plain interferogram, the background vector
				// itself becomes the working vector.
				if (QuantParm.QuantMeasurements.SpecialFormat == (int)SpecialFormatTypes.SpecialFormatInterferogram
					|| QuantParm.QuantMeasurements.SpecialFormat == (int)SpecialFormatTypes.SpecialFormatInterferogramPlusForeground)
				{
					// TryGetValue sets the out vector to null when the key is absent, so a failed
					// lookup always leaves pSingleBeamVector null.
					if (!Spectrum.SupportDataVectors.TryGetValue((int)RegionTypes.RegionTypeInterferogramBackground, out pSingleBeamVector))
					{
						if (!Spectrum.SupportDataVectors.TryGetValue((int)IrSpectralRegionTypes.RegionTypeSingleBeamBackground, out pSingleBeamVector))
						{
							if (pSingleBeamVector != null)
								pSingleBeamVector = null;
						}
						else if (QuantParm.QuantMeasurements.SpecialFormat == (int)SpecialFormatTypes.SpecialFormatInterferogramPlusForeground
							&& pSingleBeamVector != null)
							pSingleBeamVector = null;
					}
					else if (QuantParm.QuantMeasurements.SpecialFormat == (int)SpecialFormatTypes.SpecialFormatInterferogramPlusForeground)
					{
						// With PlusForeground and an interferogram background, a filtered copy of
						// the background is built. It is transformed with the background's
						// apodization, phase correction and peak position, then rescaled from the
						// background's laser frequency to the sample's.
						DataContainers.SpectralInfo pSpectralInfo = (Spectrum as IParamObjectList).GetParamObjectByName("DataContainers.SpectralInfo") as DataContainers.SpectralInfo;
						DataContainers.SpectralInfo pSpecInfoCopy = (pSingleBeamVector as IParamObjectList).GetParamObjectByName("DataContainers.SpectralInfo") as DataContainers.SpectralInfo;
						pSingleBeamVector.CloneTo(ref pSBFilterVect);
						// The transform runs only when both SpectralInfo objects were found and
						// the clone succeeded; otherwise pSBFilterVect may stay null and the raw
						// background is used instead.
						if (pSpectralInfo != null && pSpecInfoCopy != null && pSBFilterVect != null)
						{
							ApodizationTypes pApodType = (ApodizationTypes) pSpecInfoCopy.ApodizationID;
							PhaseCorrectionTypes pCorrectionType = (PhaseCorrectionTypes) pSpecInfoCopy.PhaseCorrectID;
							int iScanUsedPoint = (int) pSpecInfoCopy.FinalPeakPos;
							// Sampling is the laser frequency over the sample spacing, stored as
							// float; for example, a laser frequency of 15800 and a spacing of 2
							// give 7900.
							float dSampling = pSpecInfoCopy.LaserFrequency / pSpecInfoCopy.SampleSpacing;

							// The background's laser frequency is the source interval and the
							// sample's is the target, so the accordion step brings the filtered
							// background onto the sample's spacing.
							double dAbscissInvl = pSpecInfoCopy.LaserFrequency;	// In wavenumbers
							double dLaserFreq = pSpectralInfo.LaserFrequency;
							int iErrors = 0;
							FourierProcess.CreateSingleBeam(pSBFilterVect, pApodType, pCorrectionType,
								0,
								iScanUsedPoint,
								dSampling, ref iErrors);		// filter create Backgrnd
							FourierProcess.AccordianSpectrum(pSBFilterVect,
								dAbscissInvl, dLaserFreq, false);	//  Do Accordian
						}
					}
				}
				else if (QuantParm.QuantMeasurements.SpecialFormat == (int) SpecialFormatTypes.SpecialFormatSingleBeam
					|| QuantParm.QuantMeasurements.SpecialFormat == (int) SpecialFormatTypes.SpecialFormatSingleBeamPlusForeground)
				{
					// Single-beam formats look only for a single-beam background. If none is
					// found, the spectrum itself is measured. If one is found and the format is
					// not PlusForeground, the background is measured.
					if (Spectrum.SupportDataVectors.TryGetValue((int)IrSpectralRegionTypes.RegionTypeSingleBeamBackground, out pSingleBeamVector))
					{
						Spectrum.GetAxisByType(DimensionTypes.DimensionSpectralY, ref pYaxis);
						// When the Y axis unit is AxisWavenumbercm, PlusForeground drops the
						// background. Otherwise PlusForeground builds the same filtered,
						// accordion-scaled background as in the interferogram branch.
						if (pYaxis.AxisUnit == (int)AxisTypes.AxisWavenumbercm)
						{
							if (QuantParm.QuantMeasurements.SpecialFormat == (int)SpecialFormatTypes.SpecialFormatSingleBeamPlusForeground
								&& pSingleBeamVector != null)
								pSingleBeamVector = null;
						}
						else
						{
							if (QuantParm.QuantMeasurements.SpecialFormat == (int)SpecialFormatTypes.SpecialFormatSingleBeamPlusForeground)
							{
								DataContainers.SpectralInfo pSpectralInfo = (Spectrum as IParamObjectList).GetParamObjectByName("DataContainers.SpectralInfo") as DataContainers.SpectralInfo;
								DataContainers.SpectralInfo pSpecInfoCopy = (pSingleBeamVector as IParamObjectList).GetParamObjectByName("DataContainers.SpectralInfo") as DataContainers.SpectralInfo;
								pSingleBeamVector.CloneTo(ref pSBFilterVect);
								if (pSpectralInfo != null && pSpecInfoCopy != null && pSBFilterVect != null)
								{
									ApodizationTypes pApodType = (ApodizationTypes)pSpecInfoCopy.ApodizationID;
									PhaseCorrectionTypes pCorrectionType = (PhaseCorrectionTypes)pSpecInfoCopy.PhaseCorrectID;
									int iScanUsedPoint = (int)pSpecInfoCopy.FinalPeakPos;
									float dSampling = pSpecInfoCopy.LaserFrequency / pSpecInfoCopy.SampleSpacing;

									double dAbscissInvl = pSpecInfoCopy.LaserFrequency;	// In wavenumbers
									double dLaserFreq = pSpectralInfo.LaserFrequency;
									int iErrors = 0;
									FourierProcess.CreateSingleBeam(pSBFilterVect, pApodType, pCorrectionType,
										0,
										iScanUsedPoint,
										dSampling, ref iErrors);		// filter create Backgrnd
									FourierProcess.AccordianSpectrum(pSBFilterVect,
										dAbscissInvl, dLaserFreq, false);	//  Do Accordian
								}
							}
						}
					}
					else if (pSingleBeamVector != null)
						pSingleBeamVector = null;
				}
				// The working vector is a clone of the first non-null of: the filtered background,
				// the raw background, the spectrum. Every conversion and measurement below acts on
				// pWorkVector.
				if (pSBFilterVect != null)
					pSBFilterVect.CloneTo(ref pWorkVector);
				else if (pSingleBeamVector != null)
					pSingleBeamVector.CloneTo(ref pWorkVector);
				else
					Spectrum.CloneTo(ref pWorkVector);

				pSpectralAxis = null;
				pYAxis = null;
				// Reads the working vector's axes so their units can be recorded in QuantGeneral.
				// This status is replaced by the ExtractAllMeasures result below.
				bStatus = VectorTools.GetPointers(pWorkVector, ref pSpectralAxis, ref pYAxis);
				QuantParm.QuantGeneral.SpectrumYAxisType = (AxisTypes)pYAxis.AxisUnit;
				QuantParm.QuantGeneral.SpectrumXAxisType = (AxisTypes)pSpectralAxis.AxisUnit;

				// The two pathlength formats convert the working Y data to absorbance per
				// centimetre or reference absorbance, and record that unit in place of the one
				// just read.
				if (QuantParm.QuantMeasurements.SpecialFormat == (int) SpecialFormatTypes.SpecialFormatPathLength)
				{
					VectorConversions.Convert(pWorkVector, AxisTypes.AxisAbsorbanceBCentimeters);
					QuantParm.QuantGeneral.SpectrumYAxisType = AxisTypes.AxisAbsorbanceBCentimeters;
				}
				else if (QuantParm.QuantMeasurements.SpecialFormat == (int) SpecialFormatTypes.SpecialFormatPathLengthRef)
				{
					VectorConversions.Convert(pWorkVector, AxisTypes.AxisAbsorbanceRef);
					QuantParm.QuantGeneral.SpectrumYAxisType = AxisTypes.AxisAbsorbanceRef;
				}

				// Fills MeasAnswerResult for each measurement from the working vector. Its return
				// value becomes the status of the whole call.
				bStatus = ExtractAllMeasures(QuantParm, pWorkVector, false, ref ErrorList);

				//More Not Dark Subtracted
				if (QuantParm.QuantMeasurements.CorrectFromReference > 0 &&
					QuantParm.QuantMeasurements.MeasurementList.Count > 0 &&
					QuantParm.QuantGeneral.RefSlope != 0.0)
				{
					// The reference correction touches only the first measurement: result ×
					// RefSlope + RefIntcpt. For example, 0.5 with slope 2 and intercept 0.1 gives
					// 1.1. A slope of exactly 0 skips the correction.
					QuantParm.QuantMeasurements.MeasurementList[0].MeasAnswerResult *= QuantParm.QuantGeneral.RefSlope;
					QuantParm.QuantMeasurements.MeasurementList[0].MeasAnswerResult += QuantParm.QuantGeneral.RefIntcpt;
				}

				// A fixed-factor post correction applies only when the method has no components
				// and a non-zero factor. It touches only the first measurement; for example, a
				// result of 2.0 with factor 4 becomes 8.0 when multiplying and 0.5 when dividing.
				if (QuantParm.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.PostCorrectMultiplyFactor ||
					QuantParm.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.PostCorrectDivideFactor)
				{
					if (QuantParm.QuantComponents.NumberComponents == 0)
					{
						if (QuantParm.QuantGeneral.InsightPostFactor != 0.0 &&
							iNumMeasurements > 0)
						{
							if (QuantParm.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.PostCorrectMultiplyFactor)
								QuantParm.QuantMeasurements.MeasurementList[0].MeasAnswerResult *= QuantParm.QuantGeneral.InsightPostFactor;
							else
								QuantParm.QuantMeasurements.MeasurementList[0].MeasAnswerResult /= QuantParm.QuantGeneral.InsightPostFactor;
						}
					}
				}
				else if	(QuantParm.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.PostCorrectMultiplyEquation
						|| QuantParm.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.PostCorrectDivideEquation)
				{
					// Equation post correction: the factor is first reset to 1.0, and the equation
					// is evaluated against the caller's Spectrum, not the working copy. An empty
					// equation, or an exception during evaluation, leaves the factor at 1.0 and
					// the first result unchanged.
					if (QuantParm.QuantComponents.NumberComponents == 0)
					{
						QuantParm.QuantGeneral.InsightPostFactor = 1.0;
						CommandContext context = new CommandContext();
						EvaluateEquation pEvalExec = new EvaluateEquation();
						if (pEvalExec != null)
						{
							pEvalExec.SetSpectrumDataVector(Spectrum);
							string szEquation = QuantParm.QuantGeneral.InsightPostEquation;
							if (szEquation.Length > 0)
							{
								string szParsedEquation = PreParseEquation(QuantParm, szEquation);
								if (pEvalExec != null)
								{
									try
									{
										double dMeasValue = 0.0;
										pEvalExec.Evaluate(context, szParsedEquation, ref obj); 
										// Numeric results are used directly and a bool maps to 1.0
										// or 0.0. Any other result type leaves dMeasValue at 0.0,
										// and that becomes the stored factor.
										if (obj is double)
											dMeasValue = (double) obj;
										else if (obj is int)
											dMeasValue = (int) obj;
										else if (obj is bool)
										{
											if ((bool) obj == true)
												dMeasValue = 1.0;
											else
												dMeasValue = 0.0;
										}
										if (QuantParm.QuantGeneral.InsightPostCorrect == PostCorrectionTypes.PostCorrectMultiplyEquation)
										{
											QuantParm.QuantGeneral.InsightPostFactor = dMeasValue;
											QuantParm.QuantMeasurements.MeasurementList[0].MeasAnswerResult *= dMeasValue;
										}
										else
										{
											QuantParm.QuantGeneral.InsightPostFactor = dMeasValue;
											QuantParm.QuantMeasurements.MeasurementList[0].MeasAnswerResult /= dMeasValue;
										}
									}
									catch
									{;}
								}
							}
						}
					}
				}
				// Composites are evaluated against the working vector. Measurement results are
				// passed in by name; if two measurements share a name, only the first one's result
				// is visible.
				if (iNumComposites > 0)
				{
					CommandContext context = new CommandContext();
					EvaluateEquation pEvalExec = new EvaluateEquation();
					if (pEvalExec != null)
					{
						pEvalExec.SetSpectrumDataVector(pWorkVector);
						if (iNumMeasurements > 0)
						{
							Dictionary<string, double> pTempMMrtDict = new Dictionary<string, double>();
							for (int i = 0; i < iNumMeasurements; i++)
							{
								string szComponentName= QuantParm.QuantMeasurements.MeasurementList[i].MeasName;
								double dComponentResult = QuantParm.QuantMeasurements.MeasurementList[i].MeasAnswerResult;
								if (!pTempMMrtDict.ContainsKey(szComponentName))
									pTempMMrtDict.Add(szComponentName, dComponentResult);
							}
							pEvalExec.SetMeasurementResultDictionary(pTempMMrtDict);
						}
					}
					Dictionary<string, double> pTempCRtDict = new Dictionary<string, double>();
					// Each composite is reset to 0 before evaluation. After each one, its result
					// is added to the composite dictionary and handed back to the evaluator. The
					// dictionary given before composite i therefore holds only composites 0 to
					// i-1, in list order.
					for (int i=0; i<iNumComposites; i++)
					{
						QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult = 0.0f;
						string szEquation = QuantParm.QuantComposites.CompositeList[i].CompositeEquation;
						if (szEquation.Length > 0)
						{
							string szParsedEquation = PreParseEquation(QuantParm, szEquation);
							if (pEvalExec != null)
							{
								try
								{
									double dCompositeValue = 0.0;
									pEvalExec.Evaluate(context, szParsedEquation, ref vtQuantInfo); 
									if (vtQuantInfo is double)
									{
										dCompositeValue = (double) vtQuantInfo;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult = dCompositeValue;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerString = "";
									}
									else if (vtQuantInfo is int)
									{
										dCompositeValue = (int)vtQuantInfo;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult = dCompositeValue;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerString = "";
									}
									else if (vtQuantInfo is bool)
									{
										if ((bool) vtQuantInfo == true)
											dCompositeValue = 1.0;
										else
											dCompositeValue = 0.0;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult = dCompositeValue;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerString = "";
									}
									else
									{
										// Any non-numeric, non-bool result sets the numeric answer
										// to this fixed constant. The value is kept in
										// CompositeAnswerString if it is a string, or null
										// otherwise.
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult = -7049325.0;
										QuantParm.QuantComposites.CompositeList[i].CompositeAnswerString = vtQuantInfo as string;
									}
								}
								catch
								{
									// A failed evaluation reports the zero-based composite index
									// and leaves the result at 0.0. That 0.0 is still added to the
									// dictionary below.
									ErrorList.Add((string.Format(Properties.Resources.IDS_PredComposite1, (int) i)));
								}
								string szCompositeName = QuantParm.QuantComposites.CompositeList[i].CompositeName;
								double dCompositeResult = QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult;
								if (!pTempCRtDict.ContainsKey(szCompositeName))
									pTempCRtDict.Add(szCompositeName, dCompositeResult);
								pEvalExec.SetCompositeResultDictionary(pTempCRtDict);
							}
						}
					}
				}
				bDoReport = DoReport;
			}
			else
			{
				// Pseudo-output path: with no spectrum, every counted measurement and composite
				// answer is zeroed so the report shows zeros.
				for (int i = 0; i < iNumMeasurements; i++)
				{
					QuantParm.QuantMeasurements.MeasurementList[i].MeasAnswerResult = 0.0;
				}

				for (int i = 0; i < iNumComposites; i++)
				{
					QuantParm.QuantComposites.CompositeList[i].CompositeAnswerResult = 0.0;
				}
				bDoReport = DoReport;
			}
			// Runs on both paths, after all answers are final and before validity is judged.
			ProcessRepeats(QuantParm);

			// The set is valid unless some measurement's result compares equal to that
			// measurement's own invalid-result value.
			QuantParm.QuantGeneral.ValidAnswers = 1;
			for (int i = 0; i < iNumMeasurements; i++)
			{
				if (QuantParm.QuantMeasurements.MeasurementList[i].MeasAnswerResult == 
					QuantParm.QuantMeasurements.MeasurementList[i].MeasInvalidResultValue)
				{
					QuantParm.QuantGeneral.ValidAnswers = 0;
				}
			}

			// The report uses the parameter object exactly as the caller passed it. Answers are
			// saved against SpectrumOrig when given, or else against Spectrum. The list is stored
			// in AnswerList, which the one-shot helpers read from index 0.
			if (bDoReport)
			{
				string szTheMethod = ("Basic Measurement method");
				FillInReport(QuantParmObject, szTheMethod);

				List<MeasurementAnswers> pMeasAnswerList;
				if (SpectrumOrig != null)
					SaveMeasureAnswers(QuantParmObject, SpectrumOrig, out pMeasAnswerList);
				else
					SaveMeasureAnswers(QuantParmObject, Spectrum, out pMeasAnswerList);
				QuantParm.QuantGeneral.AnswerList = pMeasAnswerList;
			}
			return bStatus;
		}

		/// <summary>
		/// Every Predict overload forwards to InternalPredict with PredictSpectrum true. Overloads
		/// without a parameter object use the stored one and always report. Those without
		/// SpectrumOrig pass Spectrum for both vectors, and those without an ErrorList discard the
		/// messages.
		/// </summary>
		public override bool Predict(IDataVector Spectrum)
		{
			return InternalPredict(null, true, Spectrum, Spectrum, true, out List<string> ErrorList);
		}
		//  Predict, saves results, can compute display field
		public override bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport)
		{
			return InternalPredict(QuantParmObject, true, Spectrum, Spectrum, DoReport, out List<string> ErrorList);
		}
		public override bool Predict(IQuantParameters QuantParmObject,
										IDataVector SpectrumOrig, IDataVector Spectrum, 
										bool DoReport)
		{
			return InternalPredict(QuantParmObject, true, SpectrumOrig, Spectrum, DoReport, out List<string> ErrorList);
		}
		public override bool Predict(IDataVector Spectrum,
								out List<string> ErrorList)
		{
			return InternalPredict(null, true, Spectrum, Spectrum, true, out ErrorList);
		}
		//  Predict, saves results, can compute display field
		public override bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, 
										bool DoReport,
										out List<string> ErrorList)
		{
			return InternalPredict(QuantParmObject, true, Spectrum, Spectrum, DoReport, out ErrorList);
		}
		public override bool Predict(IQuantParameters QuantParmObject,
										IDataVector SpectrumOrig, IDataVector Spectrum, 
										bool DoReport,
										out List<string> ErrorList)
		{
			return InternalPredict(QuantParmObject, true, SpectrumOrig, Spectrum, DoReport, out ErrorList);
		}
		/// <summary>
		/// Not provided by this method: always returns false, with a null output spectrum and an
		/// empty error list.
		/// </summary>
		public override bool ResidualAtmosSpectrum(
				IQuantParameters QuantParmObject,
				IDataVector SpectrumInput,
				out IDataVector SpectrumOutput,
				out List<string> ErrorList)
		{
			SpectrumOutput = null;
			ErrorList = new List<string>();
			return false;
		}
		/// <summary>
		/// Zeroes and reports the stored parameter set's answers without a spectrum; it fails when
		/// no UVQuantParamObject is stored.
		/// </summary>
		public override bool PseudoPredictOutput()
		{
			return InternalPredict(null, false, null, null, true, out List<string> ErrorList);
		}
		//  Information to create Data Grid display
		public override bool ReportComponentValues(
				IQuantParameters QuantParmObject,
				out List<string> AnswerType,
				out List<string> AnswerTrans,
				out List<string> AnswerUnit)
		{
			// The outputs are cleared first because the early false return must still assign them.
			// The base fills the lists starting at index 0, with all measurements and, only when
			// UseComposites is on, all composites.
			AnswerType = null;
			AnswerTrans = null;
			AnswerUnit = null;
			UVQuantParamObject QuantParm;
			if (QuantParmObject == null)
				QuantParm = m_QuantParamObject as UVQuantParamObject;
			else
			 	QuantParm = QuantParmObject as UVQuantParamObject;

			if (QuantParm == null)
				return false;
			int iStartComps = 0;
			int iNumMeasurements = QuantParm.QuantMeasurements.NumberMeasurements;
			int iNumComposites = QuantParm.QuantComposites.NumberComposites;
			if (!QuantParm.QuantGeneral.UseComposites)
				iNumComposites = 0;

			return base.ReportComponentValues(QuantParmObject, iStartComps,
									iNumMeasurements, iNumComposites,
									out AnswerType, out AnswerTrans, out AnswerUnit);
		}
		//  How many standards needed for calibration?
		public override bool CanMethodBeCalibrated(IQuantParameters QuantParmObject,
										 int ComponentNum,
										 int CorrectOrder,
										 int CorrectZero,
										 int PredefStdNum,
										 int ReplicateNum,
										 out int CanCalibrate)
		{
			// Always reports that calibration is possible, whatever the arguments.
			CanCalibrate = 1;		// Can Be Calibrated
			return true;
		}
		//  What support does method give for Standards
		//	Most methods support traditional pts vs. concentration
		//	MeasureMethod only passes (uses) predefined values
		public override bool DoesMethodSupportStandards(IQuantParameters QuantParmObject,
										 int ComponentNum,
										 out bool SupportStandards,
										 out bool DoStandardsAlreadyExist)
		{
			// Always reports that standards are neither supported nor present, and returns true.
			SupportStandards = false;
			DoStandardsAlreadyExist = false;
			return true;
		}
		/// <summary>
		/// This function is intended to be able to do many basic single point measurements.
		/// Should be able to use this to translate into a valid ModelMethod
		/// </summary>
		public override IQuantParameters MakeAMeasureMethod(
				string MeasureName,
				int SmoothingType,
				int DerivativeOrder,
				int SmoothPoints,
				int SmoothPolynomial,
				int SmoothGap,
				int SmoothSegment,
				int SmoothNegate,
				MeasureRegionTypes RegionType,
				double RegionStart,
				double RegionEnd,
				BaselineTypes BaselineType,
				BaselineRangeTypes BaselineRange,
				double Base1Start,
				double Base1End,
				double Base2Start,
				double Base2End,
				int PeakConsecPoints,
				MultiMeasureCalculationTypes MultiType,
				int MultiSize,
				double MultiScale,
				int DecimalDigits,
				ReportingTypes RptType,
				double InvalidResultValue,
				double MinMeasureThreshold, double MaxMeasureThreshold)
		{
			// Builds a new parameter set holding exactly one measurement and replaces the stored
			// m_QuantParamObject with it. It then prepares and calibrates that set and returns it.
			UVQuantParamObject QuantParm = new UVQuantParamObject();
			if (QuantParm != null)
			{
				// A negative consecutive-point count is clamped to 0.
				if (PeakConsecPoints < 0)
					PeakConsecPoints = 0;

				// A DecimalDigits value of -100 asks for the default digit count of an
				// absorbance-per-centimetre Y axis.
				if (DecimalDigits == -100)
					DecimalDigits = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.AxisAbsorbanceBCentimeters,
							DimensionTypes.DimensionSpectralY);

				// do Pathlength stuff
				QuantParm.QuantPathlength.PathlengthType = PathlengthTypes.PathlengthNone;

				// Components, regions, standards, predefined standards and composites are cleared,
				// so the single measurement added below is the whole method.
				QuantParm.QuantComponents.ComponentList.Clear();
				QuantParm.QuantRegions.RegionList.Clear();
				QuantParm.QuantStandards.StandardList.Clear();
				QuantParm.QuantStandards.PredefinedStandardList.Clear();
				QuantParm.QuantComposites.CompositeList.Clear();

				QuantParm.QuantMeasurements.MeasurementList.Clear();

				// do General stuff
				QuantParm.QuantGeneral.UseComposites = true;

				// do Processing (a.k.a smoothing) stuff
				QuantParm.QuantProcessing.ProcSmoothing = SmoothingType;
				QuantParm.QuantProcessing.ProcDerivativeOrder = DerivativeOrder;
				QuantParm.QuantProcessing.ProcSGPolyPoints = SmoothPoints;
				QuantParm.QuantProcessing.ProcSGPolyOrder = SmoothPolynomial;
				QuantParm.QuantProcessing.ProcNorrisGap = SmoothGap;
				QuantParm.QuantProcessing.ProcNorrisSegment = SmoothSegment;
				QuantParm.QuantProcessing.ProcPostCalculate = SmoothNegate;

				// Do Measurement portion/stuff
				QuantMeasurement pPortion = new QuantMeasurement();
				pPortion.MeasName = MeasureName;
				pPortion.MeasRegionType = RegionType;
				pPortion.MeasRegionXStart = RegionStart;
				pPortion.MeasRegionXEnd = RegionEnd;

				pPortion.MeasRegBaselineType = BaselineType;
				pPortion.MeasRegBaselineRange = BaselineRange;
				pPortion.MeasRegBase1Start = Base1Start;
				pPortion.MeasRegBase1End = Base1End;
				pPortion.MeasRegBase2Start = Base2Start;
				pPortion.MeasRegBase2End = Base2End;

				pPortion.MeasInvalidResultValue = InvalidResultValue;
				pPortion.MeasMinThreshold = MinMeasureThreshold;
				pPortion.MeasMaxThreshold = MaxMeasureThreshold;

				pPortion.MeasRegPeakConsecutivePts = PeakConsecPoints;

				pPortion.MeasMultiSample = MultiType;
				pPortion.MeasMultiSize = MultiSize;
				pPortion.MeasMultiScale = MultiScale;
				pPortion.MeasDecimals = DecimalDigits;
				pPortion.MeasReportOption = RptType;
				pPortion.MeasReportNameOfComponent = ReportingOptions.CompNameAsIs;

				QuantParm.QuantMeasurements.MeasurementList.Add(pPortion);
			}
			// The new set must be stored before the no-argument PreExperiment and Calibrate run,
			// because Calibrate() reads m_QuantParamObject.
			IQuantParameters MyQuantParameters = QuantParm;
			m_QuantParamObject = MyQuantParameters;
			PreExperiment();
			Calibrate();
			return MyQuantParameters;
		}
		//  Add a single position measurement to the normal methodS
		public override bool AddMeasureMethod(ref IQuantParameters QuantParamObject,
									string MeasureName,
									MeasureRegionTypes RegionType, double RegionStart, double RegionEnd,
									BaselineTypes BaselineType, BaselineRangeTypes BaselineRange,
									double Base1Start, double Base1End,
                                    double Base2Start, double Base2End,
									int PeakConsecPoints,
									MultiMeasureCalculationTypes MultiType, int MultiSize, 
									double MultiScale, int DecimalDigits,
									ReportingTypes RptType,
									double InvalidResultValue,
									double MinMeasureThreshold,
									double MaxMeasureThreshold)
		{
			// Appends one measurement, configured like MakeAMeasureMethod's, to an existing set.
			// It returns false without changes when the object is not a UVQuantParamObject.
			bool bStatus = false;

			UVQuantParamObject QuantParm = QuantParamObject as UVQuantParamObject;
			if (QuantParm != null)
			{
				bStatus = true;
				QuantFileFormat.QuantMeasurement pPortion = new QuantMeasurement();
				if (PeakConsecPoints < 0)
					PeakConsecPoints = 0;

				if (DecimalDigits == -100)
					DecimalDigits = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.AxisAbsorbanceBCentimeters,
							DimensionTypes.DimensionSpectralY);

				pPortion.MeasName = MeasureName;
				pPortion.MeasRegionType = RegionType;
				pPortion.MeasRegionXStart = RegionStart;
				pPortion.MeasRegionXEnd = RegionEnd;

				pPortion.MeasRegBaselineType = BaselineType;
				pPortion.MeasRegBaselineRange = BaselineRange;
				pPortion.MeasRegBase1Start = Base1Start;
				pPortion.MeasRegBase1End = Base1End;
				pPortion.MeasRegBase2Start = Base2Start;
				pPortion.MeasRegBase2End = Base2End;

				pPortion.MeasInvalidResultValue = InvalidResultValue;
				pPortion.MeasMinThreshold = MinMeasureThreshold;
				pPortion.MeasMaxThreshold = MaxMeasureThreshold;

				pPortion.MeasRegPeakConsecutivePts = PeakConsecPoints;

				pPortion.MeasMultiSample = MultiType;
				pPortion.MeasMultiSize = MultiSize;
				pPortion.MeasMultiScale = MultiScale;
				pPortion.MeasDecimals = DecimalDigits;
				pPortion.MeasReportOption = RptType;
				pPortion.MeasReportNameOfComponent = ReportingOptions.CompNameAsIs;
				QuantParm.QuantMeasurements.MeasurementList.Add(pPortion);
			
				// The no-argument Calibrate acts on the stored m_QuantParamObject. That is the set
				// just extended only when the caller passed that same instance.
				Calibrate();
			}
			return bStatus;
		}

		//  We want to make sure a ghost last value isn't effecting our results
		private bool CleanupEndOfSpectrum(IDataVector Spectrum)
		{
			// Trims trailing points whose X and Y are both exactly 0.0, and keeps at least one
			// point. Returns true without changes when the X axis is missing or implicit, true
			// after trimming, and false when nothing was trimmed.
			bool bStatus = false;
			double[] dFreqVector = null, dDataVector = null;
			IVectorAxis pXAxis = null;
			Spectrum.GetAxisByType(DimensionTypes.DimensionSpectralX, ref pXAxis);
			if (pXAxis == null || pXAxis.ImplicitData == true)
				return true;
			Spectrum.GetDataByType(DimensionTypes.DimensionSpectralX, ref dFreqVector);
			Spectrum.GetDataByType(DimensionTypes.DimensionSpectralY, ref dDataVector);
			bool bNotDone = true;
			int iOrigIndex = dDataVector.GetLength(0);
			int iIndex = iOrigIndex;
			while (bNotDone == true)
			{
				// Example: X [400, 401, 0, 0] and Y [0.2, 0.3, 0, 0]. The index drops from 4 to 3
				// to 2, then stops at the non-zero X value 401, so both arrays are resized to 2
				// points.
				if (dFreqVector[(iIndex - 1)] == 0.0 && dDataVector[(iIndex - 1)] == 0.0)
				{
					iIndex--;
					if (iIndex == 1)
						bNotDone = false;
				}
				else
					bNotDone = false;
			}
			if (iIndex != iOrigIndex)
			{
				bStatus = true;
				Array.Resize(ref dFreqVector, iIndex);
				Array.Resize(ref dDataVector, iIndex);
				// The shortened arrays are written back, so the caller's spectrum is changed in
				// place.
				Spectrum.SetDataByType(DimensionTypes.DimensionSpectralX, dFreqVector);
				Spectrum.SetDataByType(DimensionTypes.DimensionSpectralY, dDataVector);
			}
			return bStatus;
		}

		/// <summary>
		/// One-shot horizontal-intercept measure. It trims zero tail points, builds a
		/// one-measurement set, then runs PreExperiment, Calibrate and Predict, stopping at the
		/// first failure. On a fresh instance, Predict installs this temporary set as the stored
		/// default.
		/// </summary>
		public override bool HorizontalInterceptMeasure(IDataVector Spectrum, string MeasureName,
										double RegionStart, double RegionEnd,
										int SmoothingType, int SmoothingLevel, int DecimalDigits,
										out string AnswerStr)
		{
			bool bStatus = false;
			AnswerStr = "-1.0";

			// An empty name is replaced with the fixed default name, which is also used as the
			// result type and its translation.
			if (MeasureName.Length == 0)
				MeasureName = "Tm_HorizontalIntercept";

			CleanupEndOfSpectrum(Spectrum);

			UVQuantParamObject QuantParm = new UVQuantParamObject();
			if (QuantParm != null)
			{
				// do Pathlength stuff
				QuantParm.QuantPathlength.PathlengthType = PathlengthTypes.PathlengthNone;

				QuantParm.QuantComponents.ComponentList.Clear();
				QuantParm.QuantRegions.RegionList.Clear();
				QuantParm.QuantStandards.StandardList.Clear();
				QuantParm.QuantStandards.PredefinedStandardList.Clear();
				QuantParm.QuantComposites.CompositeList.Clear();

				QuantParm.QuantMeasurements.MeasurementList.Clear();

				// do General stuff
				QuantParm.QuantGeneral.UseComposites = true;
				// Smoothing type 1 selects polynomial smoothing with SmoothingLevel points and
				// order 3. Any other value turns smoothing off, with fixed 3-point, order-2
				// settings left in place.
				if (SmoothingType == 1)
				{
					QuantParm.QuantProcessing.ProcSmoothing = SmoothingType;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 0;
					QuantParm.QuantProcessing.ProcSGPolyPoints = SmoothingLevel;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 3;
					QuantParm.QuantProcessing.ProcNorrisGap = 0;
					QuantParm.QuantProcessing.ProcNorrisSegment = 1;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}
				else
				{
					QuantParm.QuantProcessing.ProcSmoothing = 0;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 0;
					QuantParm.QuantProcessing.ProcSGPolyPoints = 3;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 2;
					QuantParm.QuantProcessing.ProcNorrisGap = 0;
					QuantParm.QuantProcessing.ProcNorrisSegment = 1;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}

				// Do Measurement portion/stuff
				QuantMeasurement pPortion = new QuantMeasurement();
				pPortion.MeasName = MeasureName;
				pPortion.MeasResultType = pPortion.MeasName;
				pPortion.MeasResultTypeTranslate = pPortion.MeasName;
				pPortion.MeasRegionType = MeasureRegionTypes.RegionTypeHorizontalIntercept;
				pPortion.MeasRegionXStart = RegionStart;
				pPortion.MeasRegionXEnd = RegionEnd;

				pPortion.MeasRegBaselineType = BaselineTypes.BaselineSingle;
				pPortion.MeasRegBaselineRange = BaselineRangeTypes.BaselineGlobal;
				// The single global baseline is taken at RegionStart, both as its start and as its
				// end.
				pPortion.MeasRegBase1Start = RegionStart;			//  Choices are XStart, or Peak
				pPortion.MeasRegBase1End = RegionStart;				//  Choices are XStart, or Peak
				pPortion.MeasRegBase2Start = -1;			//  Unused
				pPortion.MeasRegBase2End = -1;				//  Unused

				// Both thresholds are set to 50 for the intercept measurement.
				pPortion.MeasMinThreshold = 50;
				pPortion.MeasMaxThreshold = 50;
				pPortion.MeasDecimals = DecimalDigits;
				pPortion.MeasInvalidResultValue = double.NaN;

				pPortion.MeasRegPeakConsecutivePts = 0;			// Used for HorizInt Smoothing

				pPortion.MeasMultiSample = MultiMeasureCalculationTypes.MultiMeasureOff;
				pPortion.MeasMultiSize = 0;
				pPortion.MeasMultiScale = 1.0;
				pPortion.MeasReportOption = ReportingTypes.ReportTypeReport;
				pPortion.MeasUseAcceptance = false;
				pPortion.MeasAcceptanceLo = 0;
				pPortion.MeasAcceptanceHi = 0;

				QuantParm.QuantMeasurements.MeasurementList.Add(pPortion);

				bStatus = PreExperiment(QuantParm);
				if (bStatus)
					bStatus = Calibrate(QuantParm);
				if (bStatus)
					bStatus = Predict(QuantParm, Spectrum, true);
				// AnswerStr is read from the first answer whether or not the chain above
				// succeeded.
				AnswerStr = QuantParm.QuantGeneral.AnswerList[0].ResultStr;
			}
			return bStatus;
		}

	    /// <summary>
	    /// Like HorizontalInterceptMeasure, but the baseline is a local variable line through the
	    /// flatter side of a floater point that lies between RegionStart and RegionEnd.
	    /// </summary>
	    public override bool SlopingInterceptMeasure(IDataVector Spectrum, string MeasureName, 
										double RegionStart, double RegionEnd,
										double RegionFloater,
										int SmoothingType, int SmoothingLevel, int DecimalDigits, 
										out string AnswerStr)
		{
			bool bStatus = false;
			AnswerStr = "-1.0";
			if (MeasureName.Length == 0)
				MeasureName = "Tm_SlopingIntercept";

			CleanupEndOfSpectrum(Spectrum);

			int iPnt = 0;
			double Freq1 = 0.0, Freq2 = 0.0, Freq3 = 0.0;
			double val1 = 0.0, val2 = 0.0, val3 = 0.0;
			IVectorAxis pAxis = null;
			Spectrum.GetAxisByType(DimensionTypes.DimensionSpectralX, ref pAxis);
			IVectorAxis pYAxis = null;
			Spectrum.GetAxisByType(DimensionTypes.DimensionSpectralY, ref pYAxis);

			// PositionToIndex followed by IndexToPosition snaps each requested position to an
			// actual grid point, and the Y value is then read at that grid position.
			pAxis.PositionToIndex(RegionStart, ref iPnt);
			pAxis.IndexToPosition(iPnt, ref Freq1);
			VectorTools.ExtractElement(Spectrum, Freq1, ref val1);

			pAxis.PositionToIndex(RegionFloater, ref iPnt);
			pAxis.IndexToPosition(iPnt, ref Freq2);
			VectorTools.ExtractElement(Spectrum, Freq2, ref val2);

			pAxis.PositionToIndex(RegionEnd, ref iPnt);
			pAxis.IndexToPosition(iPnt, ref Freq3);
			VectorTools.ExtractElement(Spectrum, Freq3, ref val3);

			int iFloaterIsLeft = 0;
			// The baseline runs along the flatter side of the floater. If the slope from the
			// floater to the end is less steep than the slope from the start to the floater, the
			// baseline runs from the floater to the end; otherwise it runs from the start to the
			// floater. For example, slopes 0.2 and 0.05 give floater..end.
			double dFloaterSlope = System.Math.Abs((val2 - val1) / (Freq2 - Freq1));
			if (System.Math.Abs((val3 - val2) / (Freq3 - Freq2)) < dFloaterSlope)
				iFloaterIsLeft = 1;


			UVQuantParamObject QuantParm = new UVQuantParamObject();
			if (QuantParm != null)
			{
				// do Pathlength stuff
				QuantParm.QuantPathlength.PathlengthType = PathlengthTypes.PathlengthNone;

				QuantParm.QuantComponents.ComponentList.Clear();
				QuantParm.QuantRegions.RegionList.Clear();
				QuantParm.QuantStandards.StandardList.Clear();
				QuantParm.QuantStandards.PredefinedStandardList.Clear();
				QuantParm.QuantComposites.CompositeList.Clear();

				QuantParm.QuantMeasurements.MeasurementList.Clear();

				// do General stuff
				QuantParm.QuantGeneral.UseComposites = true;
				if (SmoothingType == 1)
				{
					QuantParm.QuantProcessing.ProcSmoothing = SmoothingType;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 0;
					QuantParm.QuantProcessing.ProcSGPolyPoints = SmoothingLevel;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 3;
					QuantParm.QuantProcessing.ProcNorrisGap = 0;
					QuantParm.QuantProcessing.ProcNorrisSegment = 1;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}
				else
				{
					QuantParm.QuantProcessing.ProcSmoothing = 0;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 0;
					QuantParm.QuantProcessing.ProcSGPolyPoints = 3;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 2;
					QuantParm.QuantProcessing.ProcNorrisGap = 0;
					QuantParm.QuantProcessing.ProcNorrisSegment = 1;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}

				// Do Measurement portion/stuff
				QuantMeasurement pPortion = new QuantMeasurement();
				pPortion.MeasName = MeasureName;
				pPortion.MeasResultType = pPortion.MeasName;
				pPortion.MeasResultTypeTranslate = pPortion.MeasName;
				// The region type is the same horizontal-intercept type; only the baseline type,
				// range and end points differ from the flat variant.
				pPortion.MeasRegionType = MeasureRegionTypes.RegionTypeHorizontalIntercept;
				pPortion.MeasRegionXStart = RegionStart;
				pPortion.MeasRegionXEnd = RegionEnd;

				pPortion.MeasRegBaselineType = BaselineTypes.BaselineVariable;
				pPortion.MeasRegBaselineRange = BaselineRangeTypes.BaselineLocal;
				// iFloaterIsLeft 0 puts the baseline from the start to the floater; 1 puts it from
				// the floater to the end.
				if (iFloaterIsLeft == 0)
				{
					pPortion.MeasRegBase1Start = RegionStart;			//  Choices are XStart, or Peak
					pPortion.MeasRegBase1End = RegionFloater;				//  Choices are XStart, or Peak
				}
				else
				{
					pPortion.MeasRegBase1Start = RegionFloater;			//  Choices are XStart, or Peak
					pPortion.MeasRegBase1End = RegionEnd;				//  Choices are XStart, or Peak
				}
				pPortion.MeasRegBase2Start = -1;			//  Unused
				pPortion.MeasRegBase2End = -1;				//  Unused

				pPortion.MeasMinThreshold = 50;
				pPortion.MeasMaxThreshold = 50;
				pPortion.MeasDecimals = DecimalDigits;
				pPortion.MeasInvalidResultValue = double.NaN;

				pPortion.MeasRegPeakConsecutivePts = 0;			// Used for HorizInt Smoothing

				pPortion.MeasMultiSample = MultiMeasureCalculationTypes.MultiMeasureOff;
				pPortion.MeasMultiSize = 0;
				pPortion.MeasMultiScale = 1.0;
				pPortion.MeasReportOption = ReportingTypes.ReportTypeReport;
				pPortion.MeasUseAcceptance = false;
				pPortion.MeasAcceptanceLo = 0;
				pPortion.MeasAcceptanceHi = 0;

				QuantParm.QuantMeasurements.MeasurementList.Add(pPortion);

				bStatus = PreExperiment(QuantParm);
				if (bStatus)
					bStatus = Calibrate(QuantParm);
				if (bStatus)
					bStatus = Predict(QuantParm, Spectrum, true);
				AnswerStr = QuantParm.QuantGeneral.AnswerList[0].ResultStr;
			}
			return bStatus;
		}

		/// <summary>
		/// Finds an inflection as the extreme of the first derivative. It takes the maximum for a
		/// rising trend and the minimum for a falling one, within a region clamped to the X axis.
		/// </summary>
		public override bool InflectionMeasure(IDataVector Spectrum, string MeasureName,
										double RegionStart, double RegionEnd,
										int SmoothingType, int SmoothingLevel,
										int DecimalDigits, out string AnswerStr)
		{
			bool bStatus = false;
			bool bIsPositive = true;
			AnswerStr = "-1.0";
			CleanupEndOfSpectrum(Spectrum);

			if (MeasureName.Length == 0)
				MeasureName = "Tm_Inflection";

			double[] dSpectrum = null;
			IVectorAxis pXAxis = null;
			Spectrum.GetAxisByType(DimensionTypes.DimensionSpectralX, ref pXAxis);
			Spectrum.GetDataByType(DimensionTypes.DimensionSpectralY, ref dSpectrum);
			// Equal start and end mean the whole axis. Otherwise only one clamp applies per call:
			// the start to First, or, if the start is in range, the end to Last.
			if (RegionStart == RegionEnd)
			{
				RegionStart = pXAxis.First;
				RegionEnd = pXAxis.Last;
			}
			else if (RegionStart < pXAxis.First)
				RegionStart = pXAxis.First;
			else if (RegionEnd > pXAxis.Last)
				RegionEnd = pXAxis.Last;
			// The trend compares the full spectrum's Y values a tenth of the way in from each end.
			// For example, with 500 points it compares index 50 with index 449. A descending
			// region reverses the comparison.
			int iNumPoints = dSpectrum.GetLength(0);
			int iNumOffsetPoints = iNumPoints / 10;
			if (RegionStart <= RegionEnd)
			{
				if (dSpectrum[iNumOffsetPoints] > dSpectrum[iNumPoints - 1 - iNumOffsetPoints])
					bIsPositive = false;
			}
			else
			{
				if (dSpectrum[iNumPoints - 1 - iNumOffsetPoints] > dSpectrum[iNumOffsetPoints])
					bIsPositive = false;
			}

			UVQuantParamObject QuantParm = new UVQuantParamObject();
			if (QuantParm != null)
			{
				// do Pathlength stuff
				QuantParm.QuantPathlength.PathlengthType = PathlengthTypes.PathlengthNone;

				QuantParm.QuantComponents.ComponentList.Clear();
				QuantParm.QuantRegions.RegionList.Clear();
				QuantParm.QuantStandards.StandardList.Clear();
				QuantParm.QuantStandards.PredefinedStandardList.Clear();
				QuantParm.QuantComposites.CompositeList.Clear();

				QuantParm.QuantMeasurements.MeasurementList.Clear();

				// do General stuff
				QuantParm.QuantGeneral.UseComposites = true;
				// Every branch sets derivative order 1. Type 2 uses Norris gap and segment equal
				// to SmoothingLevel, type 1 uses SmoothingLevel-point polynomial smoothing of
				// order 3, and any other value uses no smoothing.
				if (SmoothingType == 2)
				{
					QuantParm.QuantProcessing.ProcSmoothing = SmoothingType;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 1;
					QuantParm.QuantProcessing.ProcSGPolyPoints = 3;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 2;
					QuantParm.QuantProcessing.ProcNorrisGap = SmoothingLevel;
					QuantParm.QuantProcessing.ProcNorrisSegment = SmoothingLevel;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}
				else if (SmoothingType == 1)
				{
					QuantParm.QuantProcessing.ProcSmoothing = SmoothingType;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 1;
					QuantParm.QuantProcessing.ProcSGPolyPoints = SmoothingLevel;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 3;
					QuantParm.QuantProcessing.ProcNorrisGap = 0;
					QuantParm.QuantProcessing.ProcNorrisSegment = 1;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}
				else
				{
					QuantParm.QuantProcessing.ProcSmoothing = 0;
					QuantParm.QuantProcessing.ProcDerivativeOrder = 1;
					QuantParm.QuantProcessing.ProcSGPolyPoints = 3;
					QuantParm.QuantProcessing.ProcSGPolyOrder = 2;
					QuantParm.QuantProcessing.ProcNorrisGap = 0;
					QuantParm.QuantProcessing.ProcNorrisSegment = 1;
					QuantParm.QuantProcessing.ProcNegate = 0;
				}

				// Do Measurement portion/stuff
				QuantMeasurement pPortion = new QuantMeasurement();
				pPortion.MeasName = MeasureName;
				pPortion.MeasResultType = pPortion.MeasName;
				pPortion.MeasResultTypeTranslate = pPortion.MeasName;
				// A rising trend measures the derivative maximum, and otherwise the minimum.
				if (bIsPositive)
					pPortion.MeasRegionType = MeasureRegionTypes.RegionTypeMaxNZ;
				else
					pPortion.MeasRegionType = MeasureRegionTypes.RegionTypeMinNZ;
				pPortion.MeasRegionXStart = RegionStart;
				pPortion.MeasRegionXEnd = RegionEnd;

				pPortion.MeasRegBaselineType = BaselineTypes.BaselineNone;
				pPortion.MeasRegBaselineRange = BaselineRangeTypes.BaselineGlobal;
				pPortion.MeasRegBase1Start = -1;
				pPortion.MeasRegBase1End = -1;
				pPortion.MeasRegBase2Start = -1;
				pPortion.MeasRegBase2End = -1;

				// Thresholds of ±1.0e7 are set wide around the derivative values.
				pPortion.MeasMinThreshold = -1.0e7;
				pPortion.MeasMaxThreshold = 1.0e7;
				pPortion.MeasDecimals = DecimalDigits;

				pPortion.MeasInvalidResultValue = double.NaN;

				pPortion.MeasRegPeakConsecutivePts = 0;

				pPortion.MeasMultiSample = MultiMeasureCalculationTypes.MultiMeasureOff;
				pPortion.MeasMultiSize = 0;
				pPortion.MeasMultiScale = 1.0;
				pPortion.MeasReportOption = ReportingTypes.ReportTypeReport;

				pPortion.MeasUseAcceptance = false;
				pPortion.MeasAcceptanceLo = 0;
				pPortion.MeasAcceptanceHi = 0;

				QuantParm.QuantMeasurements.MeasurementList.Add(pPortion);

				bStatus = PreExperiment(QuantParm);
				if (bStatus)
					bStatus = Calibrate(QuantParm);
				if (bStatus)
					bStatus = Predict(QuantParm, Spectrum, true);
				AnswerStr = QuantParm.QuantGeneral.AnswerList[0].ResultStr;
			}
			return bStatus;
		}

		/// <summary>
		/// One-shot centre-of-gravity measure under the fixed name "Center of gravity", reported
		/// with 3 decimals. Unlike the other helpers, it does not trim zero tail points first.
		/// </summary>
		public override bool DoCenterOfGravityMeasurement(
							IDataVector Spectrum, double PercentThreshold,
							double RegionStart, double RegionEnd,
							int BaselinePoints, double Baseline1Point, 
							double Baseline2Point, 
							out string AnswerStr)
		{
			bool bStatus = false;
			AnswerStr = "-1";
			UVQuantParamObject QuantParm = new UVQuantParamObject();
			if (QuantParm != null)
			{
				// do Pathlength stuff
				QuantParm.QuantPathlength.PathlengthType = PathlengthTypes.PathlengthNone;

				QuantParm.QuantComponents.ComponentList.Clear();
				QuantParm.QuantRegions.RegionList.Clear();
				QuantParm.QuantStandards.StandardList.Clear();
				QuantParm.QuantStandards.PredefinedStandardList.Clear();
				QuantParm.QuantComposites.CompositeList.Clear();

				QuantParm.QuantMeasurements.MeasurementList.Clear();

				// do General stuff
				QuantParm.QuantGeneral.UseComposites = true;

				QuantParm.QuantProcessing.ProcSmoothing = 0;
				QuantParm.QuantProcessing.ProcDerivativeOrder = 0;
				QuantParm.QuantProcessing.ProcSGPolyPoints = 3;
				QuantParm.QuantProcessing.ProcSGPolyOrder = 3;
				QuantParm.QuantProcessing.ProcNorrisGap = 0;
				QuantParm.QuantProcessing.ProcNorrisSegment = 1;
				QuantParm.QuantProcessing.ProcNegate = 0;

				// Do Measurement portion/stuff
				QuantMeasurement pPortion = new QuantMeasurement();
				pPortion.MeasName = ("Center of gravity");
				pPortion.MeasResultType = pPortion.MeasName;
				pPortion.MeasResultTypeTranslate = pPortion.MeasName;
				pPortion.MeasRegionType = MeasureRegionTypes.RegionTypeCenterOfGravity;
				pPortion.MeasRegionXStart = RegionStart;
				pPortion.MeasRegionXEnd = RegionEnd;

				// PercentThreshold goes into both the minimum and the maximum threshold.
				pPortion.MeasMinThreshold = PercentThreshold;
				pPortion.MeasMaxThreshold = PercentThreshold;
				// BaselinePoints 0 means no baseline and 1 a single point. Any other value,
				// including negatives, selects a two-point baseline.
				if (BaselinePoints == 0)
					pPortion.MeasRegBaselineType = BaselineTypes.BaselineNone;
				else if (BaselinePoints == 1)
					pPortion.MeasRegBaselineType = BaselineTypes.BaselineSingle;
				else
					pPortion.MeasRegBaselineType = BaselineTypes.BaselineTwoPoint;

				// Each baseline point is used as both the start and the end of its baseline range.
				pPortion.MeasRegBase1Start = Baseline1Point;			//  Choices are XStart, or Peak
				pPortion.MeasRegBase1End = Baseline1Point;				//  Choices are XStart, or Peak
				pPortion.MeasRegBase2Start = Baseline2Point;
				pPortion.MeasRegBase2End = Baseline2Point;

				pPortion.MeasInvalidResultValue = double.NaN;

				pPortion.MeasRegPeakConsecutivePts = 0;

				pPortion.MeasMultiSample = MultiMeasureCalculationTypes.MultiMeasureOff;
				pPortion.MeasMultiSize = 0;
				pPortion.MeasMultiScale = 1.0;
				pPortion.MeasDecimals = 3;
				pPortion.MeasReportOption = ReportingTypes.ReportTypeReport;
				pPortion.MeasUseAcceptance = false;
				pPortion.MeasAcceptanceLo = 0;
				pPortion.MeasAcceptanceHi = 0;

				QuantParm.QuantMeasurements.MeasurementList.Add(pPortion);

				bStatus = PreExperiment(QuantParm);
				if (bStatus)
					bStatus = Calibrate(QuantParm);
				if (bStatus)
					bStatus = Predict(QuantParm, Spectrum, true);
				AnswerStr = QuantParm.QuantGeneral.AnswerList[0].ResultStr;
			}

			return bStatus;
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// The new instance gets its state through Copy, which copies the base-class state.
		/// </summary>
		public override object Clone()
		{
			MeasureMethod copyObj = new MeasureMethod();
			if (copyObj != null)
			{	// Copy standard C# value type variables
				Copy(copyObj);
			}

			return copyObj;
		}

		/// <summary>
		/// Returns true only when the base copy succeeds and the target is a MeasureMethod; no
		/// state beyond the base copy is transferred.
		/// </summary>
		public override bool Copy(object TargetObject)
		{
			bool bStatus = false;

			if (base.Copy(TargetObject))
			{
                if (TargetObject != null && TargetObject is MeasureMethod)
				{
					bStatus = true;
				}
			}

			return bStatus;
		}
		#endregion
	}
}
