/*
 * Formats quantitative results for display and wraps spectrum-file input around the abstract
 * prediction methods that derived classes implement. The two public file-based methods read a
 * spectrum with SpaFileReader.makeObj and report a failed read through a new error list. Otherwise
 * they hand the loaded vector to an abstract overload and may write a spectrum back with
 * SpaFileWriter. MakeRepeatString works on one entry of a parameter object, picked by Type (1 for
 * measurement, 2 for composite, any other value for component) and by Index. It returns formatted
 * repeat values, result, uncertainty and limits, plus a pass, warning or fail verdict, through out
 * parameters, and for components it can also overwrite the stored answer with zero before judging
 * it.
 */
using System;
using System.Collections.Generic;
using DataVectorInterfaces;
using NorleriaDefines;
using CommandInterfaces;
using Quant.Properties;
using DataVectorResources;
using DataContainers;
using DataFileIO;



namespace Quant {
    /// <summary>
    /// BaseQuantMethod.cs -- Base part of the Quant Method class library.
    /// This module is the base of all of the quantitative analysis methods.
    /// </summary>


    //==========================================================================
    #region Quant Results, Models, Rules, and Method interfaces
    //==========================================================================
    public abstract partial class BaseQuantMethod : QuantInterfaces.IQuantMethodInterface, ICloneable {        
        //
        //--------------------------------------------------------------------------------------------------
        #region ICloneable Members
        public abstract bool Predict( IDataVector DataVector );
        #endregion
        //--------------------------------------------------------------------------------------------------
        #region IQuantMethodInterface Members
        //
        public abstract bool Predict( QuantInterfaces.IQuantParameters QuantParmObject, IDataVector DataVector, bool DoReport );
        /// <summary>
        /// Passes the original vector and the vector to predict on as separate arguments, so the
        /// implementation receives both.
        /// </summary>
        public abstract bool Predict( QuantInterfaces.IQuantParameters QuantParmObject, IDataVector DataVectorOrig, 
            IDataVector DataVector, bool DoReport );
        /// <summary>
        /// This overload and the ones after it return messages through an out error list alongside
        /// the success flag. PredictMakeX calls the four-argument form that has DoReport and
        /// ErrorList.
        /// </summary>
        public abstract bool Predict( IDataVector Spectrum, out List<string> ErrorList );
        public abstract bool Predict( QuantInterfaces.IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport, out List<string> ErrorList );
        public abstract bool Predict( QuantInterfaces.IQuantParameters QuantParmObject, IDataVector SpectrumOrig, 
            IDataVector Spectrum, bool DoReport, out List<string> ErrorList );

        /// <summary>
        /// Vector-in, vector-out form implemented by each derived method. The file-based overload
        /// below depends on it to fill SpectrumOutput and ErrorList.
        /// </summary>
        public abstract bool ResidualAtmosSpectrum( QuantInterfaces.IQuantParameters QuantParmObject, IDataVector SpectrumInput, out IDataVector SpectrumOutput, out List<string> ErrorList );
        /// <summary>
        /// Reads the input spectrum from file and delegates to the abstract overload. It writes the
        /// output only when that call succeeds and OutputFileName is non-null and non-empty, so an
        /// empty name just skips writing. The return value is the delegate's success flag and says
        /// nothing about the write.
        /// </summary>
        public bool ResidualAtmosSpectrum( QuantInterfaces.IQuantParameters QuantParmObject, string SpectrumFileName, string OutputFileName, out List<string> ErrorList )
        {
            IDataVector SpectrumInput = null;

            // makeObj signals a failed read by returning null, which the next test checks.
            SpectrumInput = SpaFileReader.makeObj(SpectrumFileName);
            if (SpectrumInput == null)
            {
                // ErrorList is an out parameter, so this early return must create it. It holds
                // only the read-failure message, built from the IDS_UnableToReadSpectrum resource
                // with the file name inserted.
                ErrorList = new List<string>();
                ErrorList.Add(string.Format(Properties.Resources.IDS_UnableToReadSpectrum, SpectrumFileName));
                return false;
            }

            IDataVector SpectrumOutput = null;
            // From here on ErrorList is whatever the abstract overload assigns, so its messages
            // reach the caller unchanged.
            bool Success = ResidualAtmosSpectrum(QuantParmObject, SpectrumInput, out SpectrumOutput, out ErrorList);

		    // Writing depends on Success, so a failed residual calculation never produces an
		    // output file.
		    if (Success && OutputFileName != null && OutputFileName.Length > 0)
		    {
                // The output is cast to IRSpectra for the writer; an output vector of any other
                // type would make this cast throw InvalidCastException.
                SpaFileWriter.writeFile(OutputFileName, (IRSpectra)SpectrumOutput);
		    }
            return Success;
        }

