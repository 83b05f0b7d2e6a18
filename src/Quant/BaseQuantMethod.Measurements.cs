/*
 * Computes measurement values for a quant method from spectra and from the measurement history
 * held in a UVQuantParamObject. The object is taken from the IQuantParameters argument or from
 * m_QuantParamObject, and the methods both read and write its sections, so it acts as shared,
 * mutable state. ExtractAllMeasures runs a fixed chain: preprocessing, per-measure extraction,
 * cross-measure percent correction, linear slope/offset correction and concentration
 * un-correction. PreExperiment and PostExperiment clear the histories and repeat lists that the
 * prediction overloads and MeasMultiSampleCompute fill between them. PreParseEquation rewrites
 * equation text and may rename measures and composites in the parameter object as it does so.
 */
using System;
using System.Collections.Generic;

using QuantInterfaces;
using QuantFileFormat;
using DataVectorOperations;
using DataVectorInterfaces;
using BasicMathOperations;
using NorleriaUtilities;
using NorleriaDefines;
using DataVectorResources;
using QMetaValues;
using CEquationParser;
using System.Xml.Serialization;


namespace Quant
{
   public abstract partial class BaseQuantMethod :
      IQuantMethodInterface,
      ICloneable
   {

      #region Interface Functions.
      /// <summary>
      /// Quantify spectra with what is in the 
      /// param object contained in this interface.
      /// </summary>
      public abstract bool Predict( IDataVector DataVector );
      /// <summary>
      /// Quantify spectra with the Param Object that was given.
      /// Uncorrected result values of the measurements are returned in
      /// their respective components.
      /// </summary>
      public abstract bool Predict( IQuantParameters QuantParmObject, IDataVector DataVector, bool DoReport );
      /// <summary>
      /// Quantify spectra with the Param Object that was given.
      /// Uncorrected result values of the measurements are returned in
      /// their respective components.
      /// </summary>
      public abstract bool Predict( IQuantParameters QuantParmObject, IDataVector DataVectorOrig, IDataVector DataVector, bool DoReport );

      /// <summary>
      /// These overloads match the three above but also hand back, through ErrorList, the error
      /// messages collected during prediction.
      /// </summary>
      public abstract bool Predict( IDataVector Spectrum, out List<string> ErrorList );
      public abstract bool Predict( IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport, out List<string> ErrorList );
      public abstract bool Predict( IQuantParameters QuantParmObject, IDataVector SpectrumOrig, IDataVector Spectrum, bool DoReport, out List<string> ErrorList );
      #endregion Interface Functions.

      #region Public Methods.
      /// <summary>
      /// Measures one pathlength value from Spectrum. It builds a QRegionInfo from the
      /// QuantPathlength settings, maps the pathlength baseline and region types onto QRegInfo
      /// codes, and runs Area.CalculateArea. The location is returned in XExtract[0] and the value
      /// in YExtract[0]. The value is zeroed when no points were computed, and is then optionally
      /// scaled by a slope and intercept. QuantParamObject must be a UVQuantParamObject, because
      /// QPO is dereferenced without a null check.
      /// </summary>
      public bool ExtractPathlengthPoint( IQuantParameters QuantParamObject, IDataVector Spectrum, bool SavePL,
         out double[] XExtract, out double[] YExtract, ref List<string> ErrorList )
      {
         // Receives the error code from CalculateArea. At the end it is handed to
         // AddToMeasureError with -1 as the measure index.
         int dvErr = 0;
         double XDead;
         double[] YDead;

         UVQuantParamObject QPO = QuantParamObject as UVQuantParamObject;

         XExtract = null;
         YExtract = null;

         // Determine the Dead area to further improve the speed.
         DetermineBaseline( QPO, false, true, Spectrum, 0, out XDead, out YDead );

         // The outputs are one-element arrays preset to zero, so the caller gets a value even when
         // CalculateArea computes nothing.
         XExtract = new double[1];
         YExtract = new double[1];
         XExtract[0] = 0.0;
         YExtract[0] = 0.0;

         // Must make a copy of the param object each time
         // so it cannot be modified by a DataVectorOperations call,
         // since we could end up in a infinite loop.
         QRegionInfo QRegInfo = new QRegionInfo();
         // The region type is read once and used twice: to choose wQRegionType and to choose which
         // QRegInfo result fields fill the outputs.
         PathlengthRegionTypes PathRegionType = QPO.QuantPathlength.PathlengthRegionType;

         // The region and both baseline windows come straight from the pathlength settings. The
         // threshold is off and every pathlength measurement uses the AUTO_CLASSIC_ENVELOPE
         // calculation type.
         QRegInfo.dbQSRegion = QPO.QuantPathlength.PathRegionXStart;
         QRegInfo.dbQERegion = QPO.QuantPathlength.PathRegionXEnd;
         QRegInfo.bUseThreshold = false;
         QRegInfo.wQCalculationType = QCalculationTypes.AUTO_CLASSIC_ENVELOPE;
         // QR_CUSTOM is only a starting value, because every branch of the region-type mapping
         // below overwrites it.
         QRegInfo.wQRegionType = QRegionTypes.QR_CUSTOM;

         QRegInfo.dbQ1SBase = QPO.QuantPathlength.PathBase1Start;
         QRegInfo.dbQ1EBase = QPO.QuantPathlength.PathBase1End;
         QRegInfo.dbQ2SBase = QPO.QuantPathlength.PathBase2Start;
         QRegInfo.dbQ2EBase = QPO.QuantPathlength.PathBase2End;

         QRegInfo.dbOffset = QPO.QuantPathlength.PathBaselineOffset;

         BaselineTypes BaselineType = QPO.QuantPathlength.PathBaselineType;
         BaselineRangeTypes BaselineRange = QPO.QuantPathlength.PathBaselineRange;

         // QB_USE_CORRECT is the default, so BS_NONE and any baseline type not listed below keep
         // it. wQBasePts is set only by the branches that use it.
         QRegInfo.wQBaselineType = QBaselineTypes.QB_USE_CORRECT;
         if ( BaselineType == BaselineTypes.BS_NONE )
         {
            QRegInfo.wQBaselineType = QBaselineTypes.QB_USE_CORRECT;
         }
         else if ( BaselineType == BaselineTypes.BS_AVERAGE_BOTTOM )
         {
            QRegInfo.wQBaselineType = QBaselineTypes.QB_AVERAGE_BOTTOM;
            // Average-bottom uses 0 base points, unless the range is BS_3POINT, which asks for 10.
            QRegInfo.wQBasePts = 0;
            if ( BaselineRange == BaselineRangeTypes.BS_3POINT )
            {
               QRegInfo.wQBasePts = 10;
            }
         }
         else if ( BaselineType == BaselineTypes.BS_MEDIAN_BOTTOM )
         {
            QRegInfo.wQBaselineType = QBaselineTypes.QB_MEDIAN_BOTTOM;
         }
         else if ( BaselineType == BaselineTypes.BS_HINGE_BOTTOM )
         {
            QRegInfo.wQBaselineType = QBaselineTypes.QB_HINGE_BOTTOM;
         }
         else if ( BaselineType == BaselineTypes.BS_POINT_SLOPE ||
            BaselineType == BaselineTypes.BS_POINT_TO_POINT )
         {
            // POINT_TO_POINT really isn't available, it doesn't make sense
            //  for areas, since you don't have two points, but you have an
            //  area.
            if ( BaselineType == BaselineTypes.BS_POINT_SLOPE )
            {
               // BS_POINT_SLOPE uses one base point and BS_POINT_TO_POINT uses two. The range then
               // picks the point rule, and a range not matched below leaves QB_USE_CORRECT in
               // place.
               QRegInfo.wQBasePts = 1;
            }
            else
            {
               QRegInfo.wQBasePts = 2;
            }

            if ( BaselineRange == BaselineRangeTypes.BSR_HIGHEST_POINT )
            {
               QRegInfo.wQBaselineType = QBaselineTypes.QB_HIGHEST_POINT;
            }
            else if ( BaselineRange == BaselineRangeTypes.BSR_LOWEST_POINT )
            {
               QRegInfo.wQBaselineType = QBaselineTypes.QB_LOWEST_POINT;
            }
            else if ( BaselineRange == BaselineRangeTypes.BSR_AVERAGE_POINTS )
            {
               QRegInfo.wQBaselineType = QBaselineTypes.QB_AVERAGE_TWO;
            }
            else if ( BaselineRange == BaselineRangeTypes.BSR_MEASURE_POINTS )
            {
               QRegInfo.wQBaselineType = QBaselineTypes.QB_USER_TWO;
            }
         }

         // Each pathlength region type maps one-to-one onto a QRegionTypes code. The derivative
         // types map to the zero-crossing, maximum-peak and minimum-peak codes.
         if ( PathRegionType == PathlengthRegionTypes.INTERP )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_INTERP;
         }
         else if ( PathRegionType == PathlengthRegionTypes.PEAK_APEX )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_PEAK_APEX;
         }
         else if ( PathRegionType == PathlengthRegionTypes.PEAK_HEIGHT )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_PEAK_HEIGHT;
         }
         else if ( PathRegionType == PathlengthRegionTypes.PEAK_MAXIMUM )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_PEAKMAXIMUM;
         }
         else if ( PathRegionType == PathlengthRegionTypes.DERIV_CROSSING )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_ZEROCROSSING;
         }
         else if ( PathRegionType == PathlengthRegionTypes.DERIV_MAXPOS )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_MAXPEAK;
         }
         else if ( PathRegionType == PathlengthRegionTypes.DERIV_MAXNEG )
         {
            QRegInfo.wQRegionType = QRegionTypes.QR_MINPEAK;
         }
         else
         {
            // Any region type not matched above is measured as an area, with its peak location set
            // to the region start.
            QRegInfo.wQRegionType = QRegionTypes.QR_AREA;
            QRegInfo.dbQPeakLoc = QPO.QuantPathlength.PathRegionXStart;
         }

         // CalculateArea fills the result fields of QRegInfo, including numComputedPts. Its return
         // value becomes this method's result even if the value is later zeroed.
         bool dvRet = Area.CalculateArea( Spectrum, QRegInfo, ref dvErr );

         // Interpolated regions report the uncorrected interpolation location together with the
         // corrected interpolated value. All other types report the corrected point location
         // together with the corrected area.
         if ( PathRegionType == PathlengthRegionTypes.INTERP )
         {
            XExtract[0] = QRegInfo.dbUnCorrInterpLoc;
            YExtract[0] = QRegInfo.dbCorrInterpVal;
         }
         else
         {
            XExtract[0] = QRegInfo.dbCorrPointLoc;
            YExtract[0] = QRegInfo.dbCorrArea;
         }

         // When numComputedPts is 0, the no-valid-points reason is recorded only if no reason is
         // already set. When it is -1, the data-point-missing message overwrites any earlier
         // reason. In both cases the value becomes 0.0, while XExtract keeps the location
         // CalculateArea gave.
         if ( QRegInfo.numComputedPts == 0 )
         {
            if ( QPO.QuantGeneral.UncalibratedReason.Length == 0 )
            {
               QPO.QuantGeneral.UncalibratedReason = Quant.Properties.Resources.IDS_BadCalib_NoValidAnalyticalPts;
            }
            YExtract[0] = 0.0;
         }
         else if ( QRegInfo.numComputedPts == -1 )
         {
            QPO.QuantGeneral.UncalibratedReason = Quant.Properties.Resources.IDS_BadCalib_DataPointNotExist;
            YExtract[0] = 0.0;
         }

         // Correction runs only when CorrectPathlength is positive. With CorrectFromReference, the
         // general reference slope and intercept apply, and only if that slope is non-zero;
         // otherwise the pathlength slope and intercept always apply. Example: value 0.5, slope 2,
         // intercept 0.1 gives 1.1. A zeroed value still picks up the intercept.
         if ( QPO.QuantPathlength.CorrectPathlength > 0 )
         {
            if ( QPO.QuantPathlength.CorrectFromReference > 0 )
            {
               if ( QPO.QuantGeneral.RefSlope != 0.0 )
               {
                  YExtract[0] *= QPO.QuantGeneral.RefSlope;
                  YExtract[0] += QPO.QuantGeneral.RefIntcpt;
               }
            }
            else
            {
               YExtract[0] *= QPO.QuantPathlength.CorrectPathSlope;
               YExtract[0] += QPO.QuantPathlength.CorrectPathIntercept;
            }
         }

         // SavePL stores the final corrected value as both CurrentPathlength and PathResult.
         // PreParseEquation later reads CurrentPathlength when it substitutes PL() and Path().
         if ( SavePL )
         {
            QPO.QuantPathlength.CurrentPathlength = YExtract[0];
            QPO.QuantPathlength.PathResult = YExtract[0];
         }

         AddToMeasureError( -1, dvErr, ref ErrorList );
         return dvRet;
      }

      /// <summary>
      /// Convenience overload. The messages gathered in the local list are not returned to the
      /// caller.
      /// </summary>
      public bool ExtractPathlengthPoint( IQuantParameters QuantParamObject, IDataVector Spectrum, bool SavePL, out double[] XExtract, out double[] YExtract )
      {
         List<string> ErrorList = new List<string>();
         return ExtractPathlengthPoint( QuantParamObject, Spectrum, SavePL, out XExtract, out YExtract, ref ErrorList );
      }
      /// <summary>
      /// Count the points in the Region to determine what the user can
      /// do with a region 
      /// i.e. 
      /// If there is one point in region, then the user cannot do FIT, SLOPE, MULTI_SLOPE.
      /// </summary>
      public bool CountPointsInQuantRegion( IQuantParameters QuantParamObject, IDataVector Spectrum, int Region, out int Points )
      {
         bool dvret = true;

         UVQuantParamObject QPO = QuantParamObject as UVQuantParamObject;

         bool segExists = false;
         double[] xPts = null, yPts = null;
         double xS = 0.0, xE = 0.0, yS = 0.0;

         IDataVector subspec;

         // Region indexes RegionList directly, so it must be a valid region index.
         double XRegStart = QPO.QuantRegions.RegionList[Region].RegionXStart;
         double XRegEnd = QPO.QuantRegions.RegionList[Region].RegionXEnd;

         RegionTypes Type = QPO.QuantRegions.RegionList[Region].RegionType;

         Points = 0;

         // Only points need counting, all others will always result in 1.
         if ( Type == RegionTypes.REGION_POINTS ||
            Type == RegionTypes.REGION_MULTIPOINTS ||
            Type == RegionTypes.REGION_MULTIPOINT_TABLE )
         {
            // For point-type regions, the spectrum is cut to the region's X range and Points is
            // the length of that sub-spectrum's Y array. For example, a region covering 5 samples
            // gives 5. yPts is read without a null check, so GetPointers must supply an array.
            subspec = VectorTools.ExtractDataVector( Spectrum, XRegStart, XRegEnd );

            // Is this reporting the correct value of points.
            dvret = VectorTools.GetPointers( subspec, ref segExists, ref xPts, ref yPts, ref xS, ref xE, ref yS );

            Points = yPts.GetLength( 0 );
         }
         else
         {
            // Every other region type counts as a single point, whatever its width.
            Points = 1;
         }

         // Returns the GetPointers result for point-type regions and true for all others.
         return dvret;
      }

      /// <summary>
      /// Compute One Multi Measure measurement.
      /// 
      /// WARNING: 
      /// this does not take into account for the StartAt, StopAt, Invalid fields.  
      /// It is merely a computation of already extracted and validated spectrum points
      /// so it is highly dependent on how many points you give it.
      /// </summary>
      /// <param name="QuantParamObject">Parameter Object containing all information.</param>
      /// <param name="MeasureNum">Measurment number whose results to used to for the answer.</param>
      /// <param name="Type">Calculation type.</param>
      public bool MeasMultiSampleCompute( IQuantParameters QuantParamObject, int MeasureNum,
         MultiMeasureCalculationTypes Type, out double Result )
      {
         // Reduces the first Size entries of the measure's AnswerResultHistory to one number,
         // chosen by Type. Size is MeasMultiSize clipped to the history length. An entry equal to
         // MeasInvalidResultValue makes Result that invalid value, except for PREDICT_ORDER_LIST.
         // bRet is never changed, so the method always returns true.
         bool bRet = true;

         // Despite its name, numInvalid counts the non-NaN entries actually used. The cases below
         // use it as a divisor and as a first-value flag.
         int numInvalid = 0;
         Result = 0.0;
         double ResultVal;

         UVQuantParamObject QPO = QuantParamObject as UVQuantParamObject;

         int Size = QPO.QuantMeasurements.MeasurementList[MeasureNum].MeasMultiSize;
         int hiszIterations = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory.Count;
         double Invalid = QPO.QuantMeasurements.MeasurementList[MeasureNum].MeasInvalidResultValue;

         // Early in a run the history can be shorter than MeasMultiSize, so the window shrinks to
         // what exists. For example, MeasMultiSize 5 with 3 stored entries gives Size 3.
         if ( hiszIterations < Size )
         {
            // Allow you to not fail just because you are early on in getting historys.
            Size = hiszIterations;
         }

         // With Size 0 (an empty history or a non-positive MeasMultiSize), Result stays 0.0.
         if ( Size > 0 )
         {
            bool foundInval = false;
            // The scan stops at the first entry equal to Invalid. If Invalid is NaN the equality
            // never holds, so NaN entries are not treated as invalid at this point.
            for ( int xx = 0; !foundInval && ( xx < Size ); xx++ )
            {
               if ( QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx] == Invalid )
               {
                  foundInval = true;
               }
            }

            // if we found a invalid value and we are not looking
            //  at the prediction list, then the result is invalid.
            if ( !foundInval || Type == MultiMeasureCalculationTypes.PREDICT_ORDER_LIST )
            {

               switch ( Type )
               {
                  case MultiMeasureCalculationTypes.PREDICT_ORDER_LIST:
                     // Order-list reports how many history entries were considered, for example
                     // 3.0 for a three-entry window.
                     Result = (double)Size;
                     break;
                  case MultiMeasureCalculationTypes.PREDICT_MEAN:
                     // Mean of the non-NaN entries. For example, 2, NaN, 4 gives 6 / 2 = 3.
                     for ( int xx = 0; xx < Size; xx++ )
                     {
                        ResultVal = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                        if ( !double.IsNaN( ResultVal ) )
                        {
                           numInvalid++;
                           Result += QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                        }
                     }
                     Result /= numInvalid;
                     break;
                  case MultiMeasureCalculationTypes.PREDICT_STD_DEV:
                     {
                        // Sample standard deviation of the non-NaN entries with an n-1 divisor. A
                        // NaN entry also makes its difference NaN, so it is skipped in the second
                        // loop, and fewer than two usable values give 0. Example: 2, 4, 6 gives
                        // mean 4, squared differences 4 + 0 + 4 = 8, and sqrt(8 / 2) = 2.
                        double ValuesAverage = 0.0;
                        for ( int xx = 0; xx < Size; xx++ )
                        {
                           ResultVal = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                           if ( !double.IsNaN( ResultVal ) )
                           {
                              numInvalid++;
                              ValuesAverage += QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                           }
                        }

                        ValuesAverage /= numInvalid;

                        double Difference;
                        for ( int xx = 0; xx < Size; xx++ )
                        {
                           Difference = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx] - ValuesAverage;
                           if ( !double.IsNaN( Difference ) )
                           {
                              Result += ( Difference * Difference );
                           }
                        }
                        if ( numInvalid <= 1 )
                        {
                           Result = 0.0;
                        }
                        else
                        {
                           Result = System.Math.Sqrt( Result / ( numInvalid - 1 ) );
                        }
                     }
                     break;
                  case MultiMeasureCalculationTypes.PREDICT_MAX:
                     // Maximum of the non-NaN entries. The first usable entry seeds Result, so
                     // all-negative histories work; if every entry is NaN, Result stays 0.0.
                     for ( int xx = 0; xx < Size; xx++ )
                     {
                        ResultVal = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                        if ( !double.IsNaN( ResultVal ) )
                        {
                           if ( numInvalid == 0 )
                           {
                              Result = ResultVal;
                           }
                           else
                           {
                              if ( ResultVal > Result )
                              {
                                 Result = ResultVal;
                              }
                           }
                           numInvalid++;
                        }
                     }
                     break;
                  case MultiMeasureCalculationTypes.PREDICT_MIN:
                     // Minimum of the non-NaN entries, seeded the same way as the maximum case.
                     for ( int xx = 0; xx < Size; xx++ )
                     {
                        ResultVal = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                        if ( !double.IsNaN( ResultVal ) )
                        {
                           if ( numInvalid == 0 )
                           {
                              Result = ResultVal;
                           }
                           else
                           {
                              if ( ResultVal < Result )
                              {
                                 Result = ResultVal;
                              }
                           }
                           numInvalid++;
                        }
                     }
                     break;
                  case MultiMeasureCalculationTypes.PREDICT_RANGE:
                     // Range is the maximum minus the minimum of the non-NaN entries. The first
                     // usable entry seeds both bounds, so a single usable value gives 0.
                     double minval = 0.0;
                     double maxval = 0.0;
                     for ( int xx = 0; xx < Size; xx++ )
                     {
                        ResultVal = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                        if ( !double.IsNaN( ResultVal ) )
                        {
                           if ( numInvalid == 0 )
                           {
                              minval = ResultVal;
                              maxval = ResultVal;
                           }
                           else
                           {
                              if ( ResultVal > maxval )
                              {
                                 maxval = ResultVal;
                              }
                              else if ( ResultVal < minval )
                              {
                                 minval = ResultVal;
                              }
                           }
                           numInvalid++;
                        }
                     }
                     Result = maxval - minval;
                     break;

                  // Least-squares slope of the history against its reversed index: entry xx gets x
                  // = (Size - 1) - xx. x is centred and then multiplied by ms, while y is only
                  // centred. Example with ms 1 and history 6, 4, 2: x = 2, 1, 0, centred x = 1, 0,
                  // -1, centred y = 2, 0, -2, giving 4 / 2 = 2.
                  case MultiMeasureCalculationTypes.PREDICT_LIN_REGRESSION_MSEC:
                        {
                           // add measures to start at iteration 0, or
                           //  iteration 1 (don't ask) and see it take 
                           //  time to convert it, this converts it only once.
                           int Multi = QPO.QuantMeasurements.MeasurementList[MeasureNum].MeasMultiSize;
                           // Multi is clamped to at least 1 so the division by it below never
                           // divides by zero.
                           if ( Multi < 1 )
                           {
                              Multi = 1;
                           }

                           // ms is the time step per entry. A zero or negative scale falls back to
                           // 1.0.
                           double ms = QPO.QuantMeasurements.MeasurementList[MeasureNum].MeasMultiScale / Multi;

                           // fix the data if the user set it wrong.
                           if ( ms <= 0 )
                           {
                              ms = 1.0;
                           }
                           // are we the first one?
                           if ( Size == 1 )
                           {
                              // A one-entry window has no slope, so the entry divided by ms is
                              // returned instead.
                              Result = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[0] / ms;
                              break;
                           }

                           double xavg = 0;
                           double yavg = 0;
                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              ResultVal = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              if ( !double.IsNaN( ResultVal ) )
                              {
                                 numInvalid++;

                                 // changing the direction of the x-axis here just to see
                                 // how the slope changes, not anything of any import here,
                                 // should move Result down after scaling all done.
                                 xavg += ( ( Size - 1 ) - xx );
                                 yavg += QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              }
                           }

                           // Guards the averages against an all-NaN window, which leaves them at
                           // 0.
                           if ( numInvalid > 0 )
                           {
                              xavg /= numInvalid;
                              yavg /= numInvalid;
                           }

                           double xdiff;
                           double ydiff;

                           double ynum = 0;
                           double xden = 0;

                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              ydiff = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              if ( !double.IsNaN( ydiff ) )
                              {
                                 // Uses the same reversed index as the averaging loop, so centring
                                 // matches the xavg computed above.
                                 xdiff = ( Size - 1 ) - xx;

                                 // x scaling done here first, need to scale
                                 //  the y axis as well?
                                 xdiff = ( xdiff - xavg ) * ms;

                                 ydiff -= yavg;

                                 ynum += ( xdiff * ydiff );
                                 xden += ( xdiff * xdiff );
                              }
                           }

                           // xden is 0 when only one usable value exists, and Result then stays
                           // 0.0.
                           if ( xden > 0 )
                           {
                              Result = ynum / xden;
                           }

                           // Writing calibration points to a file to analyze
                           //  as a spreadsheet of data.
                           if ( Size == Multi ) 
                           {
                              // Once the window has reached the full MeasMultiSize, each usable
                              // pair of centred, scaled x and raw y is written as a tab-separated
                              // line to MultiSlopeResults.txt in the temp folder. The file is
                              // overwritten on every such call.
                              System.IO.StreamWriter sw = new System.IO.StreamWriter( System.IO.Path.GetTempPath() + "MultiSlopeResults.txt" );
                              for ( int xx = 0; xx < Size; xx++ )
                              {
                                 ydiff = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                                 if ( !double.IsNaN( ydiff ) )
                                 {
                                    xdiff = ( Size - 1 ) - xx;

                                    // x scaling done here first, need to scale
                                    //  the y axis as well?
                                    xdiff = ( xdiff - xavg ) * ms;

                                    string textline = xdiff.ToString() + "\t";
                                    textline += ydiff.ToString();
                                    
                                    sw.WriteLine( textline );
                                 }
                              }
                              sw.Close();
                           }
                           break;
                        }
                     // linear regression minus a line with the min slope between
                     //  the outliers, thus the slope is based on the min/max points.
                  case MultiMeasureCalculationTypes.PREDICT_KINETIC_SLOPE:
                        {
                           // Needs at least three entries, otherwise the result is 0.0. This case
                           // does not skip NaN entries, so a single NaN makes the result NaN.
                           if ( Size <= 2 )
                           {
                              Result = 0.0;
                              break;
                           }

                           /// Avg Y values.
                           double avgY = 0;
                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              avgY += QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                           }
                           avgY /= Size;

                           double xval;
                           double yval;

                           double TopNum = 0;
                           double TopDen = 0;

                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              // x is the reversed index centred on zero; for Size 5 it runs 2, 1,
                              // 0, -1, -2. TopNum / TopDen is then the least-squares slope of the
                              // centred y against x.
                              xval = ( Size - 1 ) - xx;
                              xval -= 0.5 * ( Size - 1 );
                              yval = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              yval -= avgY;

                              TopNum += ( xval * yval );
                              TopDen += ( xval * xval );
                           }

                           double slope = 0.0;
                           // this is error, but just set to 0.0
                           if ( TopDen > 0 )
                           {
                              slope = ( TopNum / TopDen );
                           }

                           // Make the smalles slope between
                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              xval = ( Size - 1 ) - xx;
                              xval -= 0.5 * ( Size - 1 );
                              double value = slope * xval;

                              yval = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              yval -= avgY;

                              Result += ( yval - value );
                           }
                           Result = Result / Size;

                           break;
                        }
                  // Finds the root mean square to an line between the
                  //  min and max values of time.
                  case MultiMeasureCalculationTypes.PREDICT_RMS_KINSLOPE:
                        {
                           // Same setup as the kinetic slope: at least three entries, and no NaN
                           // skipping.
                           if ( Size <= 2 )
                           {
                              Result = 0.0;
                              break;
                           }

                           /// Avg Y values.
                           double avgY = 0;
                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              avgY += QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                           }
                           avgY /= Size;

                           double xval;
                           double yval;

                           double TopNum = 0;
                           double TopDen = 0;

                           // min/max slope
                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              xval = ( Size - 1 ) - xx;
                              xval -= 0.5 * ( Size - 1 );
                              yval = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              yval -= avgY;

                              TopNum += ( xval * yval );
                              TopDen += ( xval * xval );
                           }

                           double slope = 0.0;
                           // this is error, but just set to 0.0
                           if ( TopDen > 0 )
                           {
                              slope = ( TopNum / TopDen );
                           }

                           // Find Diff, square, add together.
                           for ( int xx = 0; xx < Size; xx++ )
                           {
                              xval = ( Size - 1 ) - xx;
                              xval -= 0.5 * ( Size - 1 );
                              double value = slope * xval;

                              yval = QPO.QuantMeasurements.MeasurementList[MeasureNum].AnswerResultHistory[xx];
                              yval -= avgY;

                              yval = yval - value;

                              Result += ( yval * yval );
                           }
                           Result = Result / Size;
                           Result = System.Math.Sqrt( Result );

                           break;
                        }

                  // Any other calculation type leaves Result at 0.0.
                  default:
                     break;
               }
            }
            else
            {
               // An invalid entry in the window makes the whole statistic the invalid marker
               // value.
               Result = Invalid;
            }
         }

         return bRet;
      }

      /// <summary>
      /// Extract all meausres from a Spectrum based on the QuantParamObject.
      /// Optionally Un-Apply Path correction and Un-Apply MEC if necessary.
      /// </summary>
      public bool ExtractAllMeasures( IQuantParameters QuantParamObject, IDataVector Spectrum, bool Correct, ref List<string> ErrorList )
      {
         // Fills MeasAnswerResult for every measure from one preprocessed copy of Spectrum, then
         // corrects the values in place. The order of the passes matters, because each pass reads
         // what the previous one wrote. ret keeps the preprocessing result ANDed with every
         // extraction result.
         bool ret = true;

         UVQuantParamObject QPO = QuantParamObject as UVQuantParamObject;

         int NumSamples;
         double[] XSamples, YSamples;

         int numMeas = QPO.QuantMeasurements.NumberMeasurements;

         IDataVector Spec;
         // Preprocessing runs once. Its output Spec is shared by all measure extractions, and ret
         // is overwritten here.
         ret = PreprocessSpectrum( QPO, true,
            Spectrum, 1.0, out Spec, ref ErrorList );

         for ( int xx = 0; xx < numMeas; xx++ )
         {
            // YSamples[0] is read without a check, so ExtractPointsInRegion must return at least
            // one sample for each measure.
            ret &= ExtractPointsInRegion( QPO, true, Spec, xx,
               out NumSamples, out XSamples, out YSamples, ref ErrorList );

            // save results
            QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult = YSamples[0];
            // A NaN result is tagged as coming from the spectrum. A non-NaN result leaves the
            // existing MeasAnswerNanType unchanged.
            if ( BasicMathTools.IsNaN( YSamples[0] ) )
            {
               QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerNanType = WhyANaN.SPECTRUM;
            }
         }

         // Un-Apply Correction if active.
         // YIntRes[xx] =
         // SSum(j,nPek,M[xx,j]*Y[j]) +
         // M¢PctMeas[nHP[xx],xx]*YIntRes[xx];
         if ( Correct )
         {
            // For each non-NaN measure with MeasUsePctMeasCorrect, factor times result is
            // subtracted for every other measure. This is limited to the shorter of the factor
            // list and the measure count. Results are written back inside the loop, so earlier
            // measures contribute their already corrected values. Example: result 10, factors 0
            // and 0.2, other result 5 gives 10 - 1 = 9.
            for ( int xx = 0; xx < numMeas; xx++ )
            {
               double size = QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult;
               if ( !BasicMathTools.IsNaN( size ) )
               {
                  if ( QPO.QuantMeasurements.MeasurementList[xx].MeasUsePctMeasCorrect )
                  {
                     int numPlets = QPO.QuantMeasurements.MeasurementList[xx].MeasPctMeasCorrect.Count;
                     // we need not do more then the number of measures
                     if ( numPlets > numMeas )
                     {
                        numPlets = numMeas;
                     }
                     for ( int spec = 0; spec < numPlets; spec++ )
                     {
                        // Skip me.
                        if ( spec != xx )
                        {
                           size -= QPO.QuantMeasurements.MeasurementList[xx].MeasPctMeasCorrect[spec] *
                              QPO.QuantMeasurements.MeasurementList[spec].MeasAnswerResult;
                        }
                     }
                  }
               }
               QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult = size;
            }
         }

         // Perform a slope and/or offset correction if necessary.
          // done to the final result
        double MECSlope;
        double MECOffset;
        // Each non-NaN result with MeasLinearCorrect becomes result times MeasSlope plus
        // MeasIntercept. For example, 9 with slope 1.1 and intercept -0.5 gives 9.4.
        for (int Meas = 0; Meas < numMeas; Meas++)
        {
           double size = QPO.QuantMeasurements.MeasurementList[Meas].MeasAnswerResult;
            if (BasicMathTools.IsNaN(size) == false)
            {
                if (QPO.QuantMeasurements.MeasurementList[Meas].MeasLinearCorrect)
                {
                    MECSlope = QPO.QuantMeasurements.MeasurementList[Meas].MeasSlope;
                    MECOffset = QPO.QuantMeasurements.MeasurementList[Meas].MeasIntercept;

                    size = size * MECSlope;//  YY2Raw = YYIntRawMEC * SLOPMEC + OFFMEC;
                    size = size + MECOffset;
                }
            }
            QPO.QuantMeasurements.MeasurementList[Meas].MeasAnswerResult = size;
        }

         // >>>>P-region:  UnCorrect for Conc: YYIntRes(j) = YYIntRes(j)/[Q.RefConc(nQM,j) + 1]   
         //                             for j = 1 to nVAR+1
         for ( int xx = 0; xx < numMeas; xx++ )
         {
            // X-axis results are left alone. For the others, UnCorrectConcForStd receives 0.0 when
            // TQMethodType is 68 and 1.0 otherwise.
            if ( !QPO.QuantMeasurements.MeasurementList[xx].MeasIsXAxisResult )
            {
               double size;
               if ( QPO.QuantGeneral.TQMethodType == 68 )
               {
                  UnCorrectConcForStd( QPO, xx, 0.0, QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult, out size );
               }
               else
               {
                  UnCorrectConcForStd( QPO, xx, 1.0, QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult, out size );
               }
               QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult = size;
            }
         }
         Spec = null;
         return ret;
      }


      /// <summary>
      /// Convenience overload. The collected messages are discarded.
      /// </summary>
      public bool ExtractAllMeasures( IQuantParameters QuantParamObject, IDataVector Spectrum, bool Correct)
      {
          List<string> ErrorList = new List<string>();
          return ExtractAllMeasures(QuantParamObject, Spectrum, Correct, ref ErrorList);
      }
      /// <summary>
      /// This is only needed when FMEC is not used.
      /// </summary>
      public bool RemoveMeasureContribution( IQuantParameters QuantParamObject, int Region, double YOriginal, out double YFinal )
      {
         // YYIntRaw[nReg] = SSum(j,nPek,M[nReg,j]*Y[j]) + M¢[nReg,xx]*YIntRaw[xx];
         bool ret = true;

         UVQuantParamObject QPO = QuantParamObject as UVQuantParamObject;

         // YFinal is changed only when the region uses percent-measure correction. Each of the
         // first min(measure count, factor count) measures then has its current result times the
         // region's factor subtracted. Unlike ExtractAllMeasures, no index is skipped and NaN
         // results are not filtered. Example: Y 2, factors 0.1 and 0.5, results 4 and 2 gives 2 -
         // 0.4 - 1 = 0.6. ret is never changed, so the method always returns true.
         YFinal = YOriginal;

         if ( QPO.QuantRegions.RegionList[Region].RegUsePctMeasCorrect == true )
         {
            int size = QPO.QuantMeasurements.NumberMeasurements;
            if ( QPO.QuantRegions.RegionList[Region].RegionPctMeasCorrect.Count < size )
            {
               size = QPO.QuantRegions.RegionList[Region].RegionPctMeasCorrect.Count;
            }

            double PctMeasCorrect;
            for ( int xx = 0; xx < size; xx++ )
            {
               PctMeasCorrect = QPO.QuantRegions.RegionList[Region].RegionPctMeasCorrect[xx];
               YFinal = YFinal - PctMeasCorrect * QPO.QuantMeasurements.MeasurementList[xx].MeasAnswerResult;
            }               
         }

         return ret;
      }

      /// <summary>
      /// Used to determine whether to grab another spectrum from
      /// a user for when factors are used
      /// </summary>
      public int IsReferenceSpectrumNeeded( IQuantParameters QuantParmObject )
      {
         // Returns 1 for any subtract option other than NO_SUBTRACT and SUBTRACT_SPECTRUM, and 0
         // otherwise.
         int isref = 0;

         UVQuantParamObject QPO = QuantParmObject as UVQuantParamObject;

         if ( QPO.QuantProcessing.ProcSubtractOption != (int)ProcessingSubtractTypes.NO_SUBTRACT &&
            QPO.QuantProcessing.ProcSubtractOption != (int)ProcessingSubtractTypes.SUBTRACT_SPECTRUM )
         {
            isref = 1;
         }
         return isref;
      }

      public string PreParseEquation( IQuantParameters QuantParamObject, string equation )
      {
         // Rewrites equation text before parsing. Path() and PL() become numbers, and for classic
         // methods, bare names inside C(), M() and V() are quoted, with measure and composite
         // names prefixed where they clash. The renames are stored back into the parameter object,
         // so calling this can change MeasName and CompositeName.
         string preequation = equation;
         UVQuantParamObject QPO = QuantParamObject as UVQuantParamObject;

         // PL() becomes CurrentPathlength and Path() becomes a tenth of it; a zero pathlength
         // gives 10 and 1. For example, pathlength 5 gives PL() = 5 and Path() = 0.5. The
         // invariant culture keeps a '.' decimal separator that the parser can read in any locale.
         double PL = QPO.QuantPathlength.CurrentPathlength;
         double PL10 = PL / 10.0;
         if ( PL == 0.0 )
         {
            PL = 10.0;
            PL10 = 1.0;
         }

         // Any exception inside is swallowed, and the text as rewritten up to that point is
         // returned.
         try
         {
            // replace path() with the correct value.
            if ( preequation.Contains( "Path()" ) )
            {
               preequation = preequation.Replace( "Path()",
                  PL10.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
            }
            // replace pl() with the correct value.
            if ( preequation.Contains( "PL()" ) )
            {
               preequation = preequation.Replace( "PL()",
                  PL.ToString( System.Globalization.CultureInfo.InvariantCulture ) );
            }

            // components, measures and composites are only in CLASSIC methods.
            if ( QPO.QuantGeneral.TQMethodType == (int)MethodTypes.CLASSIC_METHOD )
            {

               // Replace changes every occurrence of the bare form, and names are handled in
               // component list order.
               int numComps = QPO.QuantComponents.ComponentList.Count;

               // fix things like
               // C(water) to C("water").  And things like
               // C(50.00) do nothing here.
               for ( int xx = 0; xx < numComps; xx++ )
               {
                  string name = QPO.QuantComponents.ComponentList[xx].ComponentName;

                  string cname = "C(" + name + ")";

                  if ( preequation.Contains( cname ) )
                  {
                     string newname = "C(\"" + name + "\")";
                     preequation = preequation.Replace( cname, newname );
                  }
               }

               int numMeas = QPO.QuantMeasurements.MeasurementList.Count;

               // rename all measures like "meas" which is a child
               // of a "component" or "composite" to "_meas".
               for ( int xx = 0; xx < numMeas; xx++ )
               {
                  // A measure named the same as a component gets a leading underscore, stored in
                  // the parameter object. Both M(name) and M(_name) in the text then become
                  // M("_name"). On later calls the stored name already starts with '_', so the
                  // plain form still maps to it. An empty name makes mname[0] throw, which ends
                  // the rewriting through the catch.
                  string mname = QPO.QuantMeasurements.MeasurementList[xx].MeasName;

                  for ( int yy = 0; yy < numComps; yy++ )
                  {
                     if ( QPO.QuantComponents.ComponentList[yy].ComponentName.Equals( mname ) )
                     {
                        mname = "_" + mname;
                        QPO.QuantMeasurements.MeasurementList[xx].MeasName = mname;
                        break;
                     }
                  }

                  string cname = "M(" + mname + ")";
                  string newname = "M(\"" + mname + "\")";
                  if ( mname[0] == '_' )
                  {
                     string oldname = "M(" + mname.Substring( 1 ) + ")";
                     if ( preequation.Contains( oldname ) )
                     {
                        preequation = preequation.Replace( oldname, newname );
                     }
                  }
                  if ( preequation.Contains( cname ) )
                  {
                     preequation = preequation.Replace( cname, newname );
                  }
               }

               int numComposites = QPO.QuantComposites.CompositeList.Count;

               // rename all composites like "comp" to "__comp",
               // also change those which are like measures "_meas"
               //  change components like "comp" to "__comp"
               for ( int xx = 0; xx < numComposites; xx++ )
               {
                  // A composite gets a "__" prefix if its name equals any composite's equation. It
                  // then gets another for each component name it matches and for each measure name
                  // it matches, where measure names may already carry '_'. So one composite can
                  // gain more than one prefix, each stored in the parameter object.
                  string cname = QPO.QuantComposites.CompositeList[xx].CompositeName;

                  // first make sure you aren't set like other composite
                  // composite equations.
                  for ( int yy = 0; yy < numComposites; yy++ )
                  {
                     if ( QPO.QuantComposites.CompositeList[yy].CompositeEquation.Equals( cname ) )
                     {
                        cname = "__" + cname;
                        QPO.QuantComposites.CompositeList[xx].CompositeName = cname;
                        break;
                     }
                  }
                  // fix the name if it is like a component name.
                  for ( int yy = 0; yy < numComps; yy++ )
                  {
                     if ( QPO.QuantComponents.ComponentList[yy].ComponentName.Equals( cname ) )
                     {
                        cname = "__" + cname;
                        QPO.QuantComposites.CompositeList[xx].CompositeName = cname;
                     }
                  }
                  // fix this if it is like a measure name
                  for ( int yy = 0; yy < numMeas; yy++ )
                  {
                     if ( QPO.QuantMeasurements.MeasurementList[yy].MeasName.Equals( cname ) )
                     {
                        cname = "__" + cname;
                        QPO.QuantComposites.CompositeList[xx].CompositeName = cname;
                     }
                  }

                  // Fix the one with no '_' on it!
                  string vcname = "V(" + cname + ")";
                  string newname = "V(\"" + cname + "\")";
                  // Only the first two characters are stripped to find the old form. So with a
                  // stacked prefix, only the one-level-shorter V() text is mapped to the new
                  // quoted name.
                  if ( ( cname[0] == '_' ) &&
                     ( cname[1] == '_' ) )
                  {
                     string oldname = "V(" + cname.Substring( 2 ) + ")";
                     if ( preequation.Contains( oldname ) )
                     {
                        preequation = preequation.Replace( oldname, newname );
                     }
                  }
                  if ( preequation.Contains( vcname ) )
                  {
                     preequation = preequation.Replace( vcname, newname );
                  }

               }
            }
         }
         catch
         {
         }
         return preequation;
      }

      /// <summary>
      /// The base class lists no replicates and returns false with a null list. Derived classes may
      /// override it.
      /// </summary>
      public virtual bool ListReplicatesByIndex( int CurrentIndex, out List<int> Replicates )
      {
         bool ret = false;
         Replicates = null;
         return ret;
      }

      /// <summary>
      /// Same base behaviour as the index form: false and a null list.
      /// </summary>
      public virtual bool ListReplicatesByName( string CurrentName, out List<int> Replicates )
      {
         bool ret = false;
         Replicates = null;
         return ret;
      }
      /// <summary>
      /// Counts through the virtual list call, so a derived class only needs to override the list
      /// method. The count is 0 when the list call returns false or a null list.
      /// </summary>
      public virtual bool CountReplicatesByIndex( int CurrentIndex, out int ReplicateCount )
      {
         List<int> Replicates = null;
         ReplicateCount = 0;
         bool ret = ListReplicatesByIndex( CurrentIndex, out Replicates );
         if ( ret && Replicates != null )
         {
            ReplicateCount = Replicates.Count;
         }
         Replicates = null;
         return ret;
      }

      /// <summary>
      /// The base class reports no multiplets: false with a null list.
      /// </summary>
      public virtual bool ListMultipletsByIndex( int CurrentIndex, out List<int> Multiplets )
      {
         bool ret = false;
         Multiplets = null;
         return ret;
      }

      /// <summary>
      /// Counts through ListMultipletsByIndex in the same way as CountReplicatesByIndex.
      /// </summary>
      public virtual bool CountMultipletsByIndex( int CurrentIndex, out int MultipletCount )
      {
         List<int> Multiplets = null;
         MultipletCount = 0;
         bool ret = ListMultipletsByIndex( CurrentIndex, out Multiplets );
         if ( ret && Multiplets != null )
         {
            MultipletCount = Multiplets.Count;
         }
         Multiplets = null;
         return ret;
      }

      /// <summary>
      /// There is a special requirement that the factor method have
      /// a region for every component that there is in the number
      /// of components (which is used to calculate the number of regions)
      /// and we have to distribute to each of them the correct RegionsUsed
      /// so that the TQ Library gets enough information.
      /// </summary>
      public virtual bool UpdateRegionUsedForFactorMethod()
      {
         // Works on m_QuantParamObject rather than an argument. Returns false when it is not a
         // UVQuantParamObject, when the component and region counts differ, or when any component
         // has ComponentUseExtinction 0.
         UVQuantParamObject QPO = m_QuantParamObject as UVQuantParamObject;
         if ( QPO == null )
         {
            return false;
         }

         int numComps = QPO.QuantComponents.NumberComponents;
         int numRegions = QPO.QuantRegions.NumberRegions;

         if ( numComps != numRegions )
         {
            return false;
         }

         bool useThis = true;

         // The loop does not stop at the first zero, but the outcome is the same: any single zero
         // rejects the update.
         for ( int xx = 0; xx < numComps; xx++ )
         {
            if ( QPO.QuantComponents.ComponentList[xx].ComponentUseExtinction == 0 )
            {
               useThis = false;
            }
         }

         // Cannot deal with that so just return.
         if ( useThis == false )
         {
            return false;
         }

         // It only happens on the number of
         //  components minus one.
         int lastListing = ( numComps - 1 );

         // we are updating the full list, so clear the old one.
         if ( QPO.QuantRegions.RegionList[lastListing].RegionUsed == null )
         {
            // The last region's RegionUsed is rebuilt from scratch as all zeros except a 1 at its
            // own index. For 3 components that gives 0, 0, 1.
            QPO.QuantRegions.RegionList[lastListing].RegionUsed = new ListWithEvents<int>();
         }
         else
         {
            QPO.QuantRegions.RegionList[lastListing].RegionUsed.Clear();
         }

         // the last one is the number of components all on, 
         for ( int xx = 0; xx < numComps; xx++ )
         {
            if ( xx == lastListing )
            {
               QPO.QuantRegions.RegionList[lastListing].RegionUsed.Add( 1 );
            }
            else
            {
               // Switch off all other comps in this one.
               QPO.QuantRegions.RegionList[lastListing].RegionUsed.Add( 0 );
            }
         }

         // fix all the rest of them.
         for ( int xx = 0; xx < lastListing; xx++ )
         {
            // An earlier region with no list gets an identity row, for example 1, 0, 0 for region
            // 0. An existing list keeps its entries and is padded with zeros to numComps, so
            // region 1 holding just 1 becomes 1, 0, 0.
            if ( QPO.QuantRegions.RegionList[xx].RegionUsed == null )
            {
               QPO.QuantRegions.RegionList[xx].RegionUsed = new ListWithEvents<int>();
               for ( int yy = 0; yy < numComps; yy++ )
               {
                  if ( yy == xx )
                  {
                     QPO.QuantRegions.RegionList[xx].RegionUsed.Add( 1 );
                  }
                  else
                  {
                     QPO.QuantRegions.RegionList[xx].RegionUsed.Add( 0 );
                  }
               }
            }
            else
            {
               // however if the size is shorter, then we need fix it of course.
               for ( int yy = QPO.QuantRegions.RegionList[xx].RegionUsed.Count; yy < numComps; yy++ )
               {
                  QPO.QuantRegions.RegionList[xx].RegionUsed.Add( 0 );
               }
            }

         }

         return true;
      }

      #region Probably Should Not Be Methods Calls.

      public bool PreExperiment()
      {
         return PreExperiment( null );
      }
      /// <summary>
      /// A null argument falls back to m_QuantParamObject. Resetting SampleCurrentPlet and the
      /// answer histories means MeasMultiSampleCompute starts each experiment from an empty window.
      /// </summary>
      public bool PreExperiment( IQuantParameters QuantParmObject )
      {
         UVQuantParamObject QPO;
         if ( QuantParmObject == null )
         {
            QPO = m_QuantParamObject as UVQuantParamObject;
         }
         else
         {
            QPO = QuantParmObject as UVQuantParamObject;
         }

         if ( QPO == null )
         {
            return false;
         }

         QPO.QuantGeneral.SampleCurrentPlet = 0;

         // MultiMeasures, clear the history sweet spot.
         for ( int lp = 0; lp < QPO.QuantMeasurements.MeasurementList.Count; lp++ )
         {
                    QPO.QuantMeasurements.MeasurementList[lp].AnswerResultHistory.Clear();
         }

         return true;
      }

      public bool PostExperiment()
      {
         return PostExperiment( null );
      }
      /// <summary>
      /// Uses the same null fallback as PreExperiment. It also clears the sample repeat lists of
      /// every component, measurement and composite, so results from one experiment do not carry
      /// into the next.
      /// </summary>
      public bool PostExperiment( IQuantParameters QuantParmObject )
      {
         UVQuantParamObject QPO;
         if ( QuantParmObject == null )
         {
            QPO = m_QuantParamObject as UVQuantParamObject;
         }
         else
         {
            QPO = QuantParmObject as UVQuantParamObject;
         }

         if ( QPO == null )
         {
            return false;
         }

         QPO.QuantGeneral.SampleCurrentPlet = 0;

         for ( int comploop = 0; comploop < QPO.QuantComponents.ComponentList.Count; comploop++ )
         {
            QPO.QuantComponents.ComponentList[comploop].SampleRepeatResults.Clear();
            QPO.QuantComponents.ComponentList[comploop].SampleRepeatUncorrected.Clear();
            QPO.QuantComponents.ComponentList[comploop].SampleRepeatCorrected.Clear();
         }

         for ( int measloop = 0; measloop < QPO.QuantMeasurements.MeasurementList.Count; measloop++ )
         {
            QPO.QuantMeasurements.MeasurementList[measloop].SampleRepeatResults.Clear();

            // MultiMeasures, clear the history sweet spot.
            QPO.QuantMeasurements.MeasurementList[measloop].AnswerResultHistory.Clear();
         }

         for ( int comploop = 0; comploop < QPO.QuantComposites.CompositeList.Count; comploop++ )
         {
            QPO.QuantComposites.CompositeList[comploop].SampleRepeatResults.Clear();
            QPO.QuantComposites.CompositeList[comploop].SampleRepeatString.Clear();
         }

         return true;
      }


      /// <summary>
      /// For the Quant Solutions to use a comparable call for
      /// opening a File and running it.
      /// </summary>
      public bool Predict( IQuantParameters QuantParmObject, string SpectrumFileName,
         bool DoReport, out List<string> ErrorList )
      {
         // Same as the overload below, with writing of the spectra file turned off.
         return Predict( QuantParmObject, SpectrumFileName, DoReport, false, out ErrorList );
      }

      /// <summary>
      /// For the Quant Solutions to use a comparable call for
      /// opening a File and running it.
      /// </summary>
      public bool Predict( IQuantParameters QuantParmObject, string SpectrumFileName,
         bool DoReport, bool bWriteFile, out List<string> ErrorList )
      {
         // A null reader result produces an error list with one formatted message, and the method
         // returns false. Otherwise the spectra object itself is passed to Predict as the
         // IDataVector.
         DataContainers.IRSpectra spectra = DataFileIO.SpaFileReader.makeObj( SpectrumFileName );
         if ( spectra == null )
         {
            ErrorList = new List<string>();
            ErrorList.Add( String.Format( Properties.Resources.IDS_UnableToReadSpectrum, SpectrumFileName ) );
            return false;
         }
         IDataVector Spectrum = spectra;
         bool ret = Predict( QuantParmObject, Spectrum, DoReport, out ErrorList );
         // this is just for further debugging to see if things are working
         // for an example, some users files.
         if ( bWriteFile )
         {
            // With bWriteFile, the spectra object is written to a fixed file path after
            // prediction, whatever Predict returned.
            DataFileIO.SpaFileWriter.writeFile( "c:\\My documents\\user_MyTest.spa", spectra );
         }
         return ret;
      }

      #endregion Probably Should Not Be Methods Calls.


      #endregion Public Methods.

   }
}
