/*
 * Fits a baseline to part of a spectrum for a quantitation method and returns it as a centre
 * abscissa plus up to three polynomial coefficients. DetermineBaseline first takes its range
 * settings from one of three sources: the pathlength settings, one measurement entry or one region
 * entry. It then switches on the baseline type and, for point baselines, on the range type.
 * Sub-ranges are cut from the spectrum with VectorTools and reduced to one point by
 * QuantUtilities, either by averaging or by a min/max search, while the linear and quadratic types
 * run a least-squares fit in place. Failures found here set UncalibratedReason on the parameter
 * object and clear the returned flag.
 */
#region Using directives

using QuantInterfaces;
using Quant.Properties;
using System;
using DataVectorInterfaces;
using DataVectorBaseItems;
using DataVectorOperations;
using DataVectorResources;
using ItemParameters;
using RobUtils;
using StringUtils;
using QuantFileFormat;
using NorleriaDefines;

#endregion

namespace Quant
{
  #region Class definitions

  /// <summary>
  /// Abstract class where all required methods are declared.
  /// </summary>
  public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
  {
    #region IQuantitationMethod Members

    /// <summary>
    /// Determines the <see cref="IQuantMethodInterface.DetermineBaseline">Baseline</see> for a region
    /// </summary>
    public bool DetermineBaseline(IQuantParameters QuantParamObject, bool DoMeasure, bool DoPathlength, IDataVector Spectrum, int Region, out double YOffset, out double[] YBaseline)
    {
      // LINEAR_FIT_SIZE is both the minimum point count for a linear fit and, plus one, the length
      // of YBaseline. Changing it resizes the output array, which the quadratic case indexes up to
      // [2].
      const int LINEAR_FIT_SIZE = 2;
      const int QUADRATIC_FIT_SIZE = 3;

      //Place holders for averaging minimim or maximum ordinates
      double XAvg = 0.0;
      double YAvg = 0.0;
      // N receives the point count reported by the QuantUtilities helpers, and in the fits it
      // counts the extracted points; a zero count after a min/max search signals that the range
      // held no usable data.
      double N;

      // isFinite is only the flag passed to FindMinOrMaxInRange in the single-point case, and it
      // is true solely for AvgMaxInRange.
      bool isFinite;

      double CalcX = 0.0;
      double CalcY = 0.0;
      // isEqu, FirstX, LastX and dv are filled by VectorTools.GetPointers; when isEqu is set, the
      // fits rebuild each abscissa from FirstX and LastX instead of reading XArray.
      bool isEqu = false;
      double[] XArray = null;
      double[] YArray = null;

      double FirstX = 0.0;
      double LastX = 0.0;

      // In the quadratic fit LowWN and HighWN are reused as the determinant of the normal
      // equations and as the quadratic coefficient, not as range bounds.
      double LowWN;
      double HighWN;

      int cnt;

      double dv = 0.0;
      // Sums of powers of the mean-centred abscissa X, and of X and X squared times the
      // mean-centred ordinate, which feed the least-squares normal equations.
      double Sx2, Sx3, Sx4, Sxy, Sx2y;

      // Entries of the adjugate of the quadratic normal-equation matrix; dividing them by its
      // determinant gives the needed entries of its inverse.
      double RowOne_TwoNumber;
      double RowTwo_OneNumber;
      double RowTwo_TwoNumber;
      double RowTwo_ThreeNumber;
      double RowThree_TwoNumber;

      bool result = true;

      // The parameter object must be a UVQuantParamObject: with any other type the as-cast yields
      // null and the first member access below throws NullReferenceException.
      UVQuantParamObject calledQuantParamObject = QuantParamObject as UVQuantParamObject;

      YOffset = 0;
      YBaseline = null;

      double GetPathRegionXStart;
      double GetPathRegionXEnd;
      double GetPathBase1Start;
      double GetPathBase1End;
      double GetPathBase2Start;
      double GetPathBase2End;
      double GetPathBaselineOffset;
      BaselineTypes GetPathBaselineType = 0;
      BaselineRangeTypes GetPathBaselineRange = 0;

      // DoPathlength takes priority over DoMeasure. When DoMeasure is set, Region indexes the
      // measurement list, and when both flags are false it indexes the region list, so it must be
      // in range for whichever list is chosen.
      if (DoPathlength)
      {
        GetPathRegionXStart = calledQuantParamObject.QuantPathlength.PathRegionXStart;
        GetPathRegionXEnd = calledQuantParamObject.QuantPathlength.PathRegionXEnd;
        GetPathBase1Start = calledQuantParamObject.QuantPathlength.PathBase1Start;
        GetPathBase1End = calledQuantParamObject.QuantPathlength.PathBase1End;
        GetPathBase2Start = calledQuantParamObject.QuantPathlength.PathBase2Start;
        GetPathBase2End = calledQuantParamObject.QuantPathlength.PathBase2End;
        GetPathBaselineOffset = calledQuantParamObject.QuantPathlength.PathBaselineOffset;
        GetPathBaselineType = calledQuantParamObject.QuantPathlength.PathBaselineType;
        GetPathBaselineRange = calledQuantParamObject.QuantPathlength.PathBaselineRange;
      }
      else if (DoMeasure)
      {
        GetPathRegionXStart = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegionXStart;
        GetPathRegionXEnd = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegionXEnd;
        GetPathBase1Start = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBase1Start;
        GetPathBase1End = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBase1End;
        GetPathBase2Start = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBase2Start;
        GetPathBase2End = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBase2End;
        GetPathBaselineOffset = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBaseOffset;
        GetPathBaselineType = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBaselineType;
        GetPathBaselineRange = calledQuantParamObject.QuantMeasurements.MeasurementList[Region].MeasRegBaselineRange;
      }
      else
      {
        GetPathRegionXStart = calledQuantParamObject.QuantRegions.RegionList[Region].RegionXStart;
        GetPathRegionXEnd = calledQuantParamObject.QuantRegions.RegionList[Region].RegionXEnd;
        GetPathBase1Start = calledQuantParamObject.QuantRegions.RegionList[Region].RegBase1Start;
        GetPathBase1End = calledQuantParamObject.QuantRegions.RegionList[Region].RegBase1End;
        GetPathBase2Start = calledQuantParamObject.QuantRegions.RegionList[Region].RegBase2Start;
        GetPathBase2End = calledQuantParamObject.QuantRegions.RegionList[Region].RegBase2End;
        GetPathBaselineOffset = calledQuantParamObject.QuantRegions.RegionList[Region].RegBaseOffset;
        GetPathBaselineType = calledQuantParamObject.QuantRegions.RegionList[Region].RegBaselineType;
        GetPathBaselineRange = calledQuantParamObject.QuantRegions.RegionList[Region].RegBaselineRange;
      }

      // Every case writes into this three-slot array, and the values each stores fit the form y =
      // [0] + [1]*(x - YOffset) + [2]*(x - YOffset)^2: [0] is the baseline at YOffset, [1] the
      // slope, [2] the quadratic term. Only the quadratic case writes [2]; the others leave it
      // zero.
      YBaseline = new double[LINEAR_FIT_SIZE + 1] { 0.0, 0.0, 0.0 };
      YOffset = 0.0;

      switch (GetPathBaselineType)
      {
        // A single-point baseline is flat: YOffset takes the abscissa of the chosen point and the
        // slope is zeroed.
        case BaselineTypes.SinglePoint:
          switch (GetPathBaselineRange)
          {
            // These range types average over the first base range through AvgInRange, and the
            // point count it reports is not checked here.
            case BaselineRangeTypes.WithinRegionSinglePoint:
            case BaselineRangeTypes.WithinRegionSubAveragedPts:
            case BaselineRangeTypes.OutsideRegionSubAveragedPts:

              result = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, GetPathBase1Start, GetPathBase1End),
                                               ref isEqu, ref XArray, ref YArray, ref FirstX, ref LastX, ref dv);

              QuantUtilities.AvgInRange(calledQuantParamObject, XArray, YArray, isEqu, FirstX, LastX, out CalcX, out CalcY, out N);
              YOffset = CalcX;
              YBaseline[0] = CalcY;
              YBaseline[1] = 0.0;
              break;
            // The min/max range types search the first base range. The flag passed is true only
            // for AvgMaxInRange, so all the SubAveragedPts variants, the Max ones included, pass
            // false.
            case BaselineRangeTypes.AvgMinInRange:
            case BaselineRangeTypes.AvgMaxInRange:
            case BaselineRangeTypes.AvgMinInRangeSubAveragedPts:
            case BaselineRangeTypes.AvgMaxInRangeSubAveragedPts:
            case BaselineRangeTypes.AvgMinInRangeOutsideRegionSubAveragedPts:
            case BaselineRangeTypes.AvgMaxInRangeOutsideRegionSubAveragedPts:

              result = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, GetPathBase1Start, GetPathBase1End),
                                               ref isEqu, ref XArray, ref YArray, ref FirstX, ref LastX, ref dv);