        /// <summary>
        /// Loads a spectrum, replaces an implicit X axis with an explicit array of X values, runs
        /// the DoReport prediction overload with an error list, and writes the spectrum to a fixed
        /// file when bWriteFile is set. It returns the prediction's success. A read failure returns
        /// false with a one-message error list, and no prediction runs.
        /// </summary>
        public bool PredictMakeX( QuantInterfaces.IQuantParameters QuantParmObject, string SpectrumFileName, bool DoReport,
            bool bWriteFile, out List<string> ErrorList )
        {
            IDataVector SpectrumOrig = null;

            SpectrumOrig = SpaFileReader.makeObj( SpectrumFileName );
            if ( SpectrumOrig == null )
            {
                // Same out-parameter rule as in ResidualAtmosSpectrum: the list is created here
                // because the method returns before any prediction fills it.
                ErrorList = new List<string>();
                ErrorList.Add( string.Format( Properties.Resources.IDS_UnableToReadSpectrum, SpectrumFileName ) );
                return false;
            }
            IVectorAxis Yaxis = null;
            IVectorAxis Xaxis = null;
            // Spectrum and SpectrumOrig hold the same reference, so the axis work below, the
            // prediction and the optional write all act on one object.
            IDataVector Spectrum = SpectrumOrig; // == IRSpectra
            // Both axes come back through ref arguments. The code that follows uses Xaxis and
            // Yaxis directly, so it expects the spectrum to have both axes.
            Spectrum.GetAxisByType(DimensionTypes.YAxis, ref Yaxis);
		    Spectrum.GetAxisByType(DimensionTypes.XAxis, ref Xaxis);
            double [] YData = null;
            // Only an X axis described by First and Last alone is converted; an axis that already
            // carries explicit data is passed to Predict as it is.
            if ( Xaxis.ImplicitData )
            {
                // The Y array supplies the point count, so the new X array has exactly one value
                // per Y value.
                Yaxis.GetData( ref YData );
                int NumDataPts = YData.GetLength(0);
                double FirstX = Xaxis.First;
			    double LastX = Xaxis.Last;
                double [] XData = new double[NumDataPts];
                for (int Index= 0; Index < NumDataPts; Index++)
			    {
				    // Evenly spaced values from FirstX to LastX inclusive. For example FirstX
				    // 4000, LastX 400 and 5 points give a step of (400 - 4000) / 4 = -900 and
				    // values 4000, 3100, 2200, 1300, 400.
				    XData[Index] = FirstX + Index*((LastX-FirstX)/(NumDataPts-1));
			    }
			    // Clearing ImplicitData and storing XData both happen before Predict, so the
			    // prediction is called with the axis in its explicit form.
			    Xaxis.ImplicitData = false;
                Xaxis.SetData(XData);
            }

            // ErrorList is assigned here on every path that reaches this line, including a failed
            // prediction.
            bool Success = Predict( QuantParmObject, Spectrum, DoReport, out ErrorList );

    		
    		//------------------------ At this point compare defined X vs. implicit x-Axis
            if (bWriteFile )
            {
                // Writes the same object that was passed to Predict, including any explicit X data
                // set above, to a fixed path.
                SpaFileWriter.writeFile("c:\\My documents\\glr_MyTest.spa", (IRSpectra)SpectrumOrig);
            }

            return Success;
        }

