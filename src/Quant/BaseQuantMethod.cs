using System;
using System.Collections.Generic;
using System.IO;
using QuantInterfaces;
using NorleriaDefines;
using QuantFileFormat;
using DataVectorInterfaces;
using DataVectorOperations;
using DataVectorResources;
using ParamObj;
using DataContainers;

namespace Quant
{
    /******************************************************************************
	 * <class name="BaseQuantMethod">									 *
	 *		<para>C# class that contains the implementation of the base class	  *
	 *		for all Quant-Pro™ methods.										  *
	 * </class>																	*
	 ******************************************************************************/
    public abstract partial class BaseQuantMethod : IQuantMethodInterface, ICloneable
    {
        protected IQuantParameters m_QuantParamObject;
        protected IReportable      m_QuantResults;
        string folder = "D:\\Example\\Quant-Pro\\BaseQuantWorkspace\\";

        /**************************************************************************
        * <property name="QuantParameters">                                       *
        *      <value>Sets the implemented container object which should          *
        *              implement IQuantParameters.</value>                         *
        * </property>                                                             *
        **************************************************************************/
        public virtual IQuantParameters QuantParameters
        {
            get { return m_QuantParamObject; }
            set
            {
                // The change event fires only when a different object is assigned, never when the
                // same reference is set again. It passes null event arguments.
                if (!ReferenceEquals(m_QuantParamObject, value))
                {
                    m_QuantParamObject = value;
                    if (!(OnQuantMethodChangedHandler == null))
                    {
                        OnQuantMethodChangedHandler(this, null);
                    }
                }
            }
        }
        public void DumpDataVector(IDataVector idv, string filename)
        {
            // if debugging enabled and log file exists then write trace output to logfile
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // The directory is always created, but output is written only when the marker file
            // SaveBaseQuantLogs.txt already exists in it. Removing that file switches the dump
            // off.
            if (File.Exists(folder + "SaveBaseQuantLogs.txt"))
            {
                if (filename == null || filename.Length == 0)
                {
                    filename = "qProInputLog";
                }
                // The timestamp has one-second resolution and uses year-day-month order. Two dumps
                // with the same name within the same second overwrite each other, because
                // StreamWriter replaces an existing file.
                filename = filename + "_" + DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".csv";
                using (var logwriter = new StreamWriter(folder + filename))
                {
                    string axunits;
                    IVectorAxis ax = null, yax = null;
                    double[] data = null;

                    logwriter.WriteLine(filename);
                    logwriter.WriteLine(idv.Title);
                    idv.GetAxisByType(DimensionTypes.eXAxis, ref ax);
                    idv.GetAxisByType(DimensionTypes.eYAxis, ref yax);
                    // The data vector must supply both X and Y axes; the header is built from the
                    // Y axis units and the X axis range.
                    axunits = DataVectorStrings.GetLongAxisTitle(yax.AxisUnit);
                    logwriter.WriteLine("yAxis: " + axunits + "\txStart: " + ax.First + "\txEnd: " + ax.Last);

                    var ir = idv as IRSpectra;
                    var pinfo = ir.GetParamObjectByName("DataContainers.SpectralInfo") as ParamObject;
                    if (pinfo != null)
                    {
                        float reference;
                        float ssp;
                        uint uncert;

                        // A value that fails to parse is written as 0.
                        float.TryParse(pinfo.GetStringByName("LaserFrequency"), out reference);
                        float.TryParse(pinfo.GetStringByName("SampleSpacing"), out ssp);
                        uint.TryParse(pinfo.GetStringByName("DataType"), out uncert);

                        logwriter.WriteLine("LaserFreq: " + reference + "\tSSP: " + ssp + "\tDataType: " + uncert);
                    }

                    yax.GetData(ref data);
                    // Points are numbered from 1 in the output while the array is indexed from 0.
                    for (int i = 1; i <= data.Length; i++)
                    {
                        logwriter.WriteLine(i + "\t" + data[i - 1]);
                    }
                    logwriter.Close();
                }
            }
        }

        public void Dump2DArray(double[,] iarray, string filename)
        {
            // if debugging enabled and log file exists then write trace output to logfile
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (File.Exists(folder + "SaveBaseQuantLogs.txt"))
            {
                if (filename == null || filename.Length == 0)
                {
                    filename = "qPro2DArrayLog";
                }
                filename = filename + "_" + DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss") + ".csv";
                using (var logwriter = new StreamWriter(folder + filename))
                {
                    int rowsCount = iarray.GetLength(0);
                    int colsCount = iarray.GetLength(1);

                    logwriter.WriteLine("Rows: " + rowsCount + "\tCols: " + colsCount);

                    for (int i = 0; i < rowsCount; i++)
                    {
                        for (int j = 0; j < colsCount; j++)
                        {
                            // One line is written per cell, as row, column and value, in row-major
                            // order.
                            logwriter.WriteLine(i + "\t" + j + "\t" + iarray[i, j]);
                        }
                    }
                    logwriter.Close();
                }
            }
        }
        /**************************************************************************
		 * <method name="ComputeDecimalDigits">				     				  *
		 *		<para>Virtual method that computes the exact number of decimal		*
		 *		digits displayed after any concentration string changes.</para>		*
		 * </method>																   *
		 **************************************************************************/
        public virtual bool ComputeDecimalDigits(IQuantParameters QuantParamObject,
            string AmountString,
            int ComponentNumber,
            out int NumberOfDecimalDigits)
        {
            return QuantUtilities.ComputeDecimalDigits(QuantParamObject, AmountString,
                ComponentNumber, out NumberOfDecimalDigits);
        }	// ComputeDecimalDigits


        /**************************************************************************
		 * <method name="ComputeDecimalDigits">				     				  *
		 *		<para>Virtual method that computes the exact number of decimal		*
		 *		digits displayed after any concentration string changes.</para>		*
		 * </method>																   *
		 **************************************************************************/
        public virtual bool ComputeDecimalDigits(IQuantParameters QuantParamObject,
            string AmountNumerator, string AmountDenominator,
            int ComponentNumber,
            out double Amount,
            out int NumberOfDecimalDigits)
        {
            return QuantUtilities.ComputeDecimalDigits(QuantParamObject, AmountNumerator,
            AmountDenominator, ComponentNumber, out Amount, out NumberOfDecimalDigits);
        }   // ComputeDecimalDigits