              isFinite = (GetPathBaselineRange == BaselineRangeTypes.AvgMaxInRange);

              QuantUtilities.FindMinOrMaxInRange(isFinite, XArray, YArray, isEqu, FirstX, LastX, out CalcX, out CalcY, out N);
              if (N == 0) // then no points were found in the range
              {
                result = false;
                // The reason is stored on the shared parameter object, while YOffset and
                // YBaseline[0] still take whatever the search returned.
                calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidRegionPts;
              }

              YOffset = CalcX;
              YBaseline[0] = CalcY;
              YBaseline[1] = 0.0;
              break;
            // NoBaseline and unlisted range types read the single spectrum element at Base1Start;
            // Base1End is not used.
            case BaselineRangeTypes.NoBaseline:
            default:
              result = VectorTools.ExtractElement(Spectrum, GetPathBase1Start, ref CalcX, ref CalcY);

              if (double.IsNaN(CalcY)) //if the extracted value is a NaN, indicates there was no valid data point
              {
                result = false;
                // Zeroing CalcY keeps NaN out of the returned baseline, which then becomes flat at
                // zero.
                CalcY = 0;
                calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidSinglePts;
              }

              YOffset = CalcX;
              YBaseline[0] = CalcY;
              YBaseline[1] = 0.0;