        /// <summary>
        /// Formats one entry of QuantParm for display. RepeatAns joins every stored repeat value,
        /// and ResultStr and the limit strings use the chosen decimal count. UncertaintyStr uses
        /// one extra decimal or a percentage. PassFailStr is the localized verdict while
        /// UntransPassFailStr is the fixed English word. RepeatComplete tells whether enough
        /// repeats are stored.
        /// </summary>
        private void MakeRepeatString(QuantFileFormat.UVQuantParamObject QuantParm, int Type, int Index,
            bool AlwaysPass, out string RepeatAns, out string ResultText, out string ResultStr, out double ResultAns,
            out string UncertaintyStr, out double UncertaintyAns,
            out string PassFailStr, out string UntransPassFailStr,
            out string PassFailLowerStr, out string PassFailUpperStr,
            out string WarningLowerStr, out string WarningUpperStr,
            out double StdDevAns,
            out int Decimals, out bool RepeatComplete )
        {
            // Every out value gets a default first, so anything a branch does not set stays an
            // empty string, zero or a NaN uncertainty. PassFailStr stays empty when the entry uses
            // neither acceptance nor warning limits.
            RepeatAns = "";
    	    ResultStr="";
    	    ResultText="";
    	    ResultAns = 0.0;
			UncertaintyStr="";
			UncertaintyAns = double.NaN;
			PassFailStr="";
			UntransPassFailStr = "";
			PassFailLowerStr="";
			PassFailUpperStr="";
			WarningLowerStr="";
			WarningUpperStr="";
    	    StdDevAns=0.0;
    	    Decimals = 0;
    	    RepeatComplete = false;
    	    int NumRepeat;


    	    // Total repeat results expected. For example 3 replicates and 2 multiplets give 3 + 2
    	    // - 1 = 4, so RepeatComplete becomes true once four or more results are stored.
    	    int RepeatScans = QuantParm.QuantGeneral.SampleReplicates + 
				QuantParm.QuantGeneral.SampleMultiplets - 1;
    	    
    	    //-------- Begin with result for a measurement
    	    if ( Type == 1 )
    	    {
    		    // Digit source: a YQntDigitUse of zero takes the entry's own decimals, and any
    		    // other value takes the global YDigits.
    		    if (DataVectorStrings.YQntDigitUse == 0)
    		    {
    			    Decimals = QuantParm.QuantMeasurements.MeasurementList[Index].MeasDecimals;
    		    }
    		    else
    		    {
    			    Decimals = DataVectorStrings.YDigits;
    		    }
    		    // A value of -100 means the digit count is taken from the predicted Y axis instead
    		    // of a fixed number.
    		    if( Decimals == -100 )
    		    {
    			    Decimals = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.YPred, DimensionTypes.YAxis);
    		    }
    		    // Clamping to 0..8 keeps the format strings within f0 to f8, and f9 for the
    		    // uncertainty format.
    		    if (Decimals < 0 )
    		    {
    			    Decimals = 0;
    		    }
    		    else if ( Decimals > 8 )
    		    {
    			    Decimals = 8;
    		    }
			    // For example Decimals 3 gives "f3", so 12.34567 prints as 12.346, while the
			    // uncertainty gets "f4", one digit more.
			    string NumFormatString = "f" + Decimals.ToString();
			    string NumFormatStrPlus1 = "f" + (Decimals+1).ToString();
    		    NumRepeat = QuantParm.QuantMeasurements.MeasurementList[Index].SampleRepeatResults.Count;
    		    // The test is at least, not equal, so extra stored repeats still count as
    		    // complete.
    		    if ( NumRepeat >= RepeatScans )
    		    {
    			    RepeatComplete = true;
    		    }
    		    // Repeats are joined with two spaces, as in "1.234  1.240  1.229". They use the
    		    // current culture, so their decimal separator can differ from the
    		    // invariant-culture result and limit strings.
    		    for ( int RepeatNum = 0;RepeatNum < NumRepeat;RepeatNum++ )
    		    {
                    double RepeatAnswer = QuantParm.QuantMeasurements.MeasurementList[Index].SampleRepeatResults[RepeatNum];
    			    if ( RepeatNum > 0 )
    			    {
        				RepeatAns = RepeatAns + "  ";
				    }
        			RepeatAns = RepeatAns + RepeatAnswer.ToString(NumFormatString, System.Globalization.CultureInfo.CurrentCulture );
    		    }
                ResultAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult;
                ResultStr = ResultAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);