        /**************************************************************************
		 * <method name="CleanDuplicateNames">				     				  *
		 *		<para>Method that scans the component, measurement and composite	*
		 *		names for duplicates and appends "_"'s as necessary to make them	*
		 *		unique.  This also performs a similar process for the result type	*
		 *		fields.  If any modifications are made it returns a status of TRUE *
		 *		indicating that the method must be recalculated.</para>				*
		 * </method>                                                                *
		 **************************************************************************/
        public bool CleanDuplicateNames(IQuantParameters QuantParamObject)
        {
            bool status = false;
            UVQuantParamObject qpo = QuantParamObject as UVQuantParamObject;

            int noComponents = qpo.QuantComponents.ComponentList.Count;
            int noMeasures = qpo.QuantMeasurements.MeasurementList.Count;
            int noComposites = qpo.QuantComposites.CompositeList.Count;

            string name;

            // Names are compared with ordinal, case-sensitive string equality. The earlier entry
            // keeps its name and each later duplicate gets a leading underscore. Components take
            // precedence over measurements, and measurements over composites.
            for (int i = 0; i < noComponents; i++)
            {
                name = qpo.QuantComponents.ComponentList[i].ComponentName;

                for (int j = (i + 1); j < noComponents; j++)
                {
                    // This is one pass, and renamed entries are not compared again. For example, a
                    // second "A" becomes "_A" even if another entry is already named "_A". The
                    // caller must act on a true result by recalculating.
                    if (name.Equals(qpo.QuantComponents.ComponentList[j].ComponentName))
                    {
                        qpo.QuantComponents.ComponentList[j].ComponentName =
                            "_" + name;
                        status = true;
                    }
                }	// for j

                for (int j = 0; j < noMeasures; j++)
                {
                    if (name.Equals(qpo.QuantMeasurements.MeasurementList[j].MeasName))
                    {
                        qpo.QuantMeasurements.MeasurementList[j].MeasName =
                            "_" + name;
                        status = true;
                    }
                }	// for j

                for (int j = 0; j < noComposites; j++)
                {
                    if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeName))
                    {
                        qpo.QuantComposites.CompositeList[j].CompositeName =
                            "_" + name;
                        status = true;
                    }
                }	// for j
            }	// for i

