/*
 * Reads and writes TQAnalyst quantitative method files, and finds the stored atmospheric
 * compensation method that matches a set of acquisition parameters. Reading fills a new
 * UVQuantParamObject from the header returned by QntFileReader.GetTQGeneral. Duplicate names are
 * cleaned first, then fixed Get steps run in order, each appending messages to one shared error
 * list and able to raise one shared "uncalibrate" flag. Writing runs the matching Put steps in the
 * same order, filling a TQSupport header and a PLSCLS calibration block, then saves both through
 * QntFileWriter.SaveTQGeneral. The parsed object is kept in m_QuantParamObject only when a read
 * produced no errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorleriaDefines;
using DataVectorInterfaces;
using DataVectorBaseItems;
using QuantInterfaces;
using QuantFileFormat;
using DataFileIO;
using OmnicSpecifics;
using NorleriaUtilities;
using System.IO;
using BasicMathOperations;

namespace Quant
{
    public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
    {

        #region public methods

        /// <summary>
        /// read a TQAnalyst method from a file
        /// </summary>
        /// <param name="FileName">the name of the file to read</param>
        /// <param name="ErrorList">a list of any errors that were found</param>
        /// <returns>the method object</returns>
        public override IQuantParameters ReadTQMethod(string FileName, out List<string> ErrorList)
        {
            // Holds each message before it goes into ErrorList. Every Get step gets the same list
            // and flag by reference, so a problem found in any section is reported here.
            string theMessage;
            // Any Get step can set this when a section cannot be used as stored. It is only acted
            // on after all steps have run.
            bool DoUncalibrate = false;
            ErrorList = new List<string>();

            // The caller always gets this object back, even after a failure. In that case it is
            // empty or only partly filled, so callers must check ErrorList rather than test for
            // null.
            UVQuantParamObject QuantParmObject = new UVQuantParamObject();
            if (QuantParmObject != null)
            {
                if (FileName == null)
                {
                    theMessage = Properties.Resources.IDS_TQMethodNull;
                    ErrorList.Add(theMessage);
                    return QuantParmObject;
                }

                if (!File.Exists(FileName))
                {
                    theMessage = String.Format(Properties.Resources.IDS_TQMethodNotExist, FileName);
                    ErrorList.Add(theMessage);
                    return QuantParmObject;
                }

                // A null result means the file exists but its contents could not be parsed. That
                // case is reported in the else branch below.
                QntHeaderInfo TQInfo = QntFileReader.GetTQGeneral(FileName);

                if (TQInfo != null)
                {
                    // Names are made unique before any Get step copies them into the parameter
                    // object, so components and composites can later be looked up by name without
                    // clashes.
                    TQCleanDuplicateNames(TQInfo);

                    // The order matches the Put steps in WriteTQMethod. The general, pathlength,
                    // component, region and other method sections are read first, and the
                    // calibration blocks are read last.
                    GetTQGeneralInfo(QuantParmObject, TQInfo, FileName, ref ErrorList, ref DoUncalibrate);
                    GetTQPathlength(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQComponent(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQRegion(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQMeasurement(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQProcessing(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQComposite(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQStandard(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQCollectStandard(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    
                    // The calibration readers run last. The PCR reader, for one, only copies data
                    // when QuantGeneral.MethodCalibrated on the object being filled is already
                    // true and the header type code is 31.
                    GetTQSimilarityCalibration(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQCLSCalibration(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQPLSCalibration(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    GetTQPCRCalibration(QuantParmObject, TQInfo, ref ErrorList, ref DoUncalibrate);
                    
                    // A method that was calibrated, but had some section that could not be used,
                    // is marked as uncalibrated. A message is added, which also keeps the object
                    // from being stored below.
                    if (DoUncalibrate == true && QuantParmObject.QuantGeneral.MethodCalibrated)
                    {
                        QuantParmObject.QuantGeneral.MethodCalibrated = false;
                        theMessage = Properties.Resources.IDS_UnimplementedUncalib;
                        ErrorList.Add(theMessage);
                    }

                    // Only a read with no messages at all replaces the stored method. This
                    // includes no uncalibrate notice, so a failed or partial read leaves the
                    // previous method in place.
                    if (ErrorList.Count == 0)
                        m_QuantParamObject = QuantParmObject;
                }
                else
                {
                    theMessage = String.Format(Properties.Resources.IDS_UnableToReadTQ, FileName);
                    ErrorList.Add(theMessage);
                }
            }

            return (IQuantParameters)QuantParmObject;
        }
        /// <summary>
        /// read a TQAnalyst method from a file
        /// </summary>
        /// <param name="FileName">the name of the file to read</param>
        /// <param name="IsSimulated">whether we are just doing a simulated analysis (true) or a real analysis (false)</param>
        /// <param name="ErrorList">a list of any errors that were found</param>
        /// <returns>the method object</returns>
        public override IQuantParameters ReadTQMethod(string FileName, bool IsSimulated, out List<string> ErrorList)
        {
            // Reads the file with the two-argument overload, then tags the result. The object
            // returned is the same one the base read may have stored in m_QuantParamObject, so the
            // IsSimulated flag is seen there too.
            IQuantParameters QuantParmObject = ReadTQMethod(FileName, out ErrorList);
            if (QuantParmObject != null)
                (QuantParmObject as UVQuantParamObject).QuantGeneral.IsSimulated = IsSimulated;
            return QuantParmObject;
        }
        /// <summary>
        /// read an atmospheric compensation TQAnalyst method from a file based on the acquisition parameters
        /// </summary>
        /// <param name="Resolution">the resolution in cm-1</param>
        /// <param name="ZeroFills">the amount to zero fill</param>
        /// <param name="Apodization">the apodization type</param>
        /// <param name="PhaseCorrection">the phase correction type</param>
        /// <param name="FilePath">the path to the files, or, if shorter than 5 characters, a file name prefix in the default folder</param>
        /// <param name="FileName">output - the name of the file</param>
        /// <param name="ErrorList">a list of any errors that were found</param>
        /// <returns>the method object</returns>
        public override IQuantParameters ReadTQAtmosphericMethod(double Resolution, int ZeroFills, ApodizationTypes Apodization, PhaseCorrectionTypes PhaseCorrection, string FilePath, out string FileName, out List<string> ErrorList)
        {
            // Stays null when any acquisition parameter is rejected, because no file read is
            // attempted in that case.
            IQuantParameters QuantParmObject = null;
            ErrorList = new List<string>();
            FileName = "";
            // FilePath must not be null, since its Length is read at once. It picks one of three
            // naming schemes. Empty means the default folder with a primary "UO_" prefix and a
            // fallback "GL_" prefix. Fewer than five characters means the default folder with
            // FilePath used as the only prefix. Anything else is treated as a folder, or as a
            // prefix if it ends in '_'.
            string directory = FilePath;
            string directory2 = "";
            if (FilePath.Length == 0)
            {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                directory = Path.Combine(directory, "Brimerel Scientific");
                directory = Path.Combine(directory, "AtmosphericMethods");
                // Adds a trailing separator so the prefix is appended as a file name and not glued
                // onto the folder name.
                if (directory[directory.Length - 1] != '\\') directory += "\\";
                directory2 = directory + "GL_";
                directory += "UO_";
            }
            else if (FilePath.Length < 5)
            {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                directory = Path.Combine(directory, "Brimerel Scientific");
                directory = Path.Combine(directory, "AtmosphericMethods");
                if (directory[directory.Length - 1] != '\\') directory += "\\";
                // A short FilePath becomes the whole file-name prefix, so directory2 stays empty
                // and there is no fallback file.
                directory += FilePath;
            }
            else
            {
                // A path ending in '_' is taken as a complete prefix and used as it is. Any other
                // path without a trailing backslash gets one, so it is treated as a folder.
                if (directory[directory.Length - 1] != '\\')
                {
                    if (directory[directory.Length - 1] != '_')
                        directory += '\\';
                }
                // Only a folder path gets the "UO_"/"GL_" pair. A caller-supplied prefix ending in
                // '_' has no fallback.
                if (directory[directory.Length - 1] != '_')
                {
                    directory2 = directory + "GL_";
                    directory += "UO_";
                }
            }

            // The file name is built by appending one code for each parameter in a fixed order:
            // resolution, zero fill, apodization, then phase correction. For example, 4.0 cm-1,
            // one zero fill, Happ-Genzel and Mertz give "4P0Z1HGDH.qnt".
            string suffix = "";
            // Each resolution is matched within an open tolerance window rather than by exact
            // equality. For example, 3.95 and 4.05 both give "4P0", while 4.1 itself falls outside
            // every window and is rejected.
            if (Resolution > 0.47 && Resolution < 0.53)
                suffix += "0P5";
            else if (Resolution > 0.95 && Resolution < 1.05)
                suffix += "1P0";
            else if (Resolution > 1.9 && Resolution < 2.1)
                suffix += "2P0";
            else if (Resolution > 3.8 && Resolution < 4.1)
                suffix += "4P0";
            else if (Resolution > 7.6 && Resolution < 8.2)
                suffix += "8P0";
            else if (Resolution > 15.2 && Resolution < 16.4)
                suffix += "16P";
            else
                ErrorList.Add(Properties.Resources.IDS_InvalidAtmosResolution);

            // Only zero fill levels 0, 1 and 2 have stored methods. Any other value adds an error,
            // and the suffix is then not used.
            if (ZeroFills == 0)
                suffix += "Z0";
            else if (ZeroFills == 1)
                suffix += "Z1";
            else if (ZeroFills == 2)
                suffix += "Z2";
            else
                ErrorList.Add(Properties.Resources.IDS_InvalidAtmosZeroFill);

            // Apodization types with no code here add an error instead of a suffix part, so no
            // file is read for them.
            if (Apodization == ApodizationTypes.HappGenzel)
                suffix += "HG";
            else if (Apodization == ApodizationTypes.Triangular)
                suffix += "TR";
            else if (Apodization == ApodizationTypes.BxC5p7)
                suffix += "BX";
            else if (Apodization == ApodizationTypes.Norton80)
                suffix += "NW";
            else if (Apodization == ApodizationTypes.Norton125)
                suffix += "NM";
            else if (Apodization == ApodizationTypes.Norton150)
                suffix += "NS";
            else if (Apodization == ApodizationTypes.Cosine)
                suffix += "CS";
            else if (Apodization == ApodizationTypes.BlackmanHarris)
                suffix += "BH";
            else
                ErrorList.Add(Properties.Resources.IDS_InvalidAtmosApodization);

            // Only three phase correction types are accepted. Each maps to its own two-letter
            // code.
            if (PhaseCorrection == PhaseCorrectionTypes.MerzInstr)
                suffix += "MZ";
            else if (PhaseCorrection == PhaseCorrectionTypes.Power)
                suffix += "PW";
            else if (PhaseCorrection == PhaseCorrectionTypes.Mertz)
                suffix += "DH";
            else
                ErrorList.Add(Properties.Resources.IDS_InvalidAtmosPhaseCorrect);

            suffix += ".qnt";

            // A file is looked for only if every parameter was accepted. Otherwise ErrorList holds
            // one message per rejected parameter, FileName stays empty and null is returned.
            if (ErrorList.Count == 0)
            {
                directory += suffix;
                List<string> ErrorList2;
                // The primary "UO_" file is tried first, with its messages kept in a separate
                // list. That way a miss on the primary file is not reported if the fallback
                // succeeds.
                QuantParmObject = ReadTQMethod(directory, out ErrorList2);
                if (ErrorList2.Count > 0)
                {
                    if (directory2.Length > 0)
                    {
                        // When a fallback exists, the primary file's messages are discarded. Only
                        // the result of the "GL_" attempt decides success and what gets reported.
                        ErrorList2.Clear();
                        directory2 += suffix;
                        // The object returned is whatever this last read produced, even if it
                        // failed. FileName is set only on a clean read.
                        QuantParmObject = ReadTQMethod(directory2, out ErrorList2);
                        if (ErrorList2.Count == 0)
                        {
                            FileName = directory2;
                        }
                    }
                    // Whatever messages came from the last attempt are passed to the caller. For a
                    // short-prefix or '_'-ending path these are the primary file's messages,
                    // because no fallback was tried.
                    if (ErrorList2.Count > 0)
                    {
                        for (int i = 0; i < ErrorList2.Count; i++)
                            ErrorList.Add(ErrorList2[i]);
                    }
                }
                else
                {
                    // FileName is set to the full path that was read, so the caller knows which
                    // stored method was loaded.
                    FileName = directory;
                }
            }

            return QuantParmObject;
        }

        /// <summary>
        /// return if a TQMethod supports the iQuantCollectStandard options
        /// </summary>
        /// <param name="QuantParameters">the object with the TQ method members</param>
        /// <returns></returns>
        public override bool DoesTQMethodSupportStandards(IQuantParameters QuantParameters)
        {
            // Only the TQAnalyst method type answers true. The Quantitative type, and any other
            // type value, answer false.
            bool TQSupportsStandards = false;
            // QuantParameters is expected to be a UVQuantParamObject, since its QuantGeneral is
            // read with no type check.
            UVQuantParamObject QuantParmObject = QuantParameters as UVQuantParamObject;
            if (QuantParmObject.QuantGeneral.MethodType == (Int32)TQMethodType.UVQM_TQAnalyst)
                TQSupportsStandards = true;
            else if (QuantParmObject.QuantGeneral.MethodType == (Int32)TQMethodType.UVQM_Quantitative)
                TQSupportsStandards = false;
            return TQSupportsStandards;
        }
        /// <summary>
        /// return the range of the Y vector from collect standards
        /// </summary>
        /// <param name="QuantParameters">the object with the TQ Collect Standards members</param>
        /// <param name="StartRange">the starting limit of the range</param>
        /// <param name="EndRange">the ending limit of the range</param>
        /// <returns></returns>
        public override bool TQMeasurementRange(IQuantParameters QuantParameters, out double StartRange, out double EndRange)
        {
            // Returns true in every case. Callers get the usable range through the out parameters.
            bool RangeIsValid = true;
            UVQuantParamObject QuantParmObject = QuantParameters as UVQuantParamObject;
            QuantCollectStd CollectStds = QuantParmObject.QuantCollectStd;
            // The standard-library range is preferred. If either end is negative, it counts as
            // unset and both ends are taken from the analytical range instead. For example,
            // StdLibraryStartX = -1 with StdLibraryEndX = 4000 yields
            // AnalyticalStartX..AnalyticalEndX.
            StartRange = CollectStds.StdLibraryStartX;
            EndRange = CollectStds.StdLibraryEndX;
            if (StartRange < 0.0 || EndRange < 0.0)
            {
                StartRange = CollectStds.AnalyticalStartX;
                EndRange = CollectStds.AnalyticalEndX;
            }

            return RangeIsValid;
        }
        /// <summary>
        /// clone an instance
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Copies the base-class state into a fresh instance. The result of Copy is not
            // checked, so Clone always returns the new instance.
            TQAnalystMethod quantMethod = new TQAnalystMethod();
            if (quantMethod != null)
            {
                Copy(quantMethod);
            }

            return quantMethod;
        }
        /// <summary>
        /// copy to another instance
        /// </summary>
        /// <param name="TargetObject">the object to copy to</param>
        /// <returns></returns>
        public override bool Copy(object TargetObject)
        {
            bool RetValue = false;

            // All copying is done by the base class. This override adds no fields of its own and
            // only reports success when the target is also a TQAnalystMethod.
            if (base.Copy(TargetObject))
            {
                if (TargetObject != null)
                {
                    if (TargetObject is TQAnalystMethod)
                    {
                        RetValue = true;
                    }
                }
            }

            return RetValue;
        }

        #endregion

        #region Write Externals

        /// <summary>
        /// Fills the header, misc and report parts of TQMethodSupport from QuantGeneral. It writes
        /// into wNumCLSBaselines[0], so that array must be allocated beforehand, as WriteTQMethod
        /// does.
        /// </summary>
        private void PutTQGeneralInfo(IQuantParameters QuantParmObject, ref TQSupport TQMethodSupport, string FileName, ref List<string> ErrorList)
        {
            UVQuantParamObject QuantPObject = QuantParmObject as UVQuantParamObject;

            UInt16 MethodType = (UInt16)QuantPObject.QuantGeneral.MethodType;
            UInt16 TQMethodType = (UInt16)QuantPObject.QuantGeneral.TQMethodType;
            // Cleared first so that only the PCR atmospheric-residual case below leaves a special
            // PCR mode in the file.
            TQMethodSupport.TQMiscInfo.wPCRSpecial = (UInt16)0;
            // The pair of method type and TQ subtype selects the file's quant type code.
            // Combinations not listed, including PCR without DoAtmosResidual, leave wQuantType as
            // the header was created.
            if (MethodType == (UInt16)QuantInterfaces.TQMethodType.UVQM_TQAnalyst && TQMethodType == (UInt16)QuantInterfaces.TQTypes.UVQM_TQ_CLS)
            {
                TQMethodSupport.TQHeader.wQuantType = 29;
                TQMethodSupport.TQMiscInfo.wAugmentCLS = (UInt16)0;
            }
            else if (MethodType == (UInt16)QuantInterfaces.TQMethodType.UVQM_TQAnalyst && TQMethodType == (UInt16)QuantInterfaces.TQTypes.UVQM_TQ_PLS)
            {
                TQMethodSupport.TQHeader.wQuantType = 30;
                TQMethodSupport.TQMiscInfo.wAugmentCLS = (UInt16)0;
            }
            else if (MethodType == (UInt16)QuantInterfaces.TQMethodType.UVQM_TQAnalyst && TQMethodType == (UInt16)QuantInterfaces.TQTypes.UVQM_TQ_SIMILARITY)
            {
                TQMethodSupport.TQHeader.wQuantType = 65;
                TQMethodSupport.TQMiscInfo.wAugmentCLS = (UInt16)0;
            }
            else if (MethodType == (UInt16)QuantInterfaces.TQMethodType.UVQM_Quantitative && TQMethodType == (UInt16)QuantInterfaces.TQTypes.UVQM_TQ_PEAK)
            {
                TQMethodSupport.TQHeader.wQuantType = 68;
                TQMethodSupport.TQMiscInfo.bCalibrated = (Byte)0x01;
            }
            else if (MethodType == (UInt16)QuantInterfaces.TQMethodType.UVQM_TQAnalyst && TQMethodType == (UInt16)QuantInterfaces.TQTypes.UVQM_TQ_AMPLITUDE)
            {
                TQMethodSupport.TQHeader.wQuantType = 69;
            }
            else if (MethodType == (UInt16)QuantInterfaces.TQMethodType.UVQM_TQAnalyst && TQMethodType == (UInt16)QuantInterfaces.TQTypes.UVQM_TQ_PCR && QuantPObject.QuantGeneral.DoAtmosResidual)
            {
                // Code 31 is the quant type that GetTQPCRCalibration requires before it reads PCR
                // calibration arrays back, so methods written here can be read back with their PCR
                // data.
                TQMethodSupport.TQHeader.wQuantType = 31;
                TQMethodSupport.TQMiscInfo.wPCRSpecial = (UInt16)QuantInterfaces.TQPCRSpecialTypes.UVQM_PCRSpecialResidualAtmos;
                TQMethodSupport.TQMiscInfo.wAugmentCLS = (UInt16)0;
            }

            TQMethodSupport.TQReportInfo.szName = FileName;
            TQMethodSupport.TQReportInfo.szMethodTitle = QuantPObject.QuantGeneral.MethodName;

            TQMethodSupport.TQHeader.wRevisionNumber = (UInt16)QuantPObject.QuantGeneral.RevisionNumber;
            TQMethodSupport.TQHeader.wCenterData = (UInt16)QuantPObject.QuantGeneral.CenterData;
            TQMethodSupport.TQHeader.wMeanScale = (UInt16)QuantPObject.QuantGeneral.ScaleData;
            TQMethodSupport.TQReportInfo.wOtherRepDecimalDigits = (UInt16)QuantPObject.QuantGeneral.OtherDecimalDigits;

            // The larger of the two standard counts is written. For example, NumStds 3 with 5
            // entries in QuantStandards gives wNumStandards 5.
            TQMethodSupport.TQHeader.wNumStandards = (UInt16)QuantPObject.QuantGeneral.NumStds;
            if (QuantPObject.QuantGeneral.NumStds < QuantPObject.QuantStandards.NumberStandards)
                TQMethodSupport.TQHeader.wNumStandards = (UInt16)QuantPObject.QuantStandards.NumberStandards;

            if (QuantPObject.QuantGeneral.AttachAnswersToSpectrum)
                TQMethodSupport.TQReportInfo.bAttachToSpectrum = (Byte)0x01;
            else
                TQMethodSupport.TQReportInfo.bAttachToSpectrum = (Byte)0x00;

            if (QuantPObject.QuantGeneral.AttachPathlengthToSpectrum)
                TQMethodSupport.TQReportInfo.bAttachPathToSpectrum = (Byte)0x01;
            else
                TQMethodSupport.TQReportInfo.bAttachPathToSpectrum = (Byte)0x00;

            if (QuantPObject.QuantGeneral.AttachSlopeToSpectrum)
                TQMethodSupport.TQReportInfo.bAttachSlopeToSpectrum = (Byte)0x01;
            else
                TQMethodSupport.TQReportInfo.bAttachSlopeToSpectrum = (Byte)0x00;

            if (QuantPObject.QuantGeneral.UseFRatio)
                TQMethodSupport.TQMiscInfo.bUseFRatioLimits = (Byte)0x01;
            else
                TQMethodSupport.TQMiscInfo.bUseFRatioLimits = (Byte)0x00;

            // A single sub-calibration is always recorded.
            TQMethodSupport.TQMiscInfo.wNumSubCalibrations = (UInt16)1;

            if (QuantPObject.QuantGeneral.MethodCalibrated)
                TQMethodSupport.TQMiscInfo.bCalibrated = (byte)0x01;
            else
                TQMethodSupport.TQMiscInfo.bCalibrated = (byte)0x00;

            TQMethodSupport.TQReportInfo.wPureSpectrumContrib = (UInt16)QuantPObject.QuantGeneral.PureSpectrumContrib;
            TQMethodSupport.TQReportInfo.nfDetectionMultFactor = (float)QuantPObject.QuantGeneral.DetectionMultFactor;

            // X-axis types not listed here leave wDataType at its default, and the Y-axis chain
            // below does the same for wYUnits.
            if (QuantPObject.QuantGeneral.SpectrumXAxisType == AxisTypes.Wavenumbers)
                TQMethodSupport.TQMiscInfo.wDataType = (UInt16)0x0001;
            else if (QuantPObject.QuantGeneral.SpectrumXAxisType == AxisTypes.Wavelengths)
                TQMethodSupport.TQMiscInfo.wDataType = (UInt16)0x0002;
            else if (QuantPObject.QuantGeneral.SpectrumXAxisType == AxisTypes.Scalar)
                TQMethodSupport.TQMiscInfo.wDataType = (UInt16)0x0003;
            else if (QuantPObject.QuantGeneral.SpectrumXAxisType == AxisTypes.DiffractionOrder)
                TQMethodSupport.TQMiscInfo.wDataType = (UInt16)0x0006;

            if (QuantPObject.QuantGeneral.SpectrumYAxisType == AxisTypes.Counts)
                TQMethodSupport.TQHeader.wYUnits = (UInt16)1;
            else if (QuantPObject.QuantGeneral.SpectrumYAxisType == AxisTypes.Interferogram)
                TQMethodSupport.TQHeader.wYUnits = (UInt16)2;
            else if (QuantPObject.QuantGeneral.SpectrumYAxisType == AxisTypes.ThermalPower)
                TQMethodSupport.TQHeader.wYUnits = (UInt16)4;
            else if (QuantPObject.QuantGeneral.SpectrumYAxisType == AxisTypes.Absorbance)
                TQMethodSupport.TQHeader.wYUnits = (UInt16)0;
            else if (QuantPObject.QuantGeneral.SpectrumYAxisType == AxisTypes.KubelkaMunk)
                TQMethodSupport.TQHeader.wYUnits = (UInt16)6;
            TQMethodSupport.TQReportInfo.nSimilarityAlgorithm = (Int16)QuantPObject.QuantGeneral.MatchSimilarityAlgorithm;
            TQMethodSupport.TQMiscInfo.wMatchType = (UInt16)QuantPObject.QuantGeneral.MatchType;
            TQMethodSupport.TQReportInfo.nfPassFailThreshold = (float)QuantPObject.QuantGeneral.MatchPassFailThreshold;
            TQMethodSupport.TQMiscInfo.wFRatioAsUncertainty = (UInt16)QuantPObject.QuantGeneral.FRatioAsUncertainty;
            if (QuantPObject.QuantGeneral.AllowAlwaysPass)
                TQMethodSupport.TQMiscInfo.wAllowAlwaysPass = 0x0001;
            else
                TQMethodSupport.TQMiscInfo.wAllowAlwaysPass = 0x0000;
            TQMethodSupport.TQMiscInfo.wAmp_DoSpectrumShift = (UInt16)QuantPObject.QuantGeneral.AmpDoSpectrumShift;
            TQMethodSupport.TQMiscInfo.wAmp_DoSpectrumCalibShift = (UInt16)QuantPObject.QuantGeneral.AmpDoSpectrumCalibShift;
            TQMethodSupport.TQMiscInfo.nfAmp_SpectrumShift = (float)QuantPObject.QuantGeneral.AmpSpectrumShift;
            // Only the first entry of the per-sub-calibration baseline count array is used,
            // matching the single sub-calibration recorded above.
            TQMethodSupport.TQMiscInfo.wNumCLSBaselines[0] = (UInt16)QuantPObject.QuantGeneral.NumCLSBaselines;

            TQMethodSupport.TQMiscInfo.wDAMethod = (UInt16)QuantPObject.QuantGeneral.DAMethod;

            if (QuantPObject.QuantGeneral.DAasMahalanobis)
                TQMethodSupport.TQMiscInfo.bMahalDist = (byte)0x01;
            else
                TQMethodSupport.TQMiscInfo.bMahalDist = (byte)0x00;

            if (QuantPObject.QuantGeneral.DASpecResidual)
                TQMethodSupport.TQMiscInfo.bDASpecResidual = (byte)0x01;
            else
                TQMethodSupport.TQMiscInfo.bDASpecResidual = (byte)0x00;

            if (QuantPObject.QuantGeneral.DAFStatistic)
                TQMethodSupport.TQMiscInfo.bDAFStatistic = (byte)0x01;
            else
                TQMethodSupport.TQMiscInfo.bDAFStatistic = (byte)0x00;

            if (QuantPObject.QuantGeneral.OneMatchCheck)
                TQMethodSupport.TQReportInfo.bOneMatchCheck = (Byte)0x01;
            else
                TQMethodSupport.TQReportInfo.bOneMatchCheck = (Byte)0x00;

            TQMethodSupport.TQReportInfo.wOneMatchIndex = (UInt16)QuantPObject.QuantGeneral.OneMatchIndex;

            TQMethodSupport.TQMiscInfo.wAutopathlengthOption = (UInt16)QuantPObject.QuantGeneral.AutopathlengthOption;
            TQMethodSupport.TQMiscInfo.nfAutopathlengthWaven1 = (float)QuantPObject.QuantGeneral.AutopathlengthWaven1;
            TQMethodSupport.TQMiscInfo.nfAutopathlengthWaven2 = (float)QuantPObject.QuantGeneral.AutopathlengthWaven2;
        }
        /// <summary>
        /// write a TQAnalyst Method file
        /// </summary>
        /// <param name="QuantParmObject">container for the method to write</param>
        /// <param name="FileName">the path and name of the file</param>
        /// <param name="ErrorList">a list of any errors found during the write</param>
        /// <returns></returns>
        public override bool WriteTQMethod(IQuantParameters QuantParmObject, string FileName, out List<string> ErrorList)
        {
            UVQuantParamObject QuantPObject = QuantParmObject as UVQuantParamObject;
            
            // Environment variables in the name are expanded before use. Any existing file at that
            // path is removed, so the save always starts from scratch.
            string FilePath = Environment.ExpandEnvironmentVariables(FileName);
            if (File.Exists(FilePath))
                File.Delete(FilePath);

            ErrorList = new List<string>(); ;
            TQ_Header Header = new TQ_Header();
            TQ_MiscInfo DataItemMisc = new TQ_MiscInfo();
            TQ_TxHeader DataItemTxHeader = new TQ_TxHeader();
            TQ_Report_MiscInfo ReportMiscInfo = new TQ_Report_MiscInfo();
            TQ_AP16Collect Collect = new TQ_AP16Collect();

            TQSupport TQMethodSupport = new TQSupport();
            TQMethodSupport.TQHeader = Header;
            TQMethodSupport.TQMiscInfo = DataItemMisc;
            TQMethodSupport.TQTxHeader = DataItemTxHeader;
            TQMethodSupport.TQReportInfo = ReportMiscInfo;
            TQMethodSupport.TQCollect = Collect;

            // The variable-length arrays are allocated when absent: 200 entries for the
            // per-sub-calibration misc arrays, 100 user values and 19 extra collect words.
            if (DataItemMisc.dwNumCutoffPoints == null)
                DataItemMisc.dwNumCutoffPoints = new UInt32[200];
            if (DataItemMisc.nfPctVarExplained == null)
                DataItemMisc.nfPctVarExplained = new float[200];
            if (DataItemMisc.wNumCLSBaselines == null)
                DataItemMisc.wNumCLSBaselines = new UInt16[200];

            if (ReportMiscInfo.nfUserValue == null)
                ReportMiscInfo.nfUserValue = new float[100];
            if (Collect.dwExtra == null)
                Collect.dwExtra = new UInt32[19];

            // The Put steps run in the same order as the Get steps in ReadTQMethod. Each writes
            // its own section of TQMethodSupport, and messages gather in ErrorList.
            PutTQGeneralInfo(QuantParmObject, ref TQMethodSupport, FilePath, ref ErrorList);
            PutTQPathlength(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQComponent(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQRegion(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQMeasurement(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQProcessing(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQComposite(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQStandard(QuantParmObject, ref TQMethodSupport, ref ErrorList);
            PutTQCollectStandard(QuantParmObject, ref TQMethodSupport, ref ErrorList);

            // The calibration data goes into a separate PLSCLS block. The PLS and PCR writers also
            // get TQMethodSupport, because they update header fields as well.
            PLSCLS PLSCLSData = new PLSCLS();
            PutTQSimilarityCalibration(QuantParmObject, ref PLSCLSData, ref ErrorList);
            PutTQCLSCalibration(QuantParmObject, ref PLSCLSData, ref ErrorList);
            PutTQPLSCalibration(QuantParmObject, ref PLSCLSData, ref TQMethodSupport, ref ErrorList);
            PutTQPCRCalibration(QuantParmObject, ref PLSCLSData, ref TQMethodSupport, ref ErrorList);
            // This is done after every Put step, so the final calibrated flag is the one that is
            // recorded.
            TQMethodSupport.TQMiscInfo.dwWriteByNorleria = (UInt32)TQMethodSupport.TQMiscInfo.bCalibrated;
            QntHeaderInfo TQInfo = new QntHeaderInfo(TQMethodSupport, PLSCLSData);
            // The result is only the save's success flag. Messages gathered in ErrorList do not
            // stop the write.
            return QntFileWriter.SaveTQGeneral(FilePath, TQInfo);
        }
        /// <summary>
        /// Converts the pathlength settings to the file's numeric codes and builds the optional
        /// slope/intercept, MSC reference and region arrays.
        /// </summary>
        private void PutTQPathlength(IQuantParameters QuantParmObject, ref TQSupport TQMethodSupport, ref List<string> ErrorList)
        {
            UVQuantParamObject QuantPObject = QuantParmObject as UVQuantParamObject;

            // Each PathlengthTypes value is mapped to the numeric code stored in the file. A value
            // not listed here leaves PathType unset.
            if (QuantPObject.QuantPathlength.PathlengthType == PathlengthTypes.None)
                TQMethodSupport.PathType = (UInt16)0;
            else if (QuantPObject.QuantPathlength.PathlengthType == PathlengthTypes.Default)
                TQMethodSupport.PathType = (UInt16)1;
            else if (QuantPObject.QuantPathlength.PathlengthType == PathlengthTypes.Region)
                TQMethodSupport.PathType = (UInt16)4;
            else if (QuantPObject.QuantPathlength.PathlengthType == PathlengthTypes.Prompt)
                TQMethodSupport.PathType = (UInt16)6;
            else if (QuantPObject.QuantPathlength.PathlengthType == PathlengthTypes.MSC)
            {
                TQMethodSupport.PathType = (UInt16)5;
                double[] TQPathArray;
                // Only the MSC mode stores a reference spectrum, flattened to a one-dimensional
                // array.
                TQMake1DArray(QuantPObject.QuantPathlength.MSCReference, out TQPathArray);
                TQMethodSupport.MSCReference = TQPathArray;
            }

            TQMethodSupport.TQMiscInfo.nfDefPathlength = (float)QuantPObject.QuantPathlength.DefaultPathlength;
            TQMethodSupport.TQMiscInfo.nfCurrentPathlength = (float)QuantPObject.QuantPathlength.CurrentPathlength;
            TQMethodSupport.TQMiscInfo.nfReferencePathlength = (float)QuantPObject.QuantPathlength.ReferencePathlength;
            TQMethodSupport.TQMiscInfo.wPromptForPathlength = (UInt16)QuantPObject.QuantPathlength.PromptForPath;
            TQMethodSupport.TQMiscInfo.wCorrectPathlength = (UInt16)QuantPObject.QuantPathlength.CorrectPathlength;

            TQMethodSupport.TQMiscInfo.wPathCorrectFromRef = (UInt16)QuantPObject.QuantPathlength.CorrectFromReference;
            TQMethodSupport.TQMiscInfo.nfSNVRegStart = (float)QuantPObject.QuantPathlength.SNVRegionStart;
            TQMethodSupport.TQMiscInfo.nfSNVRegEnd = (float)QuantPObject.QuantPathlength.SNVRegionEnd;
            // The correction line is stored as a single row, with slope in column 0 and intercept
            // in column 1, and only when pathlength correction is on.
            if (TQMethodSupport.TQMiscInfo.wCorrectPathlength > 0)
            {
                double[,] slopeintArray = new double[1, 2];
                slopeintArray[0, 1] = QuantPObject.QuantPathlength.CorrectPathIntercept;
                slopeintArray[0, 0] = QuantPObject.QuantPathlength.CorrectPathSlope;
                TQMethodSupport.SlopeInterceptArray = slopeintArray;
            }
            // A region array is built for default pathlength with prompt mode 2, and for PathType
            // 3 or 4. Region mode is code 4, so selecting Region always produces it.
            if ((TQMethodSupport.PathType == (UInt16)1 && TQMethodSupport.TQMiscInfo.wPromptForPathlength == (UInt16)2) ||
                TQMethodSupport.PathType == (UInt16)3 || TQMethodSupport.PathType == (UInt16)4)
            {
                // Uses one row of 13 columns. Column 0 is the region type code, column 1 the
                // baseline code and column 2 the baseline order flag. Columns 4 and 6 hold the
                // measured range, 7 and 9 the first baseline range, and 10 and 12 the second.
                // Columns 5, 8 and 11 stay zero.
                double[,] regionArray = new double[1, 13];

                if (QuantPObject.QuantPathlength.PathlengthRegionType == PathlengthRegionTypes.PolyApex)
                    regionArray[0, 0] = 101.0;
                else if (QuantPObject.QuantPathlength.PathlengthRegionType == PathlengthRegionTypes.ApexIsolated)
                    regionArray[0, 0] = 103.0;
                else if (QuantPObject.QuantPathlength.PathlengthRegionType == PathlengthRegionTypes.Peak)
                    regionArray[0, 0] = 104.0;
                else if (QuantPObject.QuantPathlength.PathlengthRegionType == PathlengthRegionTypes.PeakArea)
                    regionArray[0, 0] = 105.0;
                else if (QuantPObject.QuantPathlength.PathlengthRegionType == PathlengthRegionTypes.BandArea)
                    regionArray[0, 0] = 107.0;

                regionArray[0, 4] = QuantPObject.QuantPathlength.PathRegionXStart;
                regionArray[0, 6] = QuantPObject.QuantPathlength.PathRegionXEnd;
                regionArray[0, 7] = QuantPObject.QuantPathlength.PathBase1Start;
                regionArray[0, 9] = QuantPObject.QuantPathlength.PathBase1End;
                regionArray[0, 10] = QuantPObject.QuantPathlength.PathBase2Start;
                regionArray[0, 12] = QuantPObject.QuantPathlength.PathBase2End;
                // Column 3 carries the baseline offset whatever the baseline type.
                regionArray[0, 3] = QuantPObject.QuantPathlength.PathBaselineOffset;
                // Simple baselines use order 0 in column 2. Pooled uses 1 and polynomial uses 2.
                // Both of those take their column 1 code from the min/max range choice instead of
                // a fixed value.
                if (QuantPObject.QuantPathlength.PathBaselineType == BaselineTypes.Horizontal)
                {
                    regionArray[0, 1] = 1.0;
                    regionArray[0, 2] = 0.0;
                }
                else if (QuantPObject.QuantPathlength.PathBaselineType == BaselineTypes.SinglePoint)
                {
                    regionArray[0, 1] = 7.0;
                    regionArray[0, 2] = 0.0;
                }
                else if (QuantPObject.QuantPathlength.PathBaselineType == BaselineTypes.Linear)
                {
                    regionArray[0, 1] = 0.0;
                    regionArray[0, 2] = 0.0;
                }
                else if (QuantPObject.QuantPathlength.PathBaselineType == BaselineTypes.Exact)
                {
                    regionArray[0, 1] = 6.0;
                    regionArray[0, 2] = 0.0;
                }
                else if (QuantPObject.QuantPathlength.PathBaselineType == BaselineTypes.Pooled)
                {
                    if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MinMax)
                        regionArray[0, 1] = 2.0;
                    else if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MaxMin)
                        regionArray[0, 1] = 3.0;
                    else if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MaxMax)
                        regionArray[0, 1] = 4.0;
                    else if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MinMin)
                        regionArray[0, 1] = 5.0;
                    regionArray[0, 2] = 1.0;
                }
                else if (QuantPObject.QuantPathlength.PathBaselineType == BaselineTypes.Polynomial)
                {
                    if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MinMax)
                        regionArray[0, 1] = 2.0;
                    else if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MaxMin)
                        regionArray[0, 1] = 3.0;
                    else if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MaxMax)
                        regionArray[0, 1] = 4.0;
                    else if (QuantPObject.QuantPathlength.PathBaselineRange == BaselineRangeTypes.MinMin)
                        regionArray[0, 1] = 5.0;
                    regionArray[0, 2] = 2.0;
                }
                TQMethodSupport.PathRegionArray = regionArray;
            }
        }

        #endregion

        #region Read Externals

        /// <summary>
        /// read the PCR calibration data of a calibrated method
        /// </summary>
        private void GetTQPCRCalibration(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            // Copies the PCR calibration arrays from the file header into QuantCalibration.
            UVQuantParamObject QuantPObject = QuantParmObject as UVQuantParamObject;

            // Does nothing unless the method is already flagged calibrated and the header quant
            // type is 31, the type PutTQGeneralInfo writes for PCR with atmospheric residual.
            if (QuantPObject.QuantGeneral.MethodCalibrated && TQInfo.TQHeader.wQuantType == 31)
            {
                double[,] xAverage;
                // Each stored block is converted into a two-dimensional array before it is
                // assigned, so QuantCalibration holds plain double arrays.
                TQMakeArray(TQInfo.XAve, out xAverage);
                QuantPObject.QuantCalibration.XAve = xAverage;

                double[,] xVariance;
                TQMakeArray(TQInfo.XVar, out xVariance);
                QuantPObject.QuantCalibration.XVar = xVariance;

                double[,] yAverage;
                TQMakeArray(TQInfo.YAve, out yAverage);
                QuantPObject.QuantCalibration.YAve = yAverage;

                double[,] yVariance;
                TQMakeArray(TQInfo.YVar, out yVariance);
                QuantPObject.QuantCalibration.YVar = yVariance;

                // The P, S and T arrays are appended one entry per stored block, in file order,
                // onto the lists already on QuantCalibration.
                foreach (var pEntry in TQInfo.PArrayList)
                {
                    double[,] pArray;
                    TQMakeArray(pEntry, out pArray);
                    QuantPObject.QuantCalibration.PArrayList.Add(pArray);
                }
                foreach (var sEntry in TQInfo.SArrayList)
                {
                    double[,] sArray;
                    TQMakeArray(sEntry, out sArray);
                    QuantPObject.QuantCalibration.SArrayList.Add(sArray);
                }
                foreach (var tEntry in TQInfo.TArrayList)
                {
                    double[,] tArray;
                    TQMakeArray(tEntry, out tArray);
                    QuantPObject.QuantCalibration.TArrayList.Add(tArray);
                }

                // YValidations is assigned directly without conversion. The factor counts below
                // are widened from the file's 16-bit fields.
                QuantPObject.QuantCalibration.YValidations = TQInfo.YValidations;
                QuantPObject.QuantCalibration.MaxFactorArchive = (Int32)TQInfo.TQMiscInfo.wMaxFactorArchive;
                QuantPObject.QuantCalibration.PCRWgtIntensity = (Int32)TQInfo.TQMiscInfo.wPCRWgtIntensity;

                double[,] xResidualVariance;
                TQMakeArray(TQInfo.XResidualVariance, out xResidualVariance);
                QuantPObject.QuantCalibration.XResidualVariance = xResidualVariance;

                double[,] yResidualVariance;
                TQMakeArray(TQInfo.YResidualVariance, out yResidualVariance);
                QuantPObject.QuantCalibration.YResidualVariance = yResidualVariance;

                int[] maximumFactors;
                // Factor counts are converted to int vectors, unlike the variance and loading
                // data, which stay two-dimensional.
                TQMakeIntVector(TQInfo.MaximumFactors, out maximumFactors);
                QuantPObject.QuantCalibration.MaximumFactors = maximumFactors;

                int[] usedFactors;
                TQMakeIntVector(TQInfo.UsedFactors, out usedFactors);
                QuantPObject.QuantCalibration.UsedFactors = usedFactors;

                double[,] pctSpecInLoading;
                TQMakeArray(TQInfo.PctSpecInLoading, out pctSpecInLoading);
                QuantPObject.QuantCalibration.PctSpecInLoading = pctSpecInLoading;
            }
        }
        /// <summary>
        /// prefix duplicate composite and component names with an underscore so every name is unique
        /// </summary>
        /// <param name="TQInfo">the method data read from the file</param>
        /// <returns>true if any name was changed</returns>
        private bool TQCleanDuplicateNames(QntHeaderInfo TQInfo)
        {
            // Works in place on the header lists. Each later occurrence keeps its name, and each
            // earlier duplicate gets one more leading underscore.
            bool NamesChanged = false;
            int numComponents = 0;
            // A missing list counts as empty, so its loops do not run.
            if (TQInfo.ComponentNames != null)
                numComponents = TQInfo.ComponentNames.Count;
            int numComposites = 0;
            if (TQInfo.CompositeNames != null)
                numComposites = TQInfo.CompositeNames.Count;

            // Composites are scanned from last to first. Each name is compared with every earlier
            // composite and with every component. For example, composites ["A","B","A"] become
            // ["_A","B","A"], and ["A","A","A"] become ["__A","_A","A"], because a renamed entry
            // is compared again when its own turn comes.
            for (int i = numComposites; i > 0; i--)
            {
                string compositeName = TQInfo.CompositeNames[i - 1];
                // The loop runs down to j = 1 and indexes j - 1, so the first entry at index 0 is
                // included.
                for (int j = i - 1; j > 0; j--)
                {
                    if (compositeName.Equals(TQInfo.CompositeNames[j - 1]))
                    {
                        TQInfo.CompositeNames[j - 1] = "_" + compositeName;
                        NamesChanged = true;
                    }
                }
                // Any component with a composite's name is renamed, whatever its position, so no
                // component keeps the same name as a composite.
                for (int j = numComponents; j > 0; j--)
                {
                    if (compositeName.Equals(TQInfo.ComponentNames[j - 1]))
                    {
                        TQInfo.ComponentNames[j - 1] = "_" + compositeName;
                        NamesChanged = true;
                    }
                }
            }

            // Components are checked against each other last, with the same last-to-first scheme,
            // so they include any names already renamed by the composite pass.
            for (int i = numComponents; i > 0; i--)
            {
                string componentName = TQInfo.ComponentNames[i - 1];
                for (int j = i - 1; j > 0; j--)
                {
                    if (componentName.Equals(TQInfo.ComponentNames[j - 1]))
                    {
                        TQInfo.ComponentNames[j - 1] = "_" + componentName;
                        NamesChanged = true;
                    }
                }
            }

            return NamesChanged;
        }

        #endregion
    }
}
