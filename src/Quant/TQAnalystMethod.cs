using System;
using QuantInterfaces;
using QuantFileFormat;
using DataVectorInterfaces;
using ParamObject;
using NorleriaDefines;
using EquationParser;

namespace Quant
{
    /// <summary>
    /// QuantMethod object for quantification of spectra data.
    /// </summary>
    [NorleriaPlugin]
    public partial class TQAnalystMethod: BaseQuantMethod, IQuantMethodPlugin
    {
        private string m_ResultContainerClassName = "SpectrumResults";
        /// <summary>
        /// The constructor
        /// </summary>
        public TQAnalystMethod()
            : base()
        {
        }

        /// <summary>
        /// A integer used to check type
        /// </summary>
        public int MethodType
        {
            get
            {
                // Fixed type code that identifies this plug-in as this method kind.
                return 8;
            }
        }

        /// <summary>
        /// Method used to create new instance of the object
        /// </summary>
        /// <returns>QuantMethod Object</returns>
        public override IQuantMethodInterface CreateNewObject()
        {
            TQAnalystMethod myNewMethod = new TQAnalystMethod();
            return myNewMethod;
        }

        /// <summary>
        /// Handle of the quantification parameter object.
        /// It implements the registering of ParamAttribe attribute.
        /// </summary>
        [Param]
        public override IQuantParameters QuantParameters
        {
            get
            {
                return base.QuantParameters;
            }
            set
            {
                base.QuantParameters = value;
            }
        }

        /// <summary>
        /// Class name of result container used in the quantification (e.g. "SpectrumResults", "ChromatographyResults")
        /// </summary>
        public string ResultContainerClassName
        {
            get { return m_ResultContainerClassName; }
            set { m_ResultContainerClassName = value; }
        }

        /// <summary>
        /// Method used for calibration of quantitative method
        /// </summary>
        /// <returns>true - if successful</returns>
        public override bool Calibrate()
        {
            return Calibrate(null);
        }

        /// <summary>
        /// Method used for calibration of quantitative method. It possible to specify quantification parameters to be used 
        /// </summary>
        /// <param name="QuantParmObject">Quantification Parameter object to use, when performing quantification</param>
        /// <returns>true - if successful</returns>
        public override bool Calibrate(IQuantParameters QuantParmObject)
        {
            UVQuantParamObject P;

            // A null argument falls back to the method's own parameter object.
            if (QuantParmObject == null)
                P = m_QuantParamObject as UVQuantParamObject;
            else
                P = QuantParmObject as UVQuantParamObject;

            if (P == null)
                return false;

            P.QuantCalibration.DoingCalibration = true;

            P.QuantCalibration.DoingCalibration = false;

            // The result comes from the stored calibration state, not from any work done in this
            // method.
            return P.QuantGeneral.MethodCalibrated;
        }

        /// <summary>
        /// This function performs the post correction of the concentration values using defined polynomial
        /// </summary>
        /// <param name="QuantParamObject">Quantification parameters to be used</param>
        /// <param name="ConcValues">Concentration values to be post-corrected</param>
        /// <param name="ConcUncertainty">Concentration value uncertainties to be post-corrected</param>
        /// <returns>true - if successful</returns>
        private static bool PostCorrectionPredict(IQuantParameters QuantParamObject, ref double[,] ConcValues, ref double[,] ConcUncertainty)
        {
          // Holds at most six coefficients, so a correction polynomial with more than six entries
          // throws IndexOutOfRangeException.
          double[] postCorrPolynomial = new double[6];
          double Xvalue, YSum, XProduct, DerivateSum, CorrectedValue;
          double PolyUncertaintyFactor;

          // The parameters must be a UVQuantParamObject; any other type gives null here and the
          // loop throws.
          UVQuantParamObject P = QuantParamObject as UVQuantParamObject;

          // Component i maps to row i of both arrays, and only column 0 is read or written.
          for (int i = 0; i < P.QuantComponents.NumberComponents; i++)
          {
            // Components without correction keep their concentration and uncertainty unchanged.
            if (P.QuantComponents.ComponentList[i].CorrectCompUsed)
            {
              for(int x=0;x<P.QuantComponents.ComponentList[i].CorrectionPolynomial.Count;x++)
                postCorrPolynomial[x] = P.QuantComponents.ComponentList[i].CorrectionPolynomial[x];

              // Y = A0*x^0 + A1*x^1 + A2*x^2...
              // The code below calculates Y from polynomial postCorrPolynomial.
              // Y,x,A0...An corresponds to CorrectedValue,Xvalue,postCorrPolynomial[0]...postCorrPolynomial[i]

              Xvalue = ConcValues[i, 0];  
              // Horner-free power sum: XProduct holds x^k when coefficient k is added, starting at
              // x^0 = 1.
              YSum = 0.0;
              XProduct = 1.0;
              for (int k = 0; k < P.QuantComponents.ComponentList[i].CorrectionPolynomial.Count; k++)
              {
                // An empty polynomial leaves YSum at 0, so the corrected concentration becomes 0.
                YSum = YSum + (XProduct * postCorrPolynomial[k]);
                XProduct = XProduct * Xvalue;
              }
              CorrectedValue = YSum;

              // Now calculate the derivate value to be used for calculating the SD correction
              // DERIVATE = 1*A1*x^0 + 2*A2*x^1 + 3*A3*x^2...
              // The code below calculates DERIVATE from polynomial postCorrPolynomial.
              // DERIVATE,x,A0...An corresponds to DerivateSum,Xvalue,postCorrPolynomial[0]...postCorrPolynomial[i]

              DerivateSum = 0.0;
              // Reset to x^0 because the derivative term for coefficient k uses x^(k-1).
              XProduct = 1.0;
              // Starts at k = 1 since the constant term has zero slope; a polynomial of one
              // coefficient gives a factor of 0.
              for (int k = 1; k < P.QuantComponents.ComponentList[i].CorrectionPolynomial.Count; k++)
              {
                DerivateSum = DerivateSum + (k * XProduct * postCorrPolynomial[k]);
                XProduct = XProduct * Xvalue;
              }
              // The derivative is made non-negative so that the scaled uncertainty keeps the sign
              // of the input uncertainty.
              if (DerivateSum < 0.0) DerivateSum = -DerivateSum;
              if (DerivateSum < -29.0) DerivateSum = 0.0;
              // The factor is capped at 31, so a steep slope can multiply an uncertainty by at
              // most 31.
              if (DerivateSum > 31) DerivateSum = 31.0;
              // Example: with coefficients {1, 2, 3} and x = 2, the corrected value is 1 + 2*2 +
              // 3*4 = 17, the slope is 2 + 2*3*2 = 14, and the uncertainty is multiplied by 14.
              PolyUncertaintyFactor = DerivateSum;

              // Now correct estimate and uncertainty with these values
              ConcValues[i, 0] = CorrectedValue;
              // First-order error propagation: the uncertainty scales with the absolute slope of
              // the correction at the measured value.
              ConcUncertainty[i, 0] = ConcUncertainty[i, 0] * PolyUncertaintyFactor;
            }
          }
          return true;
        }
    }
}