            for (int i = 0; i < noMeasures; i++)
            {
                name = qpo.QuantMeasurements.MeasurementList[i].MeasName;

                for (int j = (i + 1); j < noMeasures; j++)
                {
                    if (name.Equals(qpo.QuantMeasurements.MeasurementList[j].MeasName))
                    {
                        qpo.QuantMeasurements.MeasurementList[j].MeasName =
                            "_" + name;
                        status = true;
                    }
                }	// for j

                for (int j = 0; j < noComposites; j++)
                {
                    if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeName))
                    {
                        qpo.QuantComposites.CompositeList[j].CompositeName =
                            "_" + name;
                        status = true;
                    }
                }	// for j
            }   // for i

            for (int i = 0; i < noComposites; i++)
            {
                name = qpo.QuantComposites.CompositeList[i].CompositeName;

                for (int j = (i + 1); j < noComposites; j++)
                {
                    if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeName))
                    {
                        qpo.QuantComposites.CompositeList[j].CompositeName =
                            "_" + name;
                        status = true;
                    }
                }	// for j
            }   // for i


            for (int i = 0; i < noComponents; i++)
            {
                name = qpo.QuantComponents.ComponentList[i].ComponentResultType;

                // Empty result types are skipped, so several entries may share a blank result
                // type. Component names themselves are compared even when empty.
                if (name.Length > 0)
                {
                    for (int j = (i + 1); j < noComponents; j++)
                    {
                        if (name.Equals(qpo.QuantComponents.ComponentList[j].ComponentResultType))
                        {
                            qpo.QuantComponents.ComponentList[j].ComponentResultType =
                                "_" + name;
                            status = true;
                        }
                    }	// for j

                    for (int j = 0; j < noMeasures; j++)
                    {
                        if (name.Equals(qpo.QuantMeasurements.MeasurementList[j].MeasResultType))
                        {
                            qpo.QuantMeasurements.MeasurementList[j].MeasResultType =
                                "_" + name;
                            status = true;
                        }
                    }	// for j

                    for (int j = 0; j < noComposites; j++)
                    {
                        if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeResultType))
                        {
                            qpo.QuantComposites.CompositeList[j].CompositeResultType =
                                "_" + name;
                            status = true;
                        }
                    }	// for j
                }
            }	// for i

            for (int i = 0; i < noMeasures; i++)
            {
                name = qpo.QuantMeasurements.MeasurementList[i].MeasResultType;

                if (name.Length > 0)
                {
                    for (int j = (i + 1); j < noMeasures; j++)
                    {
                        if (name.Equals(qpo.QuantMeasurements.MeasurementList[j].MeasResultType))
                        {
                            qpo.QuantMeasurements.MeasurementList[j].MeasResultType =
                                "_" + name;
                            status = true;
                        }
                    }	// for j

                    for (int j = 0; j < noComposites; j++)
                    {
                        if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeResultType))
                        {
                            qpo.QuantComposites.CompositeList[j].CompositeResultType =
                                "_" + name;
                            status = true;
                        }
                    }	// for j
                }
            }	// for i

            for (int i = 0; i < noComposites; i++)
            {
                name = qpo.QuantComposites.CompositeList[i].CompositeResultType;

                if (name.Length > 0)
                {
                    for (int j = (i + 1); j < noComposites; j++)
                    {
                        if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeResultType))
                        {
                            qpo.QuantComposites.CompositeList[j].CompositeResultType =
                                "_" + name;
                            status = true;
                        }
                    }	// for j
                }
            }	// for i


            // The translated result types follow the same precedence and rules as the result
            // types, and are compared separately from them.
            for (int i = 0; i < noComponents; i++)
            {
                name = qpo.QuantComponents.ComponentList[i].ComponentResultTypeTranslate;

                if (name.Length > 0)
                {
                    for (int j = (i + 1); j < noComponents; j++)
                    {
                        if (name.Equals(qpo.QuantComponents.ComponentList[j].ComponentResultTypeTranslate))
                        {
                            qpo.QuantComponents.ComponentList[j].ComponentResultTypeTranslate =
                                "_" + name;
                            status = true;
                        }
                    }	// for j

                    for (int j = 0; j < noMeasures; j++)
                    {
                        if (name.Equals(qpo.QuantMeasurements.MeasurementList[j].MeasResultTypeTranslate))
                        {
                            qpo.QuantMeasurements.MeasurementList[j].MeasResultTypeTranslate =
                                "_" + name;
                            status = true;
                        }
                    }	// for j

                    for (int j = 0; j < noComposites; j++)
                    {
                        if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeResultTypeTranslate))
                        {
                            qpo.QuantComposites.CompositeList[j].CompositeResultTypeTranslate =
                                "_" + name;
                            status = true;
                        }
                    }	// for j
                }
            }	// for i

            for (int i = 0; i < noMeasures; i++)
            {
                name = qpo.QuantMeasurements.MeasurementList[i].MeasResultTypeTranslate;

                if (name.Length > 0)
                {
                    for (int j = (i + 1); j < noMeasures; j++)
                    {
                        if (name.Equals(qpo.QuantMeasurements.MeasurementList[j].MeasResultTypeTranslate))
                        {
                            qpo.QuantMeasurements.MeasurementList[j].MeasResultTypeTranslate =
                                "_" + name;
                            status = true;
                        }
                    }	// for j

                    for (int j = 0; j < noComposites; j++)
                    {
                        if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeResultTypeTranslate))
                        {
                            qpo.QuantComposites.CompositeList[j].CompositeResultTypeTranslate =
                                "_" + name;
                            status = true;
                        }
                    }	// for j
                }
            }	// for i

            for (int i = 0; i < noComposites; i++)
            {
                name = qpo.QuantComposites.CompositeList[i].CompositeResultTypeTranslate;

                if (name.Length > 0)
                {
                    for (int j = (i + 1); j < noComposites; j++)
                    {
                        if (name.Equals(qpo.QuantComposites.CompositeList[j].CompositeResultTypeTranslate))
                        {
                            qpo.QuantComposites.CompositeList[j].CompositeResultTypeTranslate =
                                "_" + name;
                            status = true;
                        }
                    }	// for j
                }
            }	// for i

            return status;
        } // CleanDuplicateNames

        /**************************************************************************
		 * <method name="WgtVolCorrectSample">				     				  *
		 *		<para>Method that will apply any sample weight or volume			*
		 *		corrections to amounts computed during analysis.</para>				*
		 * </method>																*
		 **************************************************************************/
        public bool WgtVolCorrectSample(IQuantParameters QuantParamObject, int Component,
            ref double Result)
        {
            bool status = false;
            double adjust = 1.0;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;


            // The correction applies only when it is enabled and all four weights and volumes are
            // strictly positive and the result is not NaN. Otherwise Result is left unchanged and
            // false is returned.
            if (qpoObject.QuantGeneral.WeightVolumeCorrectSample)
            {
                if (double.IsNaN(Result))
                {
                    status = false;
                }
                else
                    if (qpoObject.QuantGeneral.WeightCorrectionMethod < 0.0)
                    {
                        status = false;
                    }
                    else
                        if (qpoObject.QuantGeneral.WeightCorrectionMethod.Equals(0.0))
                        {
                            status = false;
                        }
                        else
                            if (qpoObject.QuantGeneral.VolumeCorrectionMethod < 0.0)
                            {
                                status = false;
                            }
                            else
                                if (qpoObject.QuantGeneral.VolumeCorrectionMethod.Equals(0.0))
                                {
                                    status = false;
                                }
                                else
                                    if (qpoObject.QuantComponents.ComponentList[Component].WeightCorrectionSample < 0.0)
                                    {
                                        status = false;
                                    }
                                    else
                                        if (qpoObject.QuantComponents.ComponentList[Component].WeightCorrectionSample.Equals(0.0))
                                        {
                                            status = false;
                                        }
                                        else
                                            if (qpoObject.QuantComponents.ComponentList[Component].VolumeCorrectionSample < 0.0)
                                            {
                                                status = false;
                                            }
                                            else
                                                if (qpoObject.QuantComponents.ComponentList[Component].VolumeCorrectionSample.Equals(0.0))
                                                {
                                                    status = false;
                                                }
                                                else
                                                {
                                                    status = true;
                                                    // The adjustment is (sample weight / method weight)
                                                    // / (sample volume / method volume). For example,
                                                    // 0.5/1.0 divided by 10/5 gives 0.25, so a result of
                                                    // 8.0 becomes 2.0.
                                                    adjust = qpoObject.QuantComponents.ComponentList[Component].WeightCorrectionSample /
                                                        qpoObject.QuantGeneral.WeightCorrectionMethod;
                                                    adjust /= qpoObject.QuantComponents.ComponentList[Component].VolumeCorrectionSample /
                                                        qpoObject.QuantGeneral.VolumeCorrectionMethod;
                                                    Result = Result * adjust;
                                                }
            }

            return status;
        } // WgtVolCorrectSample

        /**************************************************************************
		 * <method name="ReplicateStatus">							   			  *
		 *		<para>The first method provides an interface wrapper around			*
		 *		overridden "Replicate Status" method by defaulting the				*
		 *		"ignore usage check" input parameter to false.</para>				*
		 * </method>																*
		 **************************************************************************/
        public bool ReplicateStatus(IQuantParameters QuantParamObject, int CurrentStd,
            out int FirstStd)
        {
            return ReplicateStatus(QuantParamObject, false, CurrentStd, out FirstStd);
        }	// ReplicateStatus

        /**************************************************************************
		 * <method name="ReplicateStatus">							   			  *
		 *		<para>Method that determines if a standard is the first one of a	*
		 *		series of standards that are to be combined as part of a replication	*
		 *		study.  If the method is set and the standard currently being		*
		 *		considered is part of a replication study then the method returns	*
		 *		the index value (startIndex of 0) of the standard that first		*
		 *		specified the concentrations of the components used.  If for any	*
		 *		reason the system can not determine the first standard in the		*
		 *		series then "FirstStd" will be set equal to "CurrentStd".</para>	*
		 * </method>																*
		 **************************************************************************/
        public bool ReplicateStatus(IQuantParameters QuantParamObject,
            bool IgnoreUsage, int CurrentStd, out int FirstStd)
        {
            bool status = true;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            FirstStd = CurrentStd;

            int combine, noStds, noComponents, code;
            combine = qpoObject.QuantStandards.CombineReplicateStds;
            noStds = qpoObject.QuantStandards.NumberStandards;
            noComponents = qpoObject.QuantStandards.StandardList[CurrentStd].StandardConcentrations.Count;

            // When replicates are not combined or the index is out of range, FirstStd stays equal
            // to CurrentStd. The method always returns true, so the status carries no information.
            if (combine != 0 && CurrentStd >= 0 && CurrentStd < noStds)
            {
                StandardUsageTypes usage = qpoObject.QuantStandards.StandardList[CurrentStd].StandardUsage;
                FirstStd = -1;

                // The loop stops at the first match, so FirstStd is always the earliest earlier
                // standard in the same series, never a later one and never the current one.
                for (int i = 0; FirstStd < 0 && i < CurrentStd; i++)
                {
                    // Unless IgnoreUsage is set, only standards with the same usage type as the
                    // current one can start its series.
                    if (IgnoreUsage ||
                        qpoObject.QuantStandards.StandardList[i].StandardUsage == usage)
                    {
                        bool ok = true;

                        // An explicit replicate set number of zero or more takes precedence, and
                        // the series is matched on that number alone. Without one, the standards
                        // must have exactly equal concentrations for every component, compared
                        // with != on doubles and no tolerance.
                        if (qpoObject.QuantStandards.StandardList[CurrentStd].StandardReplicateSet >= 0)
                        {
                            if (qpoObject.QuantStandards.StandardList[CurrentStd].StandardReplicateSet !=
                                qpoObject.QuantStandards.StandardList[i].StandardReplicateSet)
                            {
                                ok = false;
                            }
                        }	// existing replication setting
                        else
                        {
                            for (int j = 0; ok && j < noComponents; j++)
                            {
                                if (qpoObject.QuantStandards.StandardList[CurrentStd].StandardConcentrations[j] !=
                                    qpoObject.QuantStandards.StandardList[i].StandardConcentrations[j])
                                {
                                    ok = false;
                                }
                            }	// for j
                        }	// check the concentrations

                        if (ok)
                        {
                            FirstStd = i;
                        }	// found the one to use
                    }	// standard usage match
                }	// for i

                // No earlier matching standard means the current standard starts its own series.
                if (FirstStd < 0)
                {
                    FirstStd = CurrentStd;
                }
            }	// if combine replicates

            return status;
        }	// ReplicateStatus

        /**************************************************************************
		 * <method name="PredefinedList">							   			  *
		 *		<para>Method that returns a list of predefined standard indexes,	*
		 *		where each index is the standard containing analytical results.		*
		 *		Currently this method reference directory parentnumbers 0 or 1 to	*
		 *		to identify the predefined standards.<para>							*
		 * </method>																*
		 **************************************************************************/
        public List<int> PredefinedList(IQuantParameters QuantParamObject,
            int ParentNumber)
        {
            return QuantUtilities.PredefinedList(QuantParamObject, ParentNumber);
        }	// PredefinedList

        /**************************************************************************
        * <method name="PredefinedParentList">                                    *
        *      <para>Method that returns a list of the first predefined           *
        *      standard indexes.  This is the standard element that is containing *
        *      analytical results.  This method is very similar to PredefinedList *
        *      with the small distinction that it look for parentnumbers of 0.    *
        *      This method is used when the standard is determined to be a master*
        *      standard.  Currently this method reference directory parentnumber *
        *      0 to to identify the predefined parent standard(s).<para>          *
        * </method>                                                               *
        **************************************************************************/
        public List<int> PredefinedParentList(IQuantParameters QuantParamObject)
        {
            return QuantUtilities.PredefinedParentList(QuantParamObject);
        }	// PredefinedParentList

        /**************************************************************************
        * <method name="PredefinedCalibrationList">                               *
        *      <para>Method that returns a list of the first predefined           *
        *      calibration standard indexes.  This list identifies the exact      *
        *      calibration standards that can be used to correct any              *
        *      wavelength or baseline shifts in the spectral data being analyzed. *
        *      This process is performed when the user enables the wavelength,    *
        *      ordinate, or zero offset correction options.<para>                 *
        * </method>                                                               *
		 **************************************************************************/
        public List<int> PredefinedCalibrationList(IQuantParameters QuantParamObject)
        {
            return QuantUtilities.PredefinedCalibrationList(QuantParamObject);
        }	// PredefinedCalibrationList


        /**************************************************************************
        * <method name="CheckValidRegionsComponents">		 		               *
        *      <para>Method that checks to see if the regions and components      *
        *      are configured correctly for analysis.</para>						   *
        * </method>								                               *
        **************************************************************************/
        public bool CheckValidRegionsComponents(IQuantParameters QuantParamObject,
            out bool IsStandards, out int[] RegionStatus, out int[] ComponentStatus,
            out int Error)
        {
            bool status = false;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            IsStandards = false;
            RegionStatus = null;
            ComponentStatus = null;
            Error = 0;

            // A missing or non-UV parameter object gives Error 1 with null status arrays; callers
            // must check the return value before indexing them.
            if (qpoObject == null)
            {
                Error = 1; // Invalid Quant-Pro problem.
                return status;
            }

            int noComponents = qpoObject.QuantComponents.NumberComponents;
            int noRegions = qpoObject.QuantRegions.NumberRegions;
            int noStds = qpoObject.QuantStandards.NumberStandards;

            RegionStatus = new int[noRegions];
            for (int i = 0; i < noRegions; i++)
            {
                // Each region and component starts at -10, which marks it as not assigned. Values
                // of 1000 and above mark extinction pairings, 0 and above mark single-region
                // standards pairings, and -1 marks multi-region standards use.
                RegionStatus[i] = -10;
            }

            ComponentStatus = new int[noComponents];
            for (int i = 0; i < noComponents; i++)
            {
                ComponentStatus[i] = -10;
            }

            status = true;
            for (int i = 0; i < noComponents; i++)
            {
                bool quantCompo = false;
                if (qpoObject.QuantComponents.ComponentList[i].ComponentUseExtinction !=
                    ExtinctionCoefficientTypes.NONE)
                {
                    quantCompo = true;
                }

                int goodRegion = -1;
                int ncount = 0;
                int cntrlpxcount = 0;
                int altercount = 0;

                for (int j = 0; j < noRegions; j++)
                {
                    // A region counts for component i only when its usage flag is exactly 1.
                    // RegionUsed must therefore hold at least noComponents entries for every
                    // region.
                    if (qpoObject.QuantRegions.RegionList[j].RegionUsed[i] == 1)
                    {
                        ncount++;
                        // Only the first region used by the component is checked for derivative
                        // type and for sharing with other components. Any further region only
                        // raises ncount.
                        if (ncount == 1)
                        {
                            goodRegion = j;
                            if ((qpoObject.QuantRegions.RegionList[j].RegionType ==
                                RegionTypes.FIRST_DERIV) ||
                                (qpoObject.QuantRegions.RegionList[j].RegionType ==
                                RegionTypes.SECOND_DERIV) ||
                                (qpoObject.QuantRegions.RegionList[j].RegionType ==
                                RegionTypes.THIRD_DERIV))
                            {
                                cntrlpxcount = 1;
                            }
                            else
                            {
                                // Overlap is counted only for non-derivative regions, because a
                                // derivative region already sets cntrlpxcount and fails on that
                                // test first.
                                for (int k = 0; k < noComponents; k++)
                                {
                                    if (k != i)
                                    {
                                        if (qpoObject.QuantRegions.RegionList[j].RegionUsed[k] == 1)
                                        {
                                            altercount++;
                                        }
                                    }
                                }	// for k
                            }
                        }	// first usage
                    }	// used region
                }	// for j

                // For components with an extinction type, exactly one non-derivative region used
                // by no other component is required. The first failing rule sets Error from 2 to
                // 5, in the order the checks are written.
                if (quantCompo)
                {
                    // Each test is guarded by status, so once any component has failed, later
                    // extinction components are neither checked nor marked. The standards branches
                    // below still run and can replace Error with 6 or 7.
                    if (status && (ncount == 0))
                    {
                        status = false;
                        Error = 2; // No ABS-to-CONC region.
                    }
                    else
                        if (status && (ncount > 1))
                        {
                            status = false;
                            Error = 3; // More than one ABS-to-CONC region.
                        }
                        else
                            if (status && (cntrlpxcount > 0))
                            {
                                status = false;
                                Error = 4; // Control Pixel used by target component.
                            }
                            else
                                if (status && (altercount > 0))
                                {
                                    status = false;
                                    Error = 5; // Overlapping regions for Target component.
                                }
                                else
                                    if (status)
                                    {
                                        // Extinction components are tagged by adding 1000 to the
                                        // index. For example, component 2 in region 4 gives
                                        // RegionStatus[4] = 1002 and ComponentStatus[2] = 1004,
                                        // which keeps them apart from the plain indices used for
                                        // standards-based components.
                                        RegionStatus[goodRegion] = 1000 + i;
                                        ComponentStatus[i] = 1000 + goodRegion;
                                    }	// else consider it good

                }
                else
                    if ((ncount == 1) && (cntrlpxcount == 0) && (altercount == 0))
                    {
                        // Single-region standards path. A standard counts toward calibration when
                        // it has a nonzero amount of this component, or when all of its amounts
                        // are zero, so a blank standard also counts here.
                        IsStandards = true;

                        int zroncount = 0;
                        for (int j = 0; j < noStds; j++)
                        {
                            // Standards with an empty concentration list are skipped. A non-empty
                            // list is indexed by component number and must hold at least
                            // noComponents values.
                            if (qpoObject.QuantStandards.StandardList[j].StandardConcentrations.Count > 0)
                            {
                                if (qpoObject.QuantStandards.StandardList[j].StandardConcentrations[i] != 0.0)
                                {
                                    zroncount++;
                                }
                                else
                                {
                                    bool zrostd = true;

                                    for (int k = 0; k < noComponents; k++)
                                    {
                                        if (qpoObject.QuantStandards.StandardList[j].StandardConcentrations[k] != 0.0)
                                        {
                                            zrostd = false;
                                        }
                                    }	// for k

                                    if (zrostd)
                                    {
                                        zroncount++;
                                    }

                                }
                            }
                        }   // for j

                        if (zroncount == 0)
                        {
                            status = false;
                            Error = 6; // No Calibration Standards.
                        }
                        else
                        {
                            RegionStatus[goodRegion] = i;
                            ComponentStatus[i] = goodRegion;
                        }

                    }
                    else
                    {
                        // This branch covers standards-based components with no region, several
                        // regions, a derivative first region or a shared first region. Only
                        // standards with a nonzero amount of the component count here; blanks do
                        // not.
                        IsStandards = true;

                        int zroncount = 0;
                        for (int j = 0; j < noStds; j++)
                        {
                            if (qpoObject.QuantStandards.StandardList[j].StandardConcentrations.Count > 0)
                            {
                                if (qpoObject.QuantStandards.StandardList[j].StandardConcentrations[i] != 0.0)
                                {
                                    zroncount++;
                                }
                            }
                        }   // for j

                        if (zroncount == 0)
                        {
                            status = false;
                            Error = 7; // No Calibration Standards.
                        }
                        else
                        {
                            // A -1 on the component and on every region it uses marks a
                            // multi-region or shared calibration, as opposed to a single paired
                            // region index.
                            ComponentStatus[i] = -1;
                            for (int j = 0; j < noRegions; j++)
                            {
                                if (qpoObject.QuantRegions.RegionList[j].RegionUsed[i] == 1)
                                {
                                    RegionStatus[j] = -1;
                                }
                            }	// for j
                        }
                    }	// else standards processing

            }	// for i

            return status;
        }	// CheckValidRegionsComponents

        /**************************************************************************
        * <method name="PointsInRegion">                                         *
        *      <para>Method that determines the number of points in a region.    *
        *      This comes into play when standard or unknown data is being       *
        *      analyzed and this is a derivative analysis.  The data is processed*
        *      and normal Quant method paths are used to extract and			  *
        *      manipulate the spectral data prior to analysis.</para>			  *
        * </method>                                                              *
        *************************************************************************/
        public bool PointsInRegion(IQuantParameters QuantParamObject,
            int Region, out int Points)
        {
            bool status = true;
            IDataVector idvStd;
            IDataVector idvRegion;
            double regionStart, regionEnd;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            Points = 0;

            RegionTypes type = qpoObject.QuantRegions.RegionList[Region].RegionType;
            if (type == RegionTypes.FIRST_DERIV ||
                type == RegionTypes.SECOND_DERIV || type == RegionTypes.THIRD_DERIV)
            {
                // Derivative regions take their point count from the first spectrum of the first
                // standard, cut to the region's X range. With no standards, Points stays 0 and the
                // status stays true.
                if (qpoObject.QuantStandards.NumberStandards > 0)
                {
                    idvStd = qpoObject.QuantStandards.StandardList[0].StandardData[0];

                    regionStart = qpoObject.QuantRegions.RegionList[Region].RegionXStart;
                    regionEnd = qpoObject.QuantRegions.RegionList[Region].RegionXEnd;
                    idvRegion = VectorTools.ExtractDataVector(idvStd, regionStart, regionEnd);

                    // Extract amount and abs values
                    double[] idvx = null, idvy = null;
                    status = VectorTools.GetPointers(idvRegion, ref idvx, ref idvy);
                    Points = idvy.GetLength(0);
                }	// some standards exist
            }	// derivative analysis
            else
            {
                // Non-derivative regions always contribute one point.
                Points = 1;
            }	// use single point

            return status;
        }	// PointsInRegion

        /**************************************************************************
        * <method name="SetPointsPerRegion">                                     *
        *      <para>Method that determines the number of points in each region  *
        *      and stores this value in an internal data array.  This eliminates *
        *      at multiple hits on the GetPointers and derivative results, as	  *
        *      the translation of spectral units utilizing the pathlength and	  *
        *      target and reference gain settings is applied.</para>			  *
        * </method>                                                              *
        *************************************************************************/
        public bool SetPointsPerRegion(IQuantParameters QuantParamObject,
            bool IsStandards, out int TotalPoints,
            out int[] PtRegionStart, out int[] PtRegionCount)
        {
            bool status = false;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            TotalPoints = 0;
            PtRegionStart = null;
            PtRegionCount = null;

            if (qpoObject == null)
            {
                return status;
            }

            int numRegions = qpoObject.QuantRegions.NumberRegions;
            // With no regions the arrays stay null, the total is 0 and the method returns false.
            if (numRegions > 0)
            {
                status = true;

                PtRegionCount = new int[numRegions];
                PtRegionStart = new int[numRegions];

                // When no standards are involved, every region counts as one point, so the start
                // of region i is simply i.
                if (!IsStandards)
                {
                    for (int i = 0; i < numRegions; i++)
                    {
                        PtRegionCount[i] = 1;
                        PtRegionStart[i] = i;
                    }
                    TotalPoints = numRegions;
                }
                else
                {
                    int regionCount;
                    int total = 0;

                    for (int i = 0; i < numRegions; i++)
                    {
                        // Starts are running sums of the counts. For example, counts 1, 5 and 1
                        // give starts 0, 1 and 6 and a total of 7. The status returned reflects
                        // only the last region checked.
                        status = PointsInRegion(qpoObject, i, out regionCount);
                        PtRegionCount[i] = regionCount;
                        PtRegionStart[i] = total;
                        total += regionCount;
                    }	// for i

                    TotalPoints = total;
                }	// some standards exist
            }	// if regions

            return status;
        }	// SetPointsPerRegion

        /**************************************************************************
        * <method name="GetExtinction">                                          *
		 *		<para>Method that extracts the extinction from the current component *
        *      being processed.  This value will be utilized when computing		  *
        *      amounts and concentraions.</para>									  *
		 * </method>														       *
		 **************************************************************************/
        public bool GetExtinction(IQuantParameters QuantParamObject,
            int ExtinctComponent, out double ExtCoeff)
        {
            bool status = true;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            ExtinctionCoefficientTypes type =
                qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentUseExtinction;
            ExtCoeff = qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctionCoeff;
            double factor =
                qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctionFactor;

            // The scaled path only departs from 1.0 for the default pathlength type with a
            // positive default. The default is divided by ten, so a default of 10.0 gives 1.0 and
            // a default of 5.0 gives 0.5; every other pathlength type leaves the coefficient
            // unscaled.
            double sampPath = 1.0;
            if (qpoObject.QuantPathlength.PathlengthType == PathlengthTypes.DEFAULT_PATHLENGTH &&
                qpoObject.QuantPathlength.DefaultPathlength > 0.0)
            {
                sampPath = qpoObject.QuantPathlength.DefaultPathlength / 10.0;
            }

            if (type == ExtinctionCoefficientTypes.NONE)
            {
                // With no extinction type the coefficient is zeroed and the method reports false,
                // so callers must not treat ExtCoeff as usable when this returns false.
                status = false;
                ExtCoeff = 0.0;
            }
            else if (type == ExtinctionCoefficientTypes.EXTINCTION_COEFFICIENT)
            {
                // The coefficient is turned into its reciprocal so results are computed by
                // multiplication. A zero stays zero rather than dividing by zero, and a negative
                // value gives a positive reciprocal. For example, 0.5 and -0.5 both become 2.0.
                if (ExtCoeff == 0.0)
                {
                    ExtCoeff = 0.0;
                }
                else if (ExtCoeff < 0.0)
                {
                    ExtCoeff = -1.0 / ExtCoeff;
                }
                else
                {
                    ExtCoeff = 1.0 / ExtCoeff;
                }
                ExtCoeff *= qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctCorrection;
            }
            else if (type == ExtinctionCoefficientTypes.DEVIATION)
            {
                // DEVIATION and DPC scale by the path before taking the reciprocal. For example, a
                // coefficient of 4.0 with sampPath 0.5 becomes 2.0 and then 0.5, before the
                // per-component correction.
                ExtCoeff *= sampPath;
                if (ExtCoeff == 0.0)
                {
                    ExtCoeff = 0.0;
                }
                else if (ExtCoeff < 0.0)
                {
                    ExtCoeff = -1.0 / ExtCoeff;
                }
                else
                {
                    ExtCoeff = 1.0 / ExtCoeff;
                }
                ExtCoeff *= qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctCorrection;
            }
            else if (type == ExtinctionCoefficientTypes.MPC)
            {
                if (ExtCoeff == 0.0)
                {
                    ExtCoeff = 0.0;
                }
                else if (ExtCoeff < 0.0)
                {
                    ExtCoeff = -1.0 / ExtCoeff;
                }
                else
                {
                    ExtCoeff = 1.0 / ExtCoeff;
                }
                ExtCoeff *= qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctCorrection;
            }
            else if (type == ExtinctionCoefficientTypes.DPC)
            {
                ExtCoeff *= sampPath;
                if (ExtCoeff == 0.0)
                {
                    ExtCoeff = 0.0;
                }
                else if (ExtCoeff < 0.0)
                {
                    ExtCoeff = -1.0 / ExtCoeff;
                }
                else
                {
                    ExtCoeff = 1.0 / ExtCoeff;
                }
                ExtCoeff *= qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctCorrection;
            }
            else if (type == ExtinctionCoefficientTypes.BEERS_LAW)
            {
                // Beer's law mode uses a unit coefficient and ignores both the stored correction
                // and the pathlength.
                ExtCoeff = 1.0;
            }
            else
            {
                // User-entered factor path: a factor of zero or less is derived from the
                // coefficient (its reciprocal, or 1.0 when the coefficient is zero) and written
                // back to the component, so later calls reuse the stored factor instead of
                // recomputing it. For example, a coefficient of 4.0 stores a factor of 0.25.
                if (factor <= 0.0)
                {
                    if (ExtCoeff == 0.0)
                    {
                        factor = 1.0;
                    }
                    else
                    {
                        factor = 1.0 / ExtCoeff;
                    }
                    qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctionFactor = factor;
                }
                // Unlike the DEVIATION and DPC branches, the pathlength divides the factor rather
                // than multiplying the coefficient before inversion. For example, a factor of 0.25
                // with a 5.0 default pathlength (sampPath 0.5) gives 0.5 before the correction is
                // applied.
                factor /= sampPath;
                ExtCoeff = factor * qpoObject.QuantComponents.ComponentList[ExtinctComponent].ComponentExtinctCorrection;
            }	// else user input type

            return status;
        }	// GetExtinction

        /**************************************************************************
        * <method name="SetPathlength">                                          *
        *      <para>Method that extracts the pathlength of the sample being		  *
        *      processed so that it can be used during the extinction extraction  *
        *      and computation of the final results.  Certain modes of operation  *
        *      in Quant will require that the user enter a path length at the     *
        *      message center.</para>											  *
        * </method>                                                              *
        *************************************************************************/
        public bool SetPathlength(IQuantParameters QuantParamObject,
            IDataVector Spectrum)
        {
            bool status = true;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            // During calibration the pathlength state is left alone. Outside calibration only the
            // default pathlength type acts here, and it acts according to the prompt mode.
            if (!qpoObject.QuantCalibration.DoingCalibration)
            {
                switch (qpoObject.QuantPathlength.PathlengthType)
                {
                    case PathlengthTypes.DEFAULT_PATHLENGTH:
                        if (qpoObject.QuantPathlength.PromptForPath == 1)
                        {
                        }
                        else if (qpoObject.QuantPathlength.PromptForPath == 2)
                        {
                            double[] xarray, yarray;
                            bool first = true;

                            // Prompt mode 2 reads the path from the spectrum itself. The extracted
                            // arrays are not used here; only the status is kept.
                            status = ExtractPathlengthPoint(QuantParamObject, Spectrum, first,
                                out xarray, out yarray);
                        }
                        else if (qpoObject.QuantPathlength.PromptForPath == 3)
                        {
                            // Prompt modes 3 and 4 copy the sample path or the reference path into
                            // both the current pathlength and the reported path result, so the two
                            // always agree.
                            qpoObject.QuantPathlength.CurrentPathlength =
                                qpoObject.QuantGeneral.SamplePath;
                            qpoObject.QuantPathlength.PathResult =
                                qpoObject.QuantPathlength.CurrentPathlength;
                        }
                        else if (qpoObject.QuantPathlength.PromptForPath == 4)
                        {
                            qpoObject.QuantPathlength.CurrentPathlength =
                                qpoObject.QuantGeneral.RefPath;
                            qpoObject.QuantPathlength.PathResult =
                                qpoObject.QuantPathlength.CurrentPathlength;
                        }
                        break;

                    case PathlengthTypes.LOGGED_PATHLENGTH:
                        break;

                    case PathlengthTypes.SAMPLE_TYPE:
                        break;

                    case PathlengthTypes.REFER_TYPE:
                        break;

                    case PathlengthTypes.GAIN_TYPE:
                        break;

                    case PathlengthTypes.AUTO_CUVETTE:
                        break;

                    case PathlengthTypes.SAMP_MINUS_REF:
                        break;

                    default:
                        break;
                }
            }	// not calibrating

            return status;
        } // SetPathlength

        /**************************************************************************
        * <method name="CorrectConcForStd">                                      *
        *      <para>Method that modifies the concentration of the standard by    *
        *      applying any pathlength corrections that were performed during	  *
        *      the determine of the pure analyte spectra.  if a simple standard   *
        *      the correction is not performed.</para>							  *
        * </method>                                                              *
        *************************************************************************/
        public bool CorrectConcForStd(IQuantParameters QuantParamObject,
            int Component, double Path, double Conc,
            out double UpdatedConc)
        {
            bool status = true;
            UVQuantParamObject qpoObject = QuantParamObject as UVQuantParamObject;

            UpdatedConc = Conc;
            switch (qpoObject.QuantPathlength.PathlengthType)
            {
                case PathlengthTypes.DEFAULT_PATHLENGTH:
                    // A standard's concentration is multiplied by Path only for the default
                    // pathlength type, when MethodType is not 3 and the current pathlength is
                    // positive. The test is on CurrentPathlength, not on the Path argument. Every
                    // other pathlength type returns the concentration unchanged.
                    if (qpoObject.MethodType != 3 &&
                        qpoObject.QuantPathlength.CurrentPathlength > 0.0)
                    {
                        UpdatedConc = UpdatedConc * Path;
                    }
                    break;

                case PathlengthTypes.LOGGED_PATHLENGTH:
                    break;

                case PathlengthTypes.SAMPLE_TYPE:
                    break;

                case PathlengthTypes.REFER_TYPE:
                    break;

                case PathlengthTypes.GAIN_TYPE:
                    break;

                case PathlengthTypes.AUTO_CUVETTE:
                    break;

                case PathlengthTypes.SAMP_MINUS_REF:
                    break;

                default:
                    break;
            }	// switch

            return status;
        }	// CorrectConcForStd
        /*****************************************************************************
        * <method name="PseudoPredictOutput">                                   	 *
        *      <para>Declaration of abstract I/F method that will receive at 		 *
        *      "IQuantMethodInterface" derived object at which point the user should *
        *      construct the unknown sample's predict output when no libraries 		 *
        *      exists for a currently selected method being used.</para>             *
        * </method>                                                              	 *
        ****************************************************************************/
        public abstract bool PseudoPredictOutput();
        /*****************************************************************************
        * <method name="Predict">                                               	 *
        *      <para>Declaration of abstract I/F method that will receive at 		 *
        *      "IQuantMethodInterface" derived object that represents an IRSpectra 	 *
        *      object.</para>                                                    	 *
        ****************************************************************************/
        public abstract bool Predict(IDataVector DataVector);
        /*****************************************************************************
        * <method name="Predict">                                               	 *
        *      <para>Declaration of abstract I/F method that will receive at 		 *
        *      "QuantParmObject" and "DataVector" which represents an IRSpectra 	 *
        *      object.</para>                                                    	 *
        ****************************************************************************/
        public abstract bool Predict(IQuantParameters QuantParmObject, IDataVector DataVector, bool DoReport);
        /*****************************************************************************
        * <method name="Predict">                                               	 *
        *      <para>Declaration of abstract I/F method that will receive at		 *
        *      "QuantParmObject" and "DataVector" which represents an IRSpectra 	 *
        *      object.</para>                                                    	 *
        ****************************************************************************/
        public abstract bool Predict(IQuantParameters QuantParmObject, IDataVector DataVectorOrig, IDataVector DataVector, bool DoReport);
        /*****************************************************************************
        * <method name="Predict">                                               	 *
        *      <para>Declaration of abstract I/F method that will receive at 		 *
        *      "IQuantMethodInterface" derived object, "ErrorMsg", along with       *
        *		a "DataVector" which represents an spectra object.</para>             *
        ****************************************************************************/
        public abstract bool Predict(IDataVector Spectrum, out List<string> ErrorList);
        /*****************************************************************************
        * <method name="Predict">                                               	 *
        *      <para>Declaration of abstract I/F method that will receive at 		 *
        *      "IQuantParameters" derived object, "ErrorMsg", along with       	 *
        *		a "DataVector" which represents an spectra object.</para>             *
        ****************************************************************************/
        public abstract bool Predict(IQuantParameters QuantParmObject, IDataVector Spectrum, bool DoReport, out List<string> ErrorList);
        /*****************************************************************************
        * <method name="Predict">                                               	 *
        *      <para>Declaration of abstract I/F method that will receive at 		 *
        *      "IQuantParameters" derived object, "ErrorMsg", along with       	 *
        *		a "DataVector" which represents an spectra object.</para>             *
        ****************************************************************************/
        public abstract bool Predict(IQuantParameters QuantParmObject, IDataVector SpectrumOrig, IDataVector Spectrum, bool DoReport, out List<string> ErrorList);
        /*****************************************************************************
        * <method name="ResidualAtmosSpectrum">                               	 	 *
        *      <para>Abstract method for determining the final residual             *
        *      atmospheric spectrum that will be delivered to storage.</para>       *
        ****************************************************************************/
        public abstract bool ResidualAtmosSpectrum(IQuantParameters QuantParmObject, IDataVector SpectrumInput,
            out IDataVector SpectrumOutput, out List<string> ErrorList);
        /*****************************************************************************
        * <method name="Calibrate">                                               	 *
        *      <para>Abstract method that will calibrate.                            *
        * </method>                                                              	 *
        ****************************************************************************/
        public abstract bool Calibrate();
        /*****************************************************************************
        * <method name="Calibrate">                                               	 *
        *      <para>Abstract method that will calibrate.                            *
        * </method>                                                              	 *
        ****************************************************************************/
        public abstract bool Calibrate(IQuantParameters QuantParmObject);
        /*****************************************************************************
        * <method name="CanMethodBeCalibrated">                               	 	 *
        *      <para>Abstract method that will verify                                *
        *      whether or not the libraries and input parameters are in the proper   *
        *      state to permit the analysis-settings-selection-one-component         *
        *      calibration process.</para>                                           *
        * </method>                                                              	 *
        ****************************************************************************/
        public abstract bool CanMethodBeCalibrated(IQuantParameters QuantParmObject,
            int ComponentNum, int CorrectOrder, int CorrectZero,
            int PredefStdNum, int ReplicateNum, out int CanCalibrate);
        /*****************************************************************************
        * <method name="DoesMethodSupportStandards">                               	 *
        *      <para>Abstract method that will verify                                *
        *      whether or not the input method supports standards predict or 		 *
        *      standards editting.  This method is called from within MethodCore		 *
        *      when a user is trying to modifing concentrations. If the analysis mode*
        *      does not support modifying concentrations then we simply return		 *
        *      IQuantMethodInterface.QuantErrorCodeTypes.eQ_INVALID_UAS_OP as the	 *
        *      predict method will be selected and standards are automatically		 *
        *      predicted when a standard predict is selected.</para>                 *
        **************************************************************************/
        public abstract bool DoesMethodSupportStandards(IQuantParameters QuantParmObject,
            int ComponentNum, out bool SupportStandards, out bool DoStandardsAlreadyExist);
        /*****************************************************************************
        * <method name="CreateNewObject">                               	 *
        *      <para>Declaration of abstract I/F method which will return back a 	 *
        *      new IQuantMethodInterface object of the same derived                 *
        *      class from which it is being called.</para>                           *
        * </method>                                                              	 *
        ****************************************************************************/
        public abstract IQuantMethodInterface CreateNewObject();

        public abstract object Clone();
    }
}
