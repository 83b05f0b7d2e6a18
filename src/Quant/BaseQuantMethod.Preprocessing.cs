/*
 * Converts concentrations between a method's standard and prediction forms, runs the preprocessing
 * pipeline applied to a spectrum before quantitation, reports a location for a component's region
 * or a measurement, and expands packed region error codes into messages. Every public method casts
 * its IQuantParameters to UVQuantParamObject and reads its settings from that object.
 * PreprocessSpectrum also writes back into that object: header pathlengths, reference slope,
 * intercept and offset, the subtract factor that was applied, and PCR region, weight and zero
 * values. Callers that need those values should read them after the call. The only error path that
 * is shared is the ErrorList of localized messages.
 */
using System;
using System.Collections.Generic;
using QuantInterfaces;
using DataVectorInterfaces;
using DataVectorOperations;
using DataVectorBaseItems;
using DataFileIO;
using ParamObj;
using QuantFileFormat;
using GarviRio;
using DataContainers;
using BasicMathOperations;
using EquationParser;
using CommandInterfaces;

namespace Quant
    {
    public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
        {

        /// <summary>
        /// Rescales a standard's concentration by pathlength, but only when PathlengthType is
        /// EntireRegion; every other pathlength type leaves UpdatedConc equal to Conc, and the
        /// method returns true on every path.
        /// </summary>
        public bool UnCorrectConcForStd(
            IQuantParameters QuantParamObject,
            int Component, double Path, double Conc, out double UpdatedConc)
            {
            bool returnValue = true;
            UVQuantParamObject QuantParam = QuantParamObject as UVQuantParamObject;

            // Seeding the out value with Conc means any branch that applies no factor returns the
            // input unchanged.
            UpdatedConc = Conc;

            switch (QuantParam.QuantPathlength.PathlengthType)
                {
                case PathlengthTypes.EntireRegion:
                    // Constituent-ratio methods normalize to the reference pathlength: with
                    // ReferencePathlength 0.1, Path 0.05 and Conc 3 the result is 3 * (0.1 / 0.05)
                    // = 6.
                    if (QuantParam.QuantGeneral.TQMethodType == (int)TQMethodTypeEnum.ConstituentRatio)
                        {
                        // A reference pathlength that is not positive skips the scaling. Otherwise
                        // the divisor is the first positive value of the Path argument,
                        // CurrentPathlength and DefaultPathlength, taken in that order. If none of
                        // them is positive the concentration is left as is.
                        if (QuantParam.QuantPathlength.ReferencePathlength > 0)
                            {
                            if (Path > 0)
                                UpdatedConc *= ( QuantParam.QuantPathlength.ReferencePathlength / Path );
                            else if (QuantParam.QuantPathlength.CurrentPathlength > 0)
                                UpdatedConc *= ( QuantParam.QuantPathlength.ReferencePathlength / QuantParam.QuantPathlength.CurrentPathlength );
                            else if (QuantParam.QuantPathlength.DefaultPathlength > 0)
                                UpdatedConc *=
                                    (QuantParam.QuantPathlength.ReferencePathlength /
                                    QuantParam.QuantPathlength.DefaultPathlength);
                            }
                        }
                    else if (QuantParam.MethodType != (int)QuantMethodTypeEnum.RationalReflectance)
                        {
                        if (Path > 0)
                            {
                            UpdatedConc /= Path;
                            }
                        else if (QuantParam.QuantPathlength.CurrentPathlength > 0)
                            {
                            UpdatedConc /= QuantParam.QuantPathlength.CurrentPathlength;
                            }
                        }
                    break;
                // These pathlength types need no concentration change here, so they fall through
                // with UpdatedConc still equal to Conc.
                case PathlengthTypes.None:
                    break;
                case PathlengthTypes.AutomaticCalculation:
                    break;
                case PathlengthTypes.CustomMethod:
                    break;
                case PathlengthTypes.DataPoint:
                    break;
                case PathlengthTypes.MSC:
                    break;
                case PathlengthTypes.SNV:
                    break;
                }
            return returnValue;
            }


        /// <summary>
        /// Converts a concentration from the component's standard units to its prediction units.
        /// The two multipliers are base-10 exponents, and conversions between the Molarity and
        /// Mass/Volume groups use the molecular weight. The method returns true in every case, so
        /// callers must look at UpdatedConc for the -1000 value to detect a conversion that could
        /// not be made.
        /// </summary>
        public bool UnitCorrect(IQuantParameters QuantParamObject, int Component, double Conc, out double UpdatedConc)
            {
            bool returnValue = true;
            UVQuantParamObject QuantParam = QuantParamObject as UVQuantParamObject;

            UpdatedConc = Conc;
            // Three outcomes follow from the two unit groups: both set means convert, exactly one
            // set means -1000, and neither set lets Conc pass through unchanged.
            if (QuantParam.QuantComponents.ComponentList[Component].ComponentUnitStdGroup != "None" &&
                QuantParam.QuantComponents.ComponentList[Component].ComponentUnitPredictionGroup != "None")
                {
                double StdMultiplier = QuantParam.QuantComponents.ComponentList[Component].ComponentUnitStdMultiplier;
                double PredMultiplier = QuantParam.QuantComponents.ComponentList[Component].ComponentUnitPredictionMultiplier;
                if (QuantParam.QuantComponents.ComponentList[Component].ComponentUnitStdGroup ==
                    QuantParam.QuantComponents.ComponentList[Component].ComponentUnitPredictionGroup)
                    {
                    // Within one group the multipliers act as powers of ten: Std -3 and Pred 0
                    // give 10^0 / 10^-3 = 1000, so a concentration of 2 becomes 2000.
                    StdMultiplier = Math.Pow( 10 , StdMultiplier );
                    PredMultiplier = Math.Pow( 10 , PredMultiplier );
                    UpdatedConc *= ( PredMultiplier / StdMultiplier );
                    }
                else
                    {
                    double MW = QuantParam.QuantComponents.ComponentList[Component].ComponentMolecularWeight;
                    // The exponents are turned into powers of ten only when MW is positive. When
                    // it is not, both cross-group branches below overwrite the result with -1000,
                    // so the raw exponents never reach the arithmetic.
                    if (MW > 0)
                        {
                        StdMultiplier = Math.Pow( 10 , StdMultiplier );
                        PredMultiplier = Math.Pow( 10 , PredMultiplier );
                        }
                    // Molarity to mass per volume multiplies by MW: with both exponents 0 and MW
                    // 58.44, a concentration of 0.1 becomes 5.844.
                    if (QuantParam.QuantComponents.ComponentList[Component].ComponentUnitStdGroup == "Molarity" &&
                        QuantParam.QuantComponents.ComponentList[Component].ComponentUnitPredictionGroup == "Mass/Volume")
                        {
                        if (MW > 0)
                            UpdatedConc *= ( PredMultiplier * MW / StdMultiplier );
                        else
                            UpdatedConc = -1000;
                        }
                    else if (QuantParam.QuantComponents.ComponentList[Component].ComponentUnitStdGroup == "Mass/Volume" &&
                        QuantParam.QuantComponents.ComponentList[Component].ComponentUnitPredictionGroup == "Molarity")
                        {
                        if (MW > 0)
                            UpdatedConc *= ( PredMultiplier / ( StdMultiplier * MW ) );
                        else
                            UpdatedConc = -1000;
                        }
                    }
                }
            else if (QuantParam.QuantComponents.ComponentList[Component].ComponentUnitStdGroup != "None" ||
                     QuantParam.QuantComponents.ComponentList[Component].ComponentUnitPredictionGroup != "None")
                {
                UpdatedConc = -1000;
                }
            return returnValue;
            }


        /// <summary>
        /// Works on a copy of Spectrum through a fixed order of steps: y-axis conversion,
        /// resampling to unit spacing, pathlength scaling, then reference or automatic subtraction.
        /// After that comes one of atmospheric PCR setup, pathlength scaling, SNV or MSC, followed
        /// by smoothing or a derivative and an optional SNV after the derivative. Failing steps set
        /// the result to false and may append localized messages to ErrorList.
        /// </summary>
        public bool PreprocessSpectrum(IQuantParameters QuantParamObject, bool DoMeasure, IDataVector Spectrum, double Path, out IDataVector UpdatedSpectrum, ref List<string> ErrorList)
            {
            bool returnValue = true;

            // ExtractZerodAtEnd is passed to ExtractPathlengthPoint. It is true for the DataPoint
            // pathlength lookup and false for the sample and reference lookups used by background
            // pathlength scaling.
            bool RegionsPresent = false, ExtractZerodAtEnd = true;
            int NumPoints = 0, RegionCount = 0, NumRefPoints = 0;
            int ord, val1, val2;

            double Start = 0, End = 0, Interval = 0, SpectrumPathlength, val3;
            double[] xs = null, ys = null;
            DataVectorInterfaces.IVectorAxis XAxis = null;
            IDataVector RefSpectrum = null;
            IDataVector ProcessingSpectrum = null, ProcessingOffsetSpectrum = null;
            IDataVector PreserveSpectrum = null;
            ParamObject PathTemPres;

            double[,] PCRYs;
            int pID;
            double xx;

            double Mean = 0.0, StdDev = 0.0;

            UVQuantParamObject QuantParam = QuantParamObject as UVQuantParamObject;

            // Get region count, check for any regions with sufficient points for slope or 2nd derivative
            RegionCount = QuantParam.QuantRegions.NumberRegions;
            // Resampling below is needed only when at least one region holds two or more points,
            // as PointsInRegion reports them.
            for (int i = 0; i < RegionCount; i++)
                {
                if (PointsInRegion( QuantParam, i, out NumPoints ) && NumPoints > 1)
                    RegionsPresent = true;
                }

            //
            // Check header of data vector for spectral path if present
            // Update the the QuantParamObject with
            //
            PathTemPres = null;
            // Only an IRSpectra can carry the header parameter object. Any other vector, or a
            // missing header, resets SamplePath to 0, and that later makes background pathlength
            // scaling fall back to a factor of 1.
            if (Spectrum is IRSpectra)
                PathTemPres = ( (IRSpectra)Spectrum ).GetParamObjectByName( "DataContainers.PathTempPress" ) as ParamObj.ParamObject;
            if (PathTemPres != null)
                {
                val1 = PathTemPres.GetParamIndex( "Pathlength" );
                QuantParam.QuantGeneral.SamplePath = Convert.ToDouble( PathTemPres.GetParamValue( val1 ) );
                }
            else
                {
                QuantParam.QuantGeneral.SamplePath = 0.0;
                }


            // Check header of reference/background datavector when present
            //
            RefSpectrum = null;
            // The reference is loaded only for the explicit subtraction modes. It is cloned from
            // the stored reference data vector when that option is enabled and the vector is
            // present; otherwise it is read from ProcSubtractFile. If neither source gives a
            // spectrum, RefSpectrum stays null.
            if (QuantParam.QuantProcessing.ProcSubtractOption != (int)SubtractTypeEnum.None &&
                QuantParam.QuantProcessing.ProcSubtractOption != (int)SubtractTypeEnum.Autosubtract)
                {
                if (QuantParam.QuantProcessing.ProcSubSpectrumFromDV && QuantParam.QuantProcessing.ProcSubReferenceData != null)
                    {
                    QuantParam.QuantProcessing.ProcSubReferenceData.CloneTo( out RefSpectrum );
                    }
                else
                    {
                    IRSpectra RefSpectra = SpaFileReader.makeObj( QuantParam.QuantProcessing.ProcSubtractFile ) as IRSpectra;
                    if (RefSpectra != null)
                        RefSpectrum = RefSpectra;
                    }
                PathTemPres = null;
                if (RefSpectrum != null)
                    PathTemPres = ( (IRSpectra)RefSpectrum ).GetParamObjectByName( "DataContainers.PathTempPress" ) as ParamObj.ParamObject;
                if (PathTemPres != null)
                    {
                    val1 = PathTemPres.GetParamIndex( "Pathlength" );
                    QuantParam.QuantGeneral.RefPath = Convert.ToDouble( PathTemPres.GetParamValue( val1 ) );
                    val1 = PathTemPres.GetParamIndex( "Absorptivity" );
                    double Absorptivity = Convert.ToDouble( PathTemPres.GetParamValue( val1 ) );
                    val2 = PathTemPres.GetParamIndex( "AbsorpIntercept" );
                    val3 = Convert.ToDouble( PathTemPres.GetParamValue( val2 ) );
                    val2 = PathTemPres.GetParamIndex( "MeasureDefault" );
                    double DefValue = Convert.ToDouble( PathTemPres.GetParamValue( val2 ) );
                    // The header holds a linear absorptivity fit, and inverting it gives RefSlope
                    // = 1/a and RefIntcpt = -b/a, so a = 2 and b = 0.4 give 0.5 and -0.2. A zero
                    // absorptivity sets both to 0 so that no division by zero takes place.
                    if (Absorptivity == 0)
                        {
                        QuantParam.QuantGeneral.RefSlope = 0;
                        QuantParam.QuantGeneral.RefIntcpt = 0;
                        }
                    else
                        {
                        QuantParam.QuantGeneral.RefSlope = 1 / Absorptivity;
                        QuantParam.QuantGeneral.RefIntcpt = -val3 / Absorptivity;
                        }
                    // RefOffset takes the header's MeasureDefault value. The explicit subtraction
                    // path below subtracts it from the sample before the scaled reference,
                    // whenever it is not zero.
                    QuantParam.QuantGeneral.RefOffset = DefValue;
                    }
                else
                    {
                    // Without a reference header every reference value is reset to 0, which also
                    // skips the offset subtraction further down.
                    QuantParam.QuantGeneral.RefPath = 0;
                    QuantParam.QuantGeneral.RefSlope = 0;
                    QuantParam.QuantGeneral.RefIntcpt = 0;
                    QuantParam.QuantGeneral.RefOffset = 0;
                    }
                }

            // Convert spectrum to the selected y axis format
            Spectrum.CloneTo( out ProcessingSpectrum );
            // Conversion and all later steps act on the clone ProcessingSpectrum and then on
            // UpdatedSpectrum, not on the Spectrum argument.
            VectorConversions.Convert( ProcessingSpectrum, QuantParam.QuantGeneral.SpectrumYAxisType );

            // Evenly space the data if there are regions to measure
            if (RegionsPresent)
                {
                //
                // Space points evenly by interpolation
                //
                Interval = 1;
                // The data range is snapped to whole multiples of the unit Interval: Start is
                // rounded up and End is truncated. For example, 399.7 to 4000.3 becomes 400 to
                // 4000, so this grid lies inside the measured data.
                VectorTools.XDataRange( ProcessingSpectrum, out Start, out End );
                double Start1 = Start / Interval;
                ord = (int)Start1;
                if (Start != ord * Interval)
                    ord = ord + 1;
                Start = ord * Interval;
                Start1 = End / Interval;
                ord = (int)Start1;
                End = ord * Interval;
                SpaceDataEvenly dataSpacing = new SpaceDataEvenly();
                UpdatedSpectrum = dataSpacing.InterpolateXY( ProcessingSpectrum, Start, End, Interval );
                }
            else
                {
                // Without measurable regions the original point spacing is kept and the spectrum
                // is only copied.
                ProcessingSpectrum.CloneTo( out UpdatedSpectrum );
                }
            ProcessingSpectrum = null;

            // Get pathlength type, do pathlength normalization of old spectrum if required 
            SpectrumPathlength = 1.0;

            // For DataPoint pathlength the value extracted at the pathlength point becomes a
            // reciprocal scale, so ys[0] of 0.25 gives SpectrumPathlength 4. A zero value or a
            // failed extraction returns false at once, and no message is added here.
            if (QuantParam.QuantPathlength.PathlengthType == PathlengthTypes.DataPoint)
                {
                ExtractZerodAtEnd = true;
                returnValue = ExtractPathlengthPoint( QuantParamObject, UpdatedSpectrum, ExtractZerodAtEnd, out xs, out ys, ref ErrorList );
                if (returnValue)
                    {
                    if (ys[0] == 0)
                        {
                        returnValue = false;
                        }
                    else
                        SpectrumPathlength = 1.0 / ( ys[0] );
                    }
                if (!returnValue)
                    return returnValue;
                }
            // With ProcPreSubtractPath set, pathlength scaling is applied before subtraction.
            // Otherwise the same scaling happens later in the else-if chain, and only when
            // atmospheric residual processing is off.
            if (QuantParam.QuantPathlength.PathlengthType == PathlengthTypes.DataPoint &&
                QuantParam.QuantProcessing.ProcPreSubtractPath)
                {
                //Scale pre-processing spectrum by pathlength
                returnValue = VectorTools.GetPointers( UpdatedSpectrum, out RegionsPresent, out xs, out ys, out Start, out End, out Interval );
                if (returnValue)
                    {
                    BasicArrayMath.MultiplyArrayByConstant( ys, SpectrumPathlength );
                    }
                }


            //
            // Do spectrum processing steps required to get a processed spectrum for measuring the reference
            // 
            QuantParam.QuantProcessing.ProcCurrentSubtractFactor = 0;


            // This processing block is skipped only while calibrating with ProcUnknownOnly
            // nonzero. In that case the result is just the converted, resampled and possibly
            // pathlength-scaled spectrum.
            if (QuantParam.QuantProcessing.ProcUnknownOnly == 0 || QuantParam.QuantCalibration.DoingCalibration == false)
                {
                // Make sure quant fields for pathlength exist in the header of the spectrum (even if empty)
                SetPathlength( QuantParamObject, UpdatedSpectrum );

                // Subtraction operation was selected, do it here
                if (QuantParam.QuantProcessing.ProcSubtractOption != (int)SubtractTypeEnum.None &&
                    QuantParam.QuantProcessing.ProcSubtractOption != (int)SubtractTypeEnum.Autosubtract)
                    {
                    // RegionFactored and BackgroundPathlength replace this configured factor;
                    // every other explicit subtraction type uses ProcSubtractFactor exactly as
                    // configured.
                    double ScaleFactor = QuantParam.QuantProcessing.ProcSubtractFactor;
                    //
                    // Calculate scale factor
                    //
                    if (QuantParam.QuantProcessing.ProcSubtractOption == (int)SubtractTypeEnum.RegionFactored)
                        {
                        Start = QuantParam.QuantProcessing.ProcSubRegionStart;
                        End = QuantParam.QuantProcessing.ProcSubRegionEnd;
                        // The factor is fitted between sample and reference over the same
                        // subtraction region in both spectra.
                        returnValue = VectorOperations.ScaleFactor( Start, End, UpdatedSpectrum, Start, End, RefSpectrum, out ScaleFactor );
                        }
                    else if (QuantParam.QuantProcessing.ProcSubtractOption == (int)SubtractTypeEnum.BackgroundPathlength)
                        {
                        ScaleFactor = 0;
                        // Unless pathlength applies to the entire region with a prompt, the factor
                        // is the ratio of the sample's pathlength-point value to the reference's,
                        // so 0.6 / 0.3 gives 2. A zero on either side adds its own message and
                        // fails.
                        if (QuantParam.QuantPathlength.PathlengthType != PathlengthTypes.EntireRegion ||
                            QuantParam.QuantPathlength.PromptForPath == (int)PathlengthPromptOptions.None)
                            {
                            ExtractZerodAtEnd = false;
                            returnValue =
                                ExtractPathlengthPoint( QuantParamObject, UpdatedSpectrum, ExtractZerodAtEnd, out xs, out ys );
                            if (returnValue)
                                {
                                if (ys[0] == 0)
                                    {
                                    ErrorList.Add( Quant.Properties.Resources.IDS_PredSub1 );
                                    returnValue = false;
                                    }
                                else
                                    ScaleFactor = ys[0];
                                }
                            if (returnValue)
                                {
                                returnValue =
                                    ExtractPathlengthPoint( QuantParamObject, RefSpectrum, ExtractZerodAtEnd, out xs, out ys );
                                if (returnValue)
                                    {
                                    if (ys[0] == 0)
                                        {
                                        ErrorList.Add( Quant.Properties.Resources.IDS_PredSub2 );
                                        returnValue = false;
                                        }
                                    else
                                        ScaleFactor = ScaleFactor / ys[0];
                                    }
                                }
                            }
                        else
                            {
                            // Otherwise the header pathlengths give the ratio, and RefOffset is
                            // scaled by it as well: SamplePath 0.2 and RefPath 0.1 give 2 and turn
                            // an offset of 0.05 into 0.1. A missing pathlength falls back to a
                            // factor of 1.
                            if (QuantParam.QuantGeneral.SamplePath != 0 && QuantParam.QuantGeneral.RefPath != 0)
                                {
                                ScaleFactor =
                                    QuantParam.QuantGeneral.SamplePath / QuantParam.QuantGeneral.RefPath;
                                QuantParam.QuantGeneral.RefOffset *= ScaleFactor;
                                }
                            else
                                ScaleFactor = 1.0;
                            }
                        }

                    // The offset is subtracted before the scaled reference. A failure here
                    // skips the scaled subtraction.
                    if (returnValue && QuantParam.QuantGeneral.RefOffset != 0)
                        {
                        returnValue = VectorOperations.Subtract( UpdatedSpectrum, QuantParam.QuantGeneral.RefOffset );
                        }
                    //
                    // Do subtraction
                    //
                    if (returnValue)
                        returnValue = VectorOperations.SubtractScaled( UpdatedSpectrum, RefSpectrum, ScaleFactor );
                    // Any failure in the factor, the offset or the subtraction adds one general
                    // message and ends preprocessing, with UpdatedSpectrum only partly processed.
                    if (returnValue)
                        {
                        QuantParam.QuantProcessing.ProcCurrentSubtractFactor = ScaleFactor;
                        }
                    else
                        {
                        ErrorList.Add( Quant.Properties.Resources.IDS_PredSub3 );
                        return returnValue;
                        }
                    }
                else if (QuantParam.QuantProcessing.ProcSubtractOption == (int)SubtractTypeEnum.Autosubtract)
                    {
                    // Autosubtract builds its reference from the sample itself: a smoothed,
                    // baseline-corrected copy is then subtracted from, or divided into, the
                    // unsmoothed UpdatedSpectrum.
                    UpdatedSpectrum.CloneTo( out PreserveSpectrum );
                    IVectorAxis axis;
                    PreserveSpectrum.GetAxisByType( DimensionTypes.X, out axis );
                    returnValue = VectorTools.GetPointers( PreserveSpectrum, out RegionsPresent, out xs, out ys, out Start, out End, out Interval );
                    NumPoints = ys.GetLength( 0 );
                    // When the spacing is not even, the interval is the average step, so 400 to
                    // 4000 over 3601 points gives 1.
                    if (!RegionsPresent)
                        Interval = ( xs[NumPoints - 1] - xs[0] ) / ( NumPoints - 1 );

                    // A value above 100 packs two zero-order smoothing passes: 305 runs a 3-point
                    // pass and then a 5-point pass. A value of 100 or less runs a single pass.
                    ord = QuantParam.QuantProcessing.ProcSubAutoSmoothPts;
                    if (ord > 100)
                        {
                        val1 = ord / 100;
                        BasicArrayMath.Derivative( ys, 0, val1, (int)EquationParser.DerivativeTypeEnum.SavitzkyGolay,
                                                1, 0, Interval );
                        ord = ord - ( 100 * val1 );
                        }

                    BasicArrayMath.Derivative( ys, 0, ord, (int)EquationParser.DerivativeTypeEnum.SavitzkyGolay,
                                                1, 0, Interval );

                    // Start baseline correction before subtraction
                    double val, slope, offset;
                    // Baseline bounds that lie entirely below Start, or entirely above End, turn
                    // the correction off by zeroing the offset and slope.
                    if (( QuantParam.QuantProcessing.ProcSubAutoStartX < Start &&
                        QuantParam.QuantProcessing.ProcSubAutoEndX < Start ) ||
                        ( QuantParam.QuantProcessing.ProcSubAutoStartX > End &&
                        QuantParam.QuantProcessing.ProcSubAutoEndX > End ))
                        {
                        val = 0.0;
                        slope = 0.0;
                        offset = 0;
                        }
                    else if (QuantParam.QuantProcessing.ProcSubAutoStartX == QuantParam.QuantProcessing.ProcSubAutoEndX)
                        {
                        // Equal bounds subtract only the constant value found at that one
                        // position.
                        val = 0.0;
                        slope = 0.0;
                        axis.PositionToIndex( QuantParam.QuantProcessing.ProcSubAutoStartX, out ord );
                        offset = ys[ord];
                        }
                    else
                        {
                        // Otherwise a straight line through the values at the two bounds is
                        // subtracted, measured in point indices rather than x units. StartInd 10
                        // with 0.3 and EndInd 20 with 0.5 give a slope of 0.02, so point 15 loses
                        // 0.4.
                        axis.PositionToIndex( QuantParam.QuantProcessing.ProcSubAutoStartX, out int StartInd );
                        axis.PositionToIndex( QuantParam.QuantProcessing.ProcSubAutoEndX, out int EndInd );
                        val = StartInd;
                        slope = ( ys[EndInd] - ys[StartInd] ) / ( EndInd - StartInd );
                        offset = ys[StartInd];
                        }
                    // Baseline corrected autosubtract spectrum
                    for (int i = 0; i < NumPoints; i++)
                        {
                        // The line is applied to every point, extending beyond both bounds.
                        double x3 = i;
                        ys[i] = ys[i] - ( offset + slope * ( x3 - val ) );
                        }

                    double ScaleFactor0 = 1.0;
                    // Zeroed subtracts RefOffset and then the corrected copy at factor 1, while
                    // MinimalResidual calls DivideAndScale instead. Failures here add a message
                    // but do not stop the remaining steps.
                    if (QuantParam.QuantProcessing.ProcSubAutoType == (int)AutoSubtractTypeEnum.Zeroed)
                        {
                        returnValue = VectorOperations.Subtract( UpdatedSpectrum, QuantParam.QuantGeneral.RefOffset );
                        if (returnValue)
                            returnValue = VectorOperations.SubtractScaled( UpdatedSpectrum, PreserveSpectrum, ScaleFactor0 );
                        if (!returnValue)
                            ErrorList.Add( Quant.Properties.Resources.IDS_PredSub4 );
                        }
                    else if (QuantParam.QuantProcessing.ProcSubAutoType == (int)AutoSubtractTypeEnum.MinimalResidual)
                        {
                        returnValue = VectorOperations.DivideAndScale( UpdatedSpectrum, PreserveSpectrum, ScaleFactor0 );
                        if (!returnValue)
                            ErrorList.Add( Quant.Properties.Resources.IDS_PredSub5 );
                        }
                    if (returnValue)
                        {
                        // A successful autosubtract records a factor of 1.
                        QuantParam.QuantProcessing.ProcCurrentSubtractFactor = ScaleFactor0;
                        }
                    }

                // Prepare for atmosphere attenuated
                if (QuantParam.QuantGeneral.DoAtmosResidual)
                    {
                    // This branch heads an else-if chain, so atmospheric residual processing
                    // excludes pathlength scaling, SNV before the derivative and MSC.
                    returnValue = VectorTools.GetPointers( UpdatedSpectrum, out ys, out XAxis, out IVectorAxis YAxis );

                    // Set up PCR atmospheric regions and output nulled spectrum
                    NumPoints = 0;
                    // Each region row holds: 0 the start x snapped to a point, 1 the y value
                    // there, 2 the y value at the end, 3 a wavenumber flag, 4 an extreme index,
                    // and 5 the start index.
                    PCRYs = new double[RegionCount, 6];
                    for (int i = 0; i < RegionCount; i++)
                        {
                        XAxis.PositionToIndex( QuantParam.QuantRegions.RegionList[i].RegionXStart, out int StartInd );
                        XAxis.IndexToPosition( StartInd, out Start );
                        PCRYs[i, 0] = Start; // Fitting XStart
                        PCRYs[i, 1] = ys[StartInd]; // YStart
                        PCRYs[i, 5] = StartInd; // XStart index

                        XAxis.PositionToIndex( QuantParam.QuantRegions.RegionList[i].RegionXEnd, out int EndInd );
                        PCRYs[i, 2] = ys[EndInd]; // YEnd
                        // NumPoints becomes the total inclusive point count over all regions, so
                        // indices 100 to 149 add 50. It sets the width of the weight array.
                        NumPoints = NumPoints + ( EndInd - StartInd + 1 );

                        PCRYs[i, 3] = 0;
                        PCRYs[i, 4] = 0;
                        if (XAxis.AxisUnit == (int)DataVectorInterfaces.AxisUnits.Wavenumber)
                            {
                            PCRYs[i, 3] = 1;
                            // MinMax is taken over the whole spectrum rather than the region, so
                            // every region on a wavenumber axis gets the same column-4 index: that
                            // of whichever extreme has the larger magnitude.
                            VectorOperations.MinMax( UpdatedSpectrum, out double Min, out double Max, out int MinIndex, out int MaxIndex );
                            if (Math.Abs( Max ) > Math.Abs( Min ))
                                PCRYs[i, 4] = MaxIndex;
                            else
                                PCRYs[i, 4] = MinIndex;
                            }
                        }
                    QuantParam.QuantCalibration.PCRFirstYs = PCRYs;
                    // Weights are built only when PCRWgtIntensity is positive, as one row with a
                    // column per region point, in region order.
                    if (QuantParam.QuantCalibration.PCRWgtIntensity > 0)
                        {
                        DataVectorInterfaces.AxisTypes YType = VectorTools.YAxisType( UpdatedSpectrum );

                        // PCR stay away weighting
                        double[,] wt = new double[1, NumPoints];
                        int tID, ts, t;
                        double tAvg;
                        double[] xarr, yarr;
                        int ptsxarr;
                        t = 0;
                        for (pID = 0; pID < RegionCount; pID++)
                            {
                            returnValue = ExtractPointsInRegion( QuantParam, false, UpdatedSpectrum, pID, out ptsxarr, out xarr, out yarr, ref ErrorList );
                            if (returnValue)
                                {
                                // For transmittance or reflectance each weight is the point
                                // divided by the region's largest value, squared. tAvg starts at
                                // 0, so it ends as the largest positive value: 40 and 80 give
                                // weights 0.25 and 1. A region with no positive value divides by
                                // 1.
                                if (YType == AxisTypes.Transmittance || YType == AxisTypes.Reflectance)
                                    {
                                    ts = 0; tAvg = 0;
                                    // Points are read from the end of yarr backwards, so each
                                    // region's weights are stored in reverse point order.
                                    for (tID = t; tID < t + ptsxarr; tID++)
                                        {
                                        if (yarr[ptsxarr - 1 - ts] > tAvg)
                                            tAvg = yarr[ptsxarr - 1 - ts];
                                        ts++;
                                        }
                                    if (tAvg == 0)
                                        tAvg = 1;
                                    ts = 0;
                                    for (tID = t; tID < t + ptsxarr; tID++)
                                        {
                                        xx = yarr[ptsxarr - 1 - ts] / tAvg;
                                        wt[0, tID] = xx * xx;
                                        ts++;
                                        }
                                    }
                                else
                                    {
                                    ts = 0;
                                    // Other axis types are converted to absorbance, divided by 100
                                    // and squared, so absorbance 0.5 gives a weight of 0.000025.
                                    for (tID = t; tID < t + ptsxarr; tID++)
                                    {
                                        xx = VectorTools.ConvertValue(yarr[ptsxarr - 1 - ts], YType, DataVectorInterfaces.AxisTypes.Absorbance);
                                        xx = xx / 100;
                                        wt[0, tID] = xx * xx;
                                        ts++;
                                        }
                                    }
                                }
                            // t is the first column in wt for the next region.
                            t = t + ptsxarr;
                            }
                        QuantParam.QuantCalibration.PCRWgtArray = wt;
                        }

                    // Subtract last point from previous ones
                    int loop = ys.Length;
                    // Working from the last point down replaces each point with its difference
                    // from the previous original value. Running forward would subtract values that
                    // had already been differenced: [1, 3, 6] becomes [1, 2, 3].
                    for (pID = 0; pID < loop - 1; pID++)
                        ys[loop - 1 - pID] = ys[loop - 1 - pID] - ys[loop - 2 - pID];

                    // Offset with first point
                    QuantParam.QuantCalibration.PCRYzero = ys[0];
                    ys[0] = 0;
                    }
                else if (QuantParam.QuantPathlength.PathlengthType == PathlengthTypes.DataPoint &&
                    ( QuantParam.QuantProcessing.ProcPreSubtractPath == false ))
                    {
                    //Scale pre-processing spectrum by pathlength
                    returnValue = VectorTools.GetPointers( UpdatedSpectrum, out RegionsPresent, out xs, out ys, out Start, out End, out Interval );
                    if (returnValue)
                        {
                        BasicArrayMath.MultiplyArrayByConstant( ys, SpectrumPathlength );
                        }
                    }
                else if (QuantParam.QuantPathlength.PathlengthType == PathlengthTypes.SNV && QuantParam.QuantProcessing.PostSNV == 0)
                    {
                    // SNV before the derivative takes the mean and standard deviation from the SNV
                    // region only, then applies them to the whole spectrum. Mean 0.4 and deviation
                    // 0.2 map 0.6 to 1. A zero deviation is replaced by 1 so that no division by
                    // zero takes place.
                    IDataVector range = VectorTools.ExtractDataVector(UpdatedSpectrum, QuantParam.QuantPathlength.SNVRegionStart, QuantParam.QuantPathlength.SNVRegionEnd);

                    VectorOperations.Mean(range, out Mean);
                    VectorOperations.StandardDeviation(range, out StdDev);
                    if (StdDev == 0)
                        {
                        StdDev = 1;
                        }

                    VectorOperations.Subtract(UpdatedSpectrum, Mean);
                    VectorOperations.Divide(UpdatedSpectrum, StdDev);
                    }
                else if (QuantParam.QuantPathlength.PathlengthType == PathlengthTypes.MSC)
                    {
                    // MSC needs a stored reference; without one the step adds a message and fails,
                    // but the later steps still run.
                    if (QuantParam.QuantPathlength.MSCReference == null)
                        {
                        ErrorList.Add( Quant.Properties.Resources.IDS_MSCRefNotExist );
                        returnValue = false;
                        }
                    else
                        {
                        Start = QuantParam.QuantCollectStd.StdLibraryStartX;
                        End = QuantParam.QuantCollectStd.StdLibraryEndX;
                        ord = QuantParam.QuantCollectStd.StdLibraryDataPoints;

                        // Statistics come from a copy clipped to the standard library range, while
                        // the correction is applied to the full UpdatedSpectrum.
                        UpdatedSpectrum.CloneTo(out IDataVector clipped);
                        VectorOperations.Truncate(clipped, Start, End);

                        returnValue = VectorTools.GetPointers(clipped, out RegionsPresent, out xs, out ys, out Start, out End, out Interval);
                        NumPoints = ys.GetLength(0);
                        NumRefPoints = QuantParam.QuantPathlength.MSCReference.GetLength(0);
                        double[] RefArr = new double[NumRefPoints];
                        QuantParam.QuantPathlength.MSCReference.CopyTo(RefArr, 0);

                        // The clipped sample, the reference and the library point count must all
                        // agree. The message appends the three counts in the order sample,
                        // library, reference.
                        if ((NumPoints != NumRefPoints) || (NumPoints != ord))
                            {
                            string text = Quant.Properties.Resources.IDS_MSCRefPointMismatch;
                            text += "  sp:" + NumPoints.ToString() + "  lb:" + ord.ToString() + "  ref:" + NumRefPoints.ToString();
                            ErrorList.Add(text);
                            returnValue = false;
                            }
                        else
                            {
                            // Both arrays are mean-centred before the fit, so scaleValue reflects
                            // shape only. The offset then restores the means: with Mean 1.0,
                            // RefMean 0.45 and scaleValue 2 it is 0.1, and a point at 1.3 becomes
                            // (1.3 - 0.1) / 2 = 0.6.
                            BasicArrayMath.Mean(ys, out Mean);
                            BasicArrayMath.SubtractConstantFromArray(ys, Mean);
                            BasicArrayMath.Mean(RefArr, out double RefMean);
                            BasicArrayMath.SubtractConstantFromArray(RefArr, RefMean);
                            BasicArrayMath.ScaleFactor(0, NumPoints - 1, ys, 0, NumPoints - 1, RefArr, 1, out double scaleValue);
                            double offset = Mean - scaleValue * RefMean;

                            VectorOperations.Subtract(UpdatedSpectrum, offset);
                            // A zero scale leaves the spectrum with only the offset removed.
                            if (scaleValue != 0)
                                VectorOperations.Divide(UpdatedSpectrum, scaleValue);
                            }
                        }
                    }

                // Smooth and/or differentiate the spectrum
                if (QuantParam.QuantProcessing.ProcSmoothing != (int)DerivativeTypeEnum.None)
                    {
                    // ProcSmoothing only enables this step; the derivative order, the
                    // Savitzky-Golay points and order, and the Norris segment and gap come from
                    // their own settings.
                    returnValue = VectorTools.GetPointers( UpdatedSpectrum, out RegionsPresent, out xs, out ys, out Start, out End, out Interval );
                    NumPoints = ys.GetLength( 0 );
                    if (!RegionsPresent)
                        Interval = ( xs[NumPoints - 1] - xs[0] ) / ( NumPoints - 1 );

                    BasicArrayMath.Derivative( ys, QuantParam.QuantProcessing.ProcDerivativeOrder,
                                            QuantParam.QuantProcessing.ProcSGPolyPoints,
                                            QuantParam.QuantProcessing.ProcSGPolyOrder,
                                            QuantParam.QuantProcessing.ProcNorrisSegment,
                                            QuantParam.QuantProcessing.ProcNorrisGap, Interval );

                    // Do post derivative processing
                    // 1 = negate, 2 = square, 3 = log10
                    if (QuantParam.QuantProcessing.ProcPostCalculate == 1)
                        BasicArrayMath.MultiplyArrayByConstant( ys, -1.0 );
                    else if (QuantParam.QuantProcessing.ProcPostCalculate == 2)
                        {
                        // Squaring drops the sign, so negative lobes of a derivative become
                        // positive.
                        for (int i = 0; i < NumPoints; i++)
                            {
                            val3 = ys[i] * ys[i];
                            ys[i] = val3;
                            }
                        }
                    else if (QuantParam.QuantProcessing.ProcPostCalculate == 3)
                        {
                        // Check the y axis type before taking the logarithm
                        IVectorAxis xaxis, yaxis;
                        // The logarithm is taken only for absorbance units; on any other y unit
                        // this option leaves ys unchanged.
                        VectorTools.GetPointers( UpdatedSpectrum, out xaxis, out yaxis );
                        if (yaxis.AxisUnit == (int)DataVectorInterfaces.AxisUnits.AbsorbanceUpdated ||
                           yaxis.AxisUnit == (int)DataVectorInterfaces.AxisUnits.Absorbance)
                            {
                            for (int i = 0; i < NumPoints; i++)
                                {
                                // Values that are not positive get -30 in place of a logarithm
                                // that would not be defined.
                                double val4 = -3E+01;
                                if (ys[i] > 0)
                                    val4 = Math.Log10( ys[i] );
                                ys[i] = val4;
                                }
                            }
                        }
                    }

                // Do SNV after derivative
                if (QuantParam.QuantPathlength.PathlengthType == PathlengthTypes.SNV && QuantParam.QuantProcessing.PostSNV == 1)
                    {
                    // This is the same SNV as before, moved after smoothing when PostSNV is 1.
                    // Because the two PostSNV tests differ, at most one of the two SNV passes
                    // runs.
                    IDataVector range = VectorTools.ExtractDataVector(UpdatedSpectrum, QuantParam.QuantPathlength.SNVRegionStart, QuantParam.QuantPathlength.SNVRegionEnd);

                    VectorOperations.Mean(range, out Mean);
                    VectorOperations.StandardDeviation(range, out StdDev);
                    if (StdDev == 0)
                        {
                        StdDev = 1;
                        }

                    VectorOperations.Subtract(UpdatedSpectrum, Mean);
                    VectorOperations.Divide(UpdatedSpectrum, StdDev);
                    }
                }

            // returnValue holds the status of the last step that assigned it; only the DataPoint
            // pathlength and explicit subtraction failures return earlier.
            return returnValue;
            }
        /// <summary>
        /// Convenience overload that collects messages in a local list and discards them, returning
        /// only the status.
        /// </summary>
        public bool PreprocessSpectrum(IQuantParameters QuantParamObject, bool DoMeasure, IDataVector Spectrum, double Path, out IDataVector UpdatedSpectrum)
            {
            List<string> dummyList = new List<string>();
            return PreprocessSpectrum(QuantParamObject, DoMeasure, Spectrum, Path, out UpdatedSpectrum, ref dummyList);
            }


        /// <summary>
        /// Gives an x location for a component only when exactly one region is flagged as used for
        /// it. XAvgDigits is always 1, and on failure XAvgLocation stays 0.
        /// </summary>
        public bool GetAverageLocation(IQuantParameters QuantParamObject, int Comp, out double XAvgLocation, out int XAvgDigits)
            {
            bool returnValue = true;
            UVQuantParamObject QuantParam = QuantParamObject as UVQuantParamObject;

            int NumComps = QuantParam.QuantComponents.NumberComponents;
            int RegionCount = QuantParam.QuantRegions.NumberRegions;

            XAvgLocation = 0;
            XAvgDigits = 1;

            if (Comp < 0 || Comp >= NumComps)
                returnValue = false;
            else
                {
                int TotalRegions = 0;
                int SingleIndex = -1;
                // SingleIndex records the first used region; it is read only when the count ends
                // at exactly 1.
                for (int i = 0; i < RegionCount; i++)
                    {
                    if (QuantParam.QuantRegions.RegionList[i].RegionUsed[Comp] == 1)
                        {
                        if (TotalRegions == 0)
                            SingleIndex = i;
                        TotalRegions++;
                        }
                    }
                if (TotalRegions == 1)
                    {
                    switch (QuantParam.QuantRegions.RegionList[SingleIndex].RegionType)
                        {
                        // Point-like and Fuller band types use their start position, the entire
                        // spectrum reports 0, and every other type uses the midpoint, so 1000 to
                        // 1200 gives 1100.
                        case RegionTypes.SinglePoint:
                        case RegionTypes.FullerBand:
                        case RegionTypes.FullerBandCompensated:
                        case RegionTypes.FullerBandDynamicUpper:
                            XAvgLocation = QuantParam.QuantRegions.RegionList[SingleIndex].RegionXStart;
                            break;
                        case RegionTypes.EntireSpectrum:
                            XAvgLocation = 0;
                            break;
                        default:
                            XAvgLocation = ( QuantParam.QuantRegions.RegionList[SingleIndex].RegionXStart + QuantParam.QuantRegions.RegionList[SingleIndex].RegionXEnd ) / 2;
                            break;
                        }
                    XAvgDigits = 1;
                    }
                else
                    returnValue = false;
                }
            return returnValue; ;
            }


        /// <summary>
        /// Same location rule as GetAverageLocation, but for one measurement; no region count is
        /// checked, only that Meas is in range.
        /// </summary>
        public bool GetAverageMeasLocation(IQuantParameters QuantParamObject, int Meas, out double XAvgLocation, out int XAvgDigits)
            {
            bool returnValue = true;
            UVQuantParamObject QuantParam = QuantParamObject as UVQuantParamObject;

            int MeasCount = QuantParam.QuantMeasurements.NumberMeasurements;

            XAvgLocation = 0;
            XAvgDigits = 1;

            if (Meas < 0 || Meas >= MeasCount)
                returnValue = false;
            else
                {
                switch (QuantParam.QuantMeasurements.MeasurementList[Meas].MeasRegionType)
                    {
                    case MeasureRegionTypes.SinglePoint:
                    case MeasureRegionTypes.FullerBand:
                    case MeasureRegionTypes.FullerBandCompensated:
                    case MeasureRegionTypes.FullerBandDynamicUpper:
                        XAvgLocation = QuantParam.QuantMeasurements.MeasurementList[Meas].MeasRegionXStart;
                        break;
                    case MeasureRegionTypes.EntireSpectrum:
                        XAvgLocation = 0;
                        break;
                    default:
                        XAvgLocation = ( QuantParam.QuantMeasurements.MeasurementList[Meas].MeasRegionXStart +
                                            QuantParam.QuantMeasurements.MeasurementList[Meas].MeasRegionXEnd ) / 2;
                        break;
                    }
                XAvgDigits = 1;
                }
            return returnValue;
            }
        /// <summary>
        /// Splits ErrorValue into two codes and adds up to two messages for Region. A null list
        /// adds nothing.
        /// </summary>
        private void AddToMeasureError(int Region, int ErrorValue, ref List<string> ErrorList)
            {
            if (ErrorList == null)
                return;

            string strVal;
            int ErrVal;
            // The hundreds give the first code and the remainder the second: 305 yields
            // IDS_PredRegion3 and IDS_PredRegion13. A negative value gives codes that are not
            // positive and therefore no message.
            ErrVal = ErrorValue / 100;
            ErrorValue = ErrorValue - 100 * ErrVal;

            if (ErrVal == 1)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion1, Region );
            else if (ErrVal == 2)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion2, Region );
            else if (ErrVal == 3)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion3, Region );
            else if (ErrVal == 4)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion4, Region );
            else if (ErrVal == 5)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion5, Region );
            else if (ErrVal == 6)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion6, Region );
            else if (ErrVal == 7)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion7, Region );
            else if (ErrVal == 8)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion8, Region );
            else if (ErrVal > 0)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion9, Region );
            else
                strVal = "";
            if (strVal.Length > 0)
                ErrorList.Add( strVal );

            // Remainder 1 reuses IDS_PredRegion1. Remainders 8 and 9, and any other unlisted
            // positive remainder, fall to IDS_PredRegion19.
            if (ErrorValue == 1)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion1, Region );
            else if (ErrorValue == 2)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion10, Region );
            else if (ErrorValue == 3)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion11, Region );
            else if (ErrorValue == 4)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion12, Region );
            else if (ErrorValue == 5)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion13, Region );
            else if (ErrorValue == 6)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion14, Region );
            else if (ErrorValue == 7)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion15, Region );
            else if (ErrorValue == 10)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion16, Region );
            else if (ErrorValue == 11)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion17, Region );
            else if (ErrorValue == 12)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion18, Region );
            else if (ErrorValue > 0)
                strVal = string.Format( Quant.Properties.Resources.IDS_PredRegion19, Region );
            else
                strVal = "";

            if (strVal.Length > 0)
                ErrorList.Add( strVal );
            }

        }
    }