              break;
          }
          break;
        // A two-point baseline reduces each base range to one point and draws the straight line
        // through the two.
        case BaselineTypes.TwoPoints:
          switch (GetPathBaselineRange)
          {
            case BaselineRangeTypes.WithinRegionSinglePoint:
            case BaselineRangeTypes.WithinRegionSubAveragedPts:
            case BaselineRangeTypes.OutsideRegionSubAveragedPts:
            case BaselineRangeTypes.AvgMinInRange:
            case BaselineRangeTypes.AvgMaxInRange:
            case BaselineRangeTypes.AvgMinInRangeSubAveragedPts:
            case BaselineRangeTypes.AvgMaxInRangeSubAveragedPts:
            case BaselineRangeTypes.AvgMinInRangeOutsideRegionSubAveragedPts:
            case BaselineRangeTypes.AvgMaxInRangeOutsideRegionSubAveragedPts:

              // First base range: the point found here is saved into XAvg and YAvg before XArray
              // and YArray are overwritten by the second extraction.
              result = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, GetPathBase1Start, GetPathBase1End),
                                               ref isEqu, ref XArray, ref YArray, ref FirstX, ref LastX, ref dv);
              switch (GetPathBaselineRange)
              {
                case BaselineRangeTypes.WithinRegionSinglePoint:
                case BaselineRangeTypes.WithinRegionSubAveragedPts:
                case BaselineRangeTypes.OutsideRegionSubAveragedPts:
                  QuantUtilities.AvgInRange(calledQuantParamObject, XArray, YArray, isEqu, FirstX, LastX, out CalcX, out CalcY, out N);
                  break;
                default:
                  // For the first range the search flag is true for AvgMaxInRange,
                  // AvgMinInRangeSubAveragedPts and AvgMaxInRangeSubAveragedPts, and false for the
                  // other three min/max types.
                  bool FindMinTrue = (GetPathBaselineRange == BaselineRangeTypes.AvgMaxInRange) ||
                                     (GetPathBaselineRange == BaselineRangeTypes.AvgMinInRangeSubAveragedPts) ||
                                     (GetPathBaselineRange == BaselineRangeTypes.AvgMaxInRangeSubAveragedPts);
                  QuantUtilities.FindMinOrMaxInRange(FindMinTrue, XArray, YArray, isEqu, FirstX, LastX, out CalcX, out CalcY, out N);

                  if (N == 0) // then no points were found in the range
                  {
                    result = false;
                    calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidRegionPts;
                  }
                  break;
              }

              XAvg = CalcX;
              YAvg = CalcY;

              // Second base range, reduced into CalcX and CalcY below.
              result = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, GetPathBase2Start, GetPathBase2End),
                                               ref isEqu, ref XArray, ref YArray, ref FirstX, ref LastX, ref dv);

              // The second range uses its own mapping: it averages only for
              // WithinRegionSinglePoint, AvgMinInRangeSubAveragedPts and
              // AvgMinInRangeOutsideRegionSubAveragedPts. For example, WithinRegionSubAveragedPts
              // averages the first range but runs a min/max search here with the flag true.
              switch (GetPathBaselineRange)
              {
                case BaselineRangeTypes.WithinRegionSinglePoint:
                case BaselineRangeTypes.AvgMinInRangeSubAveragedPts:
                case BaselineRangeTypes.AvgMinInRangeOutsideRegionSubAveragedPts:
                  QuantUtilities.AvgInRange(calledQuantParamObject, XArray, YArray, isEqu, FirstX, LastX, out CalcX, out CalcY, out N);
                  break;
                default:
                  bool FindMinTrue = (GetPathBaselineRange == BaselineRangeTypes.AvgMaxInRange) ||
                                     (GetPathBaselineRange == BaselineRangeTypes.WithinRegionSubAveragedPts) ||
                                     (GetPathBaselineRange == BaselineRangeTypes.AvgMaxInRangeOutsideRegionSubAveragedPts);
                  QuantUtilities.FindMinOrMaxInRange(FindMinTrue, XArray, YArray, isEqu, FirstX, LastX, out CalcX, out CalcY, out N);

                  if (N == 0) // then no points were found in the range
                  {
                    result = false;
                    calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidRegionPts;
                  }
                  break;
              }

              // The line is expressed about its midpoint. For example, points (1000, 0.2) and
              // (1100, 0.4) give YOffset 1050, YBaseline[0] 0.3 and slope 0.2/100 = 0.002. If both
              // points share an abscissa, the double division by zero gives infinity or NaN rather
              // than an exception.
              YOffset = 0.5 * (XAvg + CalcX);
              YBaseline[0] = 0.5 * (YAvg + CalcY);
              YBaseline[1] = (CalcY - YAvg) / (CalcX - XAvg);
              break;
            // NoBaseline and unlisted range types take single elements at Base1Start and
            // Base2Start, and neither End value is used. A NaN at either point is replaced by zero
            // after the reason is recorded.
            case BaselineRangeTypes.NoBaseline:
            default:
              result = VectorTools.ExtractElement(Spectrum, GetPathBase1Start, ref XAvg, ref YAvg);
              if (double.IsNaN(YAvg)) //if the extracted value is a NaN, indicates there was no valid data point
              {
                result = false;
                YAvg = 0;
                calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidSinglePts;
              }

              result = VectorTools.ExtractElement(Spectrum, GetPathBase2Start, ref CalcX, ref CalcY);
              if (double.IsNaN(CalcY)) //if the extracted value is a NaN, indicates there was no valid data point
              {
                result = false;
                CalcY = 0;
                calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidSinglePts;
              }

              YOffset = 0.5 * (XAvg + CalcX);
              YBaseline[0] = 0.5 * (YAvg + CalcY);
              YBaseline[1] = (CalcY - YAvg) / (CalcX - XAvg);
              break;
          }
          break;
        // The quadratic fit runs only when neither region bound is negative. Because the test is
        // written as not-less-than-zero, a NaN bound also passes. Otherwise the baseline stays at
        // zero.
        case BaselineTypes.Quadratic:
          if (!(GetPathRegionXStart < 0.0) && !(GetPathRegionXEnd < 0.0))
          {
            double GetLowWN = GetPathRegionXStart;
            double GetHighWN = GetPathRegionXEnd;

            // For WithinRegionSinglePoint the fit uses the first base range when its bounds are
            // non-negative and distinct, else the second base range under the same test, else the
            // whole region. Every other range type fits over the region.
            if (GetPathBaselineRange == BaselineRangeTypes.WithinRegionSinglePoint)
            {
              if ((GetPathBase1Start >= 0.0) && (GetPathBase1End >= 0.0) && (GetPathBase1Start != GetPathBase1End))
              {
                GetLowWN = GetPathBase1Start;
                GetHighWN = GetPathBase1End;
              }
              else if ((GetPathBase2Start >= 0.0) && (GetPathBase2End >= 0.0) && (GetPathBase2Start != GetPathBase2End))
              {
                GetLowWN = GetPathBase2Start;
                GetHighWN = GetPathBase2End;
              }
            }
            result = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, GetLowWN, GetHighWN), ref isEqu, ref XArray, ref YArray, ref FirstX, ref LastX, ref dv);
            // cnt is the number of extracted ordinates; with fewer than three, the fit is skipped
            // and YOffset and YBaseline keep their zero initial values.
            cnt = YArray.GetLength(0);

            if (cnt >= QUADRATIC_FIT_SIZE) //Need at least three points to perform a quadratic fit
            {
              Sx2 = 0.0;
              Sx3 = 0.0;
              Sx4 = 0.0;
              Sxy = 0.0;
              Sx2y = 0.0;
              N = 0.0;
              XAvg = 0.0;
              YAvg = 0.0;

              // This first pass computes the mean abscissa and ordinate. With equally spaced data
              // the abscissa is interpolated: FirstX 1000, LastX 1010 and cnt 6 give 1000 + 10*2/5
              // = 1004 at i = 2. The product is formed in double, so nothing is truncated.
              for (int i = 0; i < cnt; i++)
              {
                N += 1.0;

                if (isEqu)
                {
                  XAvg += FirstX + (LastX - FirstX) * i / (cnt - 1);
                }
                else
                {
                  XAvg += XArray[i];
                }
                YAvg += YArray[i];
              }

              // These zeros are the fallback coefficients: if the determinant test fails, the
              // baseline is just the flat mean ordinate at XAvg.
              CalcX = 0.0;
              CalcY = 0.0;
              HighWN = 0.0;

              if (N == 0.0) // then no points were found in the range
              {
                result = false;
                calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidRegionPts;
              }
              else
              {
                XAvg /= N;
                YAvg /= N;
                double X = 0.0;

                // This second pass accumulates the centred sums. Centring makes the sums of X and
                // of (y - YAvg) zero, which is why those terms are absent from the normal
                // equations.
                for (int i = 0; i < cnt; i++)
                {
                  if (isEqu)
                  {
                    X = FirstX + (LastX - FirstX) * i / (cnt - 1);
                  }
                  else
                  {
                    X = XArray[i];
                  }

                  X -= XAvg;
                  Sxy += X * (YArray[i] - YAvg);
                  Sx2y += (X * X) * (YArray[i] - YAvg);
                  Sx2 += (X * X);
                  Sx3 += (X * X * X);
                  Sx4 += (X * X * X * X);
                }

                // Fitting y - YAvg = a + bX + cX^2 with centred X gives the matrix
                // [[N,0,Sx2],[0,Sx2,Sx3],[Sx2,Sx3,Sx4]] and right side [0,Sxy,Sx2y]. LowWN is that
                // matrix's determinant, and the zero on the right side is why only two adjugate
                // columns are used.
                LowWN = N * Sx2 * Sx4 - Sx2 * Sx2 * Sx2 - N * Sx3 * Sx3;
                RowOne_TwoNumber = Sx2 * Sx3;
                RowTwo_OneNumber = -Sx2 * Sx2;
                RowTwo_TwoNumber = -N * Sx3;
                RowTwo_ThreeNumber = N * Sx4 - Sx2 * Sx2;
                RowThree_TwoNumber = N * Sx2;

                // A determinant that is not positive leaves all three coefficients at zero.
                // Otherwise CalcX is the constant a, CalcY the linear coefficient b and HighWN the
                // quadratic coefficient c.
                if (LowWN > 0.0)
                {
                  CalcX = (RowOne_TwoNumber * Sxy + RowTwo_OneNumber * Sx2y) / LowWN;
                  CalcY = (RowTwo_ThreeNumber * Sxy + RowTwo_TwoNumber * Sx2y) / LowWN;
                  HighWN = (RowTwo_TwoNumber * Sxy + RowThree_TwoNumber * Sx2y) / LowWN;
                }
              }

              // The constant a is folded back into the mean, so YBaseline[0] is the fitted value
              // at x = XAvg.
              YOffset = XAvg;
              YBaseline[0] = YAvg + CalcX;
              YBaseline[1] = CalcY;
              YBaseline[2] = HighWN;
            }
          }
          break;
        // A linear baseline is a least-squares line over the region or the chosen base range. The
        // one exception is MethodType 8 with TQMethodType 30 or 65, which forces a zero baseline.
        case BaselineTypes.Linear:
          if ((calledQuantParamObject.QuantGeneral.MethodType == 8) &&
              ((calledQuantParamObject.QuantGeneral.TQMethodType == 30) || (calledQuantParamObject.QuantGeneral.TQMethodType == 65)))
          {
            YOffset = 0.0;
            YBaseline[0] = 0.0;
            YBaseline[1] = 0.0;
          }
          else if (!(GetPathRegionXStart < 0.0) && !(GetPathRegionXEnd < 0.0))
          {
            double GetLowWN = GetPathRegionXStart;
            double GetHighWN = GetPathRegionXEnd;

            // The fit range is chosen by the same rules as in the quadratic case.
            if (GetPathBaselineRange == BaselineRangeTypes.WithinRegionSinglePoint)
            {
              if ((GetPathBase1Start >= 0.0) && (GetPathBase1End >= 0.0) && (GetPathBase1Start != GetPathBase1End))
              {
                GetLowWN = GetPathBase1Start;
                GetHighWN = GetPathBase1End;
              }
              else if ((GetPathBase2Start >= 0.0) && (GetPathBase2End >= 0.0) && (GetPathBase2Start != GetPathBase2End))
              {
                GetLowWN = GetPathBase2Start;
                GetHighWN = GetPathBase2End;
              }
            }

            result = VectorTools.GetPointers(VectorTools.ExtractDataVector(Spectrum, GetLowWN, GetHighWN), ref isEqu, ref XArray, ref YArray, ref FirstX, ref LastX, ref dv);
            // Two points are enough for this fit; with fewer, the baseline stays at zero.
            cnt = YArray.GetLength(0);

            if (cnt >= LINEAR_FIT_SIZE) //Need at least two points to perform a linear fit
            {
              Sx2 = 0.0;
              Sxy = 0.0;
              N = 0.0;

              XAvg = 0.0;
              YAvg = 0.0;

              // Mean abscissa and ordinate, interpolating the abscissas for equally spaced data as
              // in the quadratic case.
              for (int i = 0; i < cnt; i++)
              {
                N += 1.0;

                if (isEqu)
                {
                  XAvg += FirstX + (LastX - FirstX) * i / (cnt - 1);
                }
                else
                {
                  XAvg += XArray[i];
                }

                YAvg += YArray[i];
              }

              CalcY = 0.0;

              if (N == 0.0) // then no points were found in the range
              {
                result = false;
                calledQuantParamObject.QuantGeneral.UncalibratedReason = Resources.IDS_BadCalib_NoValidRegionPts;
              }
              else
              {
                XAvg /= N;
                YAvg /= N;
                double X = 0.0;

                // Do a fixed intercept fit. It is kind of stupid to be 
                // doing a linear least squares to obtain the slope and 
                // intercept when we know the intercept to be zero.


                for (int i = 0; i < cnt; i++)
                {
                  if (isEqu)
                  {
                    X = FirstX + (LastX - FirstX) * i / (cnt - 1);
                  }
                  else
                  {
                    X = XArray[i];
                  }

                  // Centring on XAvg makes Sxy/Sx2 the ordinary least-squares slope of a line
                  // through (XAvg, YAvg).
                  X -= XAvg;
                  Sxy += X * (YArray[i] - YAvg);
                  Sx2 += (X * X);
                }

                // Sx2 is zero only when every centred abscissa is zero, and then Sxy is zero too,
                // so this fallback yields a slope of zero.
                if (Sx2 > 0.0)
                {
                  CalcY = Sxy / Sx2;
                }
                else
                {
                  CalcY = Sxy;
                }
              }

              // Example: points (0, 1), (1, 2), (2, 3) give XAvg 1, YAvg 2, Sxy 2 and Sx2 2, so
              // the baseline is centred at 1 with value 2 and slope 1.
              YOffset = XAvg;
              YBaseline[0] = YAvg;
              YBaseline[1] = CalcY;
            }
          }
          break;
        // FixedValue does not read the spectrum; it uses the configured offset as a flat baseline.
        case BaselineTypes.FixedValue:
          YOffset = 0.0;
          YBaseline[0] = GetPathBaselineOffset;
          YBaseline[1] = 0.0;
          break;
        // NoBaseline and unknown types return a zero baseline without touching result.
        case BaselineTypes.NoBaseline:
        default:
          YOffset = 0.0;
          YBaseline[0] = 0.0; // baseline offset
          YBaseline[1] = 0.0; // slope
          break;
      }

      // result holds the value last assigned on the path taken, either from a VectorTools call or
      // from a failed no-data check. The FixedValue, NoBaseline and forced-zero linear cases leave
      // it true.
      return result;
    }

    #endregion
  }

  #endregion
}