                double Uncertainty = QuantParm.QuantMeasurements.MeasurementList[Index].MeasUncertaintyResult;
                // A negative or NaN uncertainty counts as absent, leaving UncertaintyStr empty and
                // UncertaintyAns NaN.
                if ( Uncertainty >= 0.0 && !double.IsNaN(Uncertainty ) )
                {
                    UncertaintyAns = Uncertainty;
                    UncertaintyStr = UncertaintyAns.ToString(NumFormatStrPlus1, System.Globalization.CultureInfo.InvariantCulture);
                }

                // With both limit sets the verdict is tested in this order: AlwaysPass, then NaN,
                // then acceptance, then warning. A result outside acceptance therefore reads Fail
                // even if it is also outside the warning range. Example: acceptance 0 to 10 and
                // warning 2 to 8 give Warning for 9, Fail for 11 and Pass for 5.
                if (QuantParm.QuantMeasurements.MeasurementList[Index].MeasUseAcceptance &&
                    QuantParm.QuantMeasurements.MeasurementList[Index].MeasUseWarning)
                {
                    double TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceLo;
                    PassFailLowerStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
                    TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceHi;
                    PassFailUpperStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);

                    TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningLo;
                    WarningLowerStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
                    TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningHi;
                    WarningUpperStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
        			// AlwaysPass overrides every check, even a NaN answer, while the limit strings
        			// above are still filled for display.
        			if ( AlwaysPass )
                    {
                        PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                    }
				    else if ( Double.IsNaN( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult ) )
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult < QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceLo )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
				    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult > QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceHi )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
                    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult < QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningLo )
                    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					}
                    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult > QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningHi )
                    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					}
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
				}
                else if (QuantParm.QuantMeasurements.MeasurementList[Index].MeasUseAcceptance)
                {
                    double TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceLo;
                    PassFailLowerStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
                    TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceHi;
                    PassFailUpperStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
        			if ( AlwaysPass )
                    {
                        PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                    }
				    else if ( Double.IsNaN( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult ) )
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult < QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceLo )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
				    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult > QuantParm.QuantMeasurements.MeasurementList[Index].MeasAcceptanceHi )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
                }
                else if (QuantParm.QuantMeasurements.MeasurementList[Index].MeasUseWarning)
                {
                    double TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningLo;
                    WarningLowerStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
                    TempAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningHi;
                    WarningUpperStr = TempAns.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
			        if ( AlwaysPass )
                    {
                        PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                    }
				    else if ( Double.IsNaN( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult ) )
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult < QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningLo )
				    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
				        }
				    else if ( QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerResult > QuantParm.QuantMeasurements.MeasurementList[Index].MeasWarningHi )
				    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
                }
                // The standard deviation is returned as a number only, with no formatted string.
                StdDevAns = QuantParm.QuantMeasurements.MeasurementList[Index].MeasAnswerStdDev;
            }
    	    //-------- Continue with result for a composite
    	    else if ( Type == 2 )
    	    {
				// Composites use the same digit rules as measurements, including the -100 lookup
				// and the 0..8 clamp.
				if ( DataVectorStrings.YQntDigitUse == 0 )
                {
					Decimals = QuantParm.QuantComposites.CompositeList[Index].CompositeDecimals;
				}
				else
                {
					Decimals = DataVectorStrings.YDigits;
				}
				if ( Decimals == -100 )
                {
					Decimals = DataVectorStrings.GetNumDigitsForAxis(AxisTypes.YPred, DimensionTypes.YAxis);
				}
				if ( Decimals < 0 )
                {
					Decimals = 0;
				}
				else if ( Decimals > 8 )
                {
					Decimals = 8;
				}
                string NumFormatString = "f" + Decimals.ToString();
                string NumFormatStrPlus1 = "f" + (Decimals+1).ToString();
                // A percentage uncertainty always has two decimals, whatever Decimals is.
                string NumFormatStrPercent = "f" + 2;
    		    NumRepeat = QuantParm.QuantComposites.CompositeList[Index].SampleRepeatResults.Count;
    		    if ( NumRepeat >= RepeatScans )
    		    {
    			    RepeatComplete = true;
    		    }
    		    // A non-empty CompositeAnswerString takes precedence over numbers. The repeat
    		    // texts from SampleRepeatString are joined instead of the numeric repeats, and
    		    // ResultText carries the string. The method then returns before uncertainty and
    		    // limits, so those outputs keep their defaults.
    		    string ErrorString = QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerString;
    		    if ( ErrorString != null && ErrorString.Length > 0 )
    		    {
    			    for ( int RepeatNum = 0; RepeatNum < NumRepeat; RepeatNum++ )
    			    {
						if ( RepeatNum > 0 )
                        {
							RepeatAns = RepeatAns + "  ";
						}
						// SampleRepeatString is read up to the count of SampleRepeatResults, so it
						// needs at least that many entries.
						RepeatAns = RepeatAns + QuantParm.QuantComposites.CompositeList[Index].SampleRepeatString[RepeatNum];
    			    }
				    // ResultAns gets a fixed constant and ResultStr stays empty, so on this path
				    // only ResultText carries the result.
				    ResultAns = -7.049325e+06;
				    ResultStr = "";
    				ResultText = QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerString;
				    StdDevAns = 0.0;
        			return;
    		    }
                for ( int RepeatNum = 0; RepeatNum < NumRepeat; RepeatNum++ )
                {
                    double RepeatAnswer = QuantParm.QuantComposites.CompositeList[Index].SampleRepeatResults[RepeatNum];
			        if ( RepeatNum > 0 )
                    {
						RepeatAns = RepeatAns + "  ";
					}
					RepeatAns = RepeatAns + RepeatAnswer.ToString(NumFormatString, System.Globalization.CultureInfo.CurrentCulture);
                }
                ResultAns = QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult;
                ResultStr = ResultAns.ToString( NumFormatString, System.Globalization.CultureInfo.InvariantCulture );
				// ResultText is blank on the numeric path, so callers can tell the two composite
				// outcomes apart by it.
				ResultText = "";

                // An FRatioAsUncertainty value of 2 turns UncertaintyStr from an absolute value
                // into a percentage of the result; UncertaintyAns stays absolute.
                int FRatioAsUncertainty = QuantParm.QuantGeneral.FRatioAsUncertainty;
                double Uncertainty = QuantParm.QuantComposites.CompositeList[Index].CompositeUncertaintyResult;
			    if ( Uncertainty >= 0.0 && !double.IsNaN( Uncertainty ) )
                {
                    UncertaintyAns = Uncertainty;
                    UncertaintyStr = UncertaintyAns.ToString(NumFormatStrPlus1, System.Globalization.CultureInfo.InvariantCulture);
				    if (FRatioAsUncertainty == 2)
                    {
						if (ResultAns != 0)
                        {
							// Example: an uncertainty of 0.05 on a result of 2.0 gives 100 * 0.05
							// / 2.0 = 2.5, shown as "2.50". A negative result gives a negative
							// percentage.
							double UncertaintyPercent = 100.0 * UncertaintyAns / ResultAns;
							UncertaintyStr = UncertaintyPercent.ToString(NumFormatStrPercent, System.Globalization.CultureInfo.InvariantCulture);
						}
						else
                        {
							// A zero result leaves the percentage blank instead of dividing by
							// zero.
							UncertaintyStr = "";
						}
					}
                }

                // Same verdict order as for measurements, with the composite's own limits and
                // answer.
                if (QuantParm.QuantComposites.CompositeList[Index].CompositeUseAcceptance &&
                    QuantParm.QuantComposites.CompositeList[Index].CompositeUseWarning)
			    {
				    double CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceLo;
                    PassFailLowerStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
				    CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceHi;
                    PassFailUpperStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);

				    CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeWarningLo;
                    WarningLowerStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
				    CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeWarningHi;
                    WarningUpperStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
        			if ( AlwaysPass )
                    {
                         PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                   }
				    else if ( Double.IsNaN( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult ))
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult < 
						QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceLo )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
				    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult > 
						QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceHi )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
                    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult < 
						QuantParm.QuantComposites.CompositeList[Index].CompositeWarningLo )
                    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
				        }
                    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult > 
						QuantParm.QuantComposites.CompositeList[Index].CompositeWarningHi )
				    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
			    }
			    else if (QuantParm.QuantComposites.CompositeList[Index].CompositeUseAcceptance)
			    {
				    double CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceLo;
                    PassFailLowerStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
				    CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceHi;
                    PassFailUpperStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
			        if ( AlwaysPass )
                    {
                        PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                   }
				    else if ( Double.IsNaN( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult ))
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult < 
						QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceLo )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
				    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult > 
						QuantParm.QuantComposites.CompositeList[Index].CompositeAcceptanceHi )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
                }
                else if(QuantParm.QuantComposites.CompositeList[Index].CompositeUseWarning)
                {
                    double CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeWarningLo;
                    WarningLowerStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
					CompositeAcceptSetting = QuantParm.QuantComposites.CompositeList[Index].CompositeWarningHi;
                    WarningUpperStr = CompositeAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
			        if ( AlwaysPass )
                    {
                         PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                   }
				    else if ( Double.IsNaN( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult ))
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult < 
						QuantParm.QuantComposites.CompositeList[Index].CompositeWarningLo )
                    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
				        }
				    else if ( QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerResult > 
						QuantParm.QuantComposites.CompositeList[Index].CompositeWarningHi )
				    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
                }
                // The standard deviation is copied unformatted, as in the measurement branch.
                StdDevAns = QuantParm.QuantComposites.CompositeList[Index].CompositeAnswerStdDev;
            }
    	    else
    	    {
    		    // Components have no -100 lookup, so a -100 setting clamps to 0 decimals here.
    		    if (DataVectorStrings.YQntDigitUse == 0)
    		    {
    			    Decimals = QuantParm.QuantComponents.ComponentList[Index].ComponentDecimals;
    		    }
    		    else
    		    {
    			    Decimals = DataVectorStrings.YDigits;
    		    }
    		    if (Decimals < 0 )
    		    {
    			    Decimals = 0;
    		    }
    		    else if ( Decimals > 8 )
    		    {
    			    Decimals = 8;
    		    }
                string NumFormatString = "f" + Decimals.ToString();
                string NumFormatStrPlus1 = "f" + (Decimals+1).ToString();
                string NumFormatStrPercent = "f" + 2;
    		    NumRepeat = QuantParm.QuantComponents.ComponentList[Index].SampleRepeatResults.Count;
    		    if ( NumRepeat >= RepeatScans )
    		    {
    			    RepeatComplete = true;
    		    }
    		    for ( int RepeatNum = 0;RepeatNum < NumRepeat;RepeatNum++ )
    		    {
                    double RepeatAnswer = QuantParm.QuantComponents.ComponentList[Index].SampleRepeatResults[RepeatNum];
    			    if ( RepeatNum > 0 )
    			    {
        				RepeatAns = RepeatAns + "  ";
				    }
        			RepeatAns = RepeatAns + RepeatAnswer.ToString(NumFormatString, System.Globalization.CultureInfo.CurrentCulture );
    		    }
                ResultAns = QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult;
                // These adjustments apply only when TQMethodType is 0, and they write the new
                // value back into ComponentAnswerResult. The pass/fail tests below read that
                // stored field, so they judge the adjusted value, and the change remains in
                // QuantParm after this call.
                if ( QuantParm.QuantGeneral.TQMethodType == 0 )
                {
                    if (QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 2 || 
                        QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 3 )
                    {
                        // Report types 2 and 3 clamp negative answers to zero, so -0.03 becomes
                        // 0.0 and prints as 0.000 with three decimals.
                        if (ResultAns < 0.0)
                        {
                            ResultAns = 0.0;
                            QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult = ResultAns;
                        }
                    }
                }
                int FRatioAsUncertainty = QuantParm.QuantGeneral.FRatioAsUncertainty;
                double Uncertainty = QuantParm.QuantComponents.ComponentList[Index].ComponentUncertaintyResult;
			    // The uncertainty-based adjustments sit inside this block, so they are skipped
			    // when the uncertainty is negative or NaN.
			    if ( Uncertainty >= 0.0 && !double.IsNaN( Uncertainty ) )
                {
                    UncertaintyAns = Uncertainty;
                    UncertaintyStr = UncertaintyAns.ToString(NumFormatStrPlus1, System.Globalization.CultureInfo.InvariantCulture);
				    // The percentage is computed before the zeroing below, so it reflects the
				    // answer before any zeroing. A result already clamped to zero above leaves the
				    // percentage blank.
				    if (FRatioAsUncertainty == 2)
                    {
						if (ResultAns != 0)
                        {
							double UncertaintyPercent = 100.0 * UncertaintyAns / ResultAns;
							UncertaintyStr = UncertaintyPercent.ToString(NumFormatStrPercent, System.Globalization.CultureInfo.InvariantCulture);
						}
						else
                        {
							UncertaintyStr = "";
						}
					}


                    if ( QuantParm.QuantGeneral.TQMethodType == 0 )
                    {
                        // Report types 4 and 5 zero any answer below one uncertainty. For example
                        // a result of 0.15 with an uncertainty of 0.2 becomes 0.
                        if (QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 4 || 
                            QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 5 )
                        {
                            if (ResultAns < UncertaintyAns )
                            {
                                ResultAns = 0.0;
                                QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult = ResultAns;
                            }
                        }
                        else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 11 ||
                          QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 12 ||
                          QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 13 ||
                          QuantParm.QuantComponents.ComponentList[Index].ComponentReportType == 14 )
                        {
                            // Detection multiplier fallback: a per-component value below 0.1 gives
                            // way to the general DetectionMultFactor, and any value still outside
                            // 0.25 to 200 is replaced by 2.5.
                            double DetMult = QuantParm.QuantComponents.ComponentList[Index].ComponentDetectionLevelMult;
                            if ( DetMult < 0.1 )
                            {
                                DetMult = QuantParm.QuantGeneral.DetectionMultFactor;
                            }
                            if ( DetMult < 0.25 || DetMult > 200.0 )
                            {
                                DetMult = 2.5;
                            }
                            if ( QuantParm.QuantGeneral.TQMethodType == 30 )
                            {
                                DetMult = 1.5;
                            }
                            // Example: a component multiplier of 0.05 falls back to a general
                            // factor of 3.0. With an uncertainty of 0.2 the threshold is 0.6, so
                            // 0.5 is zeroed and 0.7 is kept. A general factor of 0 becomes 2.5,
                            // giving a threshold of 0.5.
                            if (ResultAns < DetMult*UncertaintyAns )
                            {
                                ResultAns = 0.0;
                                QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult = ResultAns;
                            }
                        }
                    }
                }
                // The string is formatted only after every adjustment, so ResultStr matches the
                // stored answer, which may have been zeroed.
                ResultStr = ResultAns.ToString( NumFormatString, System.Globalization.CultureInfo.InvariantCulture );

                // Same verdict order as for measurements. Because it reads the stored answer, a
                // zeroed component is judged as 0.
                if (QuantParm.QuantComponents.ComponentList[Index].ComponentUseAcceptance &&
                    QuantParm.QuantComponents.ComponentList[Index].ComponentUseWarning )
			    {
				    double ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceLo;
                    PassFailLowerStr = ComponentAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
				    ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceHi;
                    PassFailUpperStr = ComponentAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);

				    ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentWarningLo;
                    WarningLowerStr = ComponentAcceptSetting.ToString( NumFormatString, System.Globalization.CultureInfo.InvariantCulture );
				    ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentWarningHi;
                    WarningUpperStr = ComponentAcceptSetting.ToString( NumFormatString, System.Globalization.CultureInfo.InvariantCulture );
			        if ( AlwaysPass )
                    {
                         PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                   }
				    else if ( Double.IsNaN( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult ))
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult < 
						QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceLo )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
				    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult > 
						QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceHi )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
                    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult < 
						QuantParm.QuantComponents.ComponentList[Index].ComponentWarningLo )
                    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
				        }
                    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult > 
						QuantParm.QuantComponents.ComponentList[Index].ComponentWarningHi )
				    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
			    }
			    else if (QuantParm.QuantComponents.ComponentList[Index].ComponentUseAcceptance)
			    {
				    // Acceptance-only component limits: out of range is Fail, and the warning
				    // limit strings stay empty.
				    double ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceLo;
                    PassFailLowerStr = ComponentAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
				    ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceHi;
                    PassFailUpperStr = ComponentAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
			        if ( AlwaysPass )
                    {
                         PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                   }
				    else if ( Double.IsNaN( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult ))
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult < 
						QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceLo )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
				    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult > 
						QuantParm.QuantComponents.ComponentList[Index].ComponentAcceptanceHi )
				    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
                }
                else if(QuantParm.QuantComponents.ComponentList[Index].ComponentUseWarning)
                {
                    // Warning-only component limits: out of range is Warning, and Fail comes only
                    // from a NaN answer.
                    double ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentWarningLo;
                    WarningLowerStr = ComponentAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
					ComponentAcceptSetting = QuantParm.QuantComponents.ComponentList[Index].ComponentWarningHi;
                    WarningUpperStr = ComponentAcceptSetting.ToString(NumFormatString, System.Globalization.CultureInfo.InvariantCulture);
			        if ( AlwaysPass )
                    {
                         PassFailStr = Properties.Resources.IDS_Pass;
					    UntransPassFailStr = "Pass";
                   }
				    else if ( Double.IsNaN( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult ))
                    {
						PassFailStr = Properties.Resources.IDS_Fail;
						UntransPassFailStr = "Fail";
        			}
				    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult < 
						QuantParm.QuantComponents.ComponentList[Index].ComponentWarningLo )
                    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
				        }
				    else if ( QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerResult > 
						QuantParm.QuantComponents.ComponentList[Index].ComponentWarningHi )
				    {
						PassFailStr = Properties.Resources.IDS_Warn;
						UntransPassFailStr = "Warning";
					    }
                    else
                    {
						PassFailStr = Properties.Resources.IDS_Pass;
						UntransPassFailStr = "Pass";
					}
                }
                // The standard deviation is returned unformatted and is not changed by the zeroing
                // above.
                StdDevAns = QuantParm.QuantComponents.ComponentList[Index].ComponentAnswerStdDev;
            }
            return;
        }
        #endregion
    }
    #endregion
}
