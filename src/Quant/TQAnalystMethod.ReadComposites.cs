/*
 * Turns the parsed contents of a QntHeaderInfo into sections of a UVQuantParamObject: composites,
 * standards, collection settings and calibration arrays. Each Get method casts the parameter
 * object, tests the header's quant type or the method's calibrated flag, and then writes to or
 * appends to one section. CompositeConvert serves GetTQComposite by rewriting each stored formula
 * into the method's equation syntax. Composites and calibration arrays are appended to lists, so
 * running one of those methods twice adds the same entries again. GetTQStandard,
 * GetTQCollectStandard and the calibration methods read general, region, measurement and
 * processing settings already on the object, so those sections need to be filled first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using DataFileIO;
using DataObjectInterfaces;
using DataObjectLib;
using RobsonDefines;

using Commands;
using QuantInterfaces;
using QuantFileFormat;
using RufLib;

namespace Quant
{
    public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
    {
        #region Atomic Tools

        /// <summary>
        /// Rewrites a stored formula into the method's equation syntax in two passes. The first
        /// pass builds working. In it, &amp; and | become AND and OR with single spaces around
        /// them. When the file's separators differ from the current culture's, each file decimal or
        /// item separator character is also swapped for the culture's. The second pass runs only
        /// when fewer than 26 components are declared. It turns brackets into parentheses and
        /// replaces variable references, leading keywords and standalone component letters with
        /// calls. With 26 or more components the output is working unchanged.
        /// </summary>
        void CompositeConvert(QntHeaderInfo TQInfo, string TQComposite3, out string RobsonComposite)
        {
            string TQ = TQComposite3.Trim();
            // The out parameter is given the trimmed text first because it has to be assigned; it
            // is overwritten later by the converted text.
            RobsonComposite = TQ;
            string working = "";
            // Separators come from the current thread culture, so the same file converts
            // differently under different regional settings. Example: with file separators '.' and
            // ',' and a culture using ',' for decimals and ';' for lists, "1.5,2" becomes "1,5;2".
            string RobsonItemSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            string RobsonDecimalSepator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Only the first characters are compared. When the list separator starts with the
            // decimal separator character, ';' is used for items so the two stay distinguishable
            // in the output.
            if (RobsonItemSeparator[0] == RobsonDecimalSepator[0]) RobsonItemSeparator = ";";
            // The file stores its separators as 16-bit character codes, which are compared
            // directly with char values below.
            ushort TQDecimalSeparator = TQInfo.TQMiscInfo.wComposDecimalSep;
            ushort TQItemSeparator = TQInfo.TQMiscInfo.wComposItemSep;
            // When both file separators already match the culture, only the operator rewrite is
            // needed. The else branch does the same rewrite and also maps separators.
            if (TQDecimalSeparator == RobsonDecimalSepator[0] && TQItemSeparator == RobsonItemSeparator[0])
            {
                for (int i = 0; i < TQ.Length; i++)
                {
                    ushort Working = TQ[i];
                    if (Working == 0x26)     // Ampersand => and
                    {
                        if (i > 0)
                        {
                            // A space is added before AND only when the previous character is not
                            // already a space, and after it likewise. For example, "A&B" becomes
                            // "A AND B".
                            if (TQ[i - 1] == ' ') working += "AND";
                            else working += " AND";
                        }
                        else working += " AND";
                        // A trailing space is added only when a non-space character follows, so an
                        // ampersand at the very end yields " AND" with nothing after it.
                        if (i + 1 < TQ.Length && TQ[i + 1] != ' ') working += " ";
                    }
                    else if (Working == 0x7C)   // pipe => or
                    {
                        // The pipe follows the ampersand's spacing rule: "A|B" becomes "A OR B",
                        // and "A | B" also becomes "A OR B" with single spaces.
                        if (i > 0)
                        {
                            if (TQ[i - 1] == ' ') working += "OR";
                            else working += " OR";
                        }
                        else working += " OR";
                        if (i + 1 < TQ.Length && TQ[i + 1] != ' ') working += " ";
                    }
                    else working += TQ[i].ToString();
                }
            }
            else
            {
                for (int i = 0; i < TQ.Length; i++)
                {
                    ushort Working = TQ[i];
                    // The decimal separator test comes before the item separator test, so if both
                    // file codes are equal the character maps to the culture's decimal separator.
                    if (Working == TQDecimalSeparator) working += RobsonDecimalSepator[0].ToString();
                    else if (Working == TQItemSeparator) working += RobsonItemSeparator[0].ToString();
                    else if (Working == 0x26)     // Ampersand => and
                    {
                        if (i > 0)
                        {
                            if (TQ[i - 1] == ' ') working += "AND";
                            else working += " AND";
                        }
                        else working += " AND";
                        if (i + 1 < TQ.Length && TQ[i + 1] != ' ') working += " ";
                    }
                    else if (Working == 0x7C)   // pipe => or
                    {
                        if (i > 0)
                        {
                            if (TQ[i - 1] == ' ') working += "OR";
                            else working += " OR";
                        }
                        else working += " OR";
                        if (i + 1 < TQ.Length && TQ[i + 1] != ' ') working += " ";
                    }
                    else working += TQ[i].ToString();
                }

            }
            RobsonComposite = working;
            // Component letters are single capitals starting at 'A', with index j written as 'A' +
            // j. Only counts below 26 get the second pass, so at most 'A' through 'Y' are matched.
            int NumComponents = TQInfo.TQHeader.wNumComponents;
            if (NumComponents < 26)
            {
                List<string> CompNames = TQInfo.CompositeNames;
                List<string> ComponentNames = TQInfo.ComponentNames;
                // VName opens the call written for a standalone component letter and can be
                // switched later by a leading UNC or ERR keyword; VClose ends every call.
                string VName = "C(\"";
                string VClose = "\")";
                // Multivariate methods write components as M("...") instead of C("...").
                if (TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.MultiVariate) VName = "M(\"";
                // search is a mutable copy so brackets can be rewritten in place while
                // RobsonComposite is rebuilt from an empty string.
                int SearchSize = working.Length;
                char[] search = working.ToCharArray();
                RobsonComposite = "";
                for (int i = 0; i < SearchSize; i++)
                {
                    bool SpecialCase = false;
                    // '[' and ']' are replaced in the array and then fall through to the component
                    // test, which appends them as '(' and ')'. A bracket is only replaced when the
                    // loop reaches it, so the boundary test below can still see a raw ']' to the
                    // right of a letter.
                    if (search[i] == '[')
                    {
                        search[i] = '(';
                    }
                    else if (search[i] == ']')
                    {
                        search[i] = ')';
                    }
                    else if (search[i] == 'V')
                    {
                        // V followed by one or two digits refers to a composite by its 1-based
                        // position. For example, "V2" writes V("CompositeNames[1]"), and "V12"
                        // gives var = 1*10+2 = 12, so CompositeNames[11]. The first digit must be
                        // 1 to 9. A V without such a digit falls through to the component letter
                        // test.
                        if (i + 1 < SearchSize && (search[i + 1] >= '1' && search[i + 1] <= '9'))
                        {
                            SpecialCase = true;
                            // The index is moved onto the last consumed digit so the loop's own
                            // increment lands on the next unread character.
                            i++;
                            int var = search[i] - 0x30;
                            if (i + 1 < SearchSize && (search[i + 1] >= '0' && search[i + 1] <= '9'))
                            {
                                i++;
                                var *= 10;
                                var += search[i] - 0x30;
                            }
                            RobsonComposite += "V(\"" + CompNames[var - 1] + VClose;
                        }
                    }
                    else if (search[i] == 'X')
                    {
                        // "XX" becomes PL(); a single X is left to the component letter test.
                        if (i < SearchSize - 1 && search[i + 1] == 'X')
                        {
                            SpecialCase = true;
                            i++;
                            RobsonComposite += "PL()";
                        }
                    }
                    else if (i == 0 && SearchSize > 2 && search[i] == 'P' && search[i + 1] == 'K')
                    {
                        // Only four characters are checked. Six are skipped (i += 5 plus the loop
                        // increment), and PKAREA is written whatever the next two characters are.
                        if (SearchSize > 7 && search[i + 2] == 'A' && search[i + 3] == 'R')
                        {
                            SpecialCase = true;
                            i += 5;
                            RobsonComposite += "PKAREA";
                        }
                        else if (SearchSize > 6 && search[i + 2] == 'H' && search[i + 3] == 'G')
                        {
                            // The five-character keywords skip five characters through i += 4 plus
                            // the loop increment.
                            SpecialCase = true;
                            i += 4;
                            RobsonComposite += "PKHGT";
                        }
                        else if (SearchSize > 6 && search[i + 2] == 'L' && search[i + 3] == 'O')
                        {
                            SpecialCase = true;
                            i += 4;
                            RobsonComposite += "PKLOC";
                        }
                        else if (SearchSize > 6 && search[i + 2] == 'M' && search[i + 3] == 'I' && search[i + 4] == 'N')
                        {
                            SpecialCase = true;
                            i += 4;
                            RobsonComposite += "PKMIN";
                        }
                        else if (SearchSize > 6 && search[i + 2] == 'M' && search[i + 3] == 'A' && search[i + 4] == 'X')
                        {
                            SpecialCase = true;
                            i += 4;
                            RobsonComposite += "PKMAX";
                        }
                    }
                    else if (i == 0 && SearchSize > 7 && search[i] == 'U' && search[i + 1] == 'N' && search[i + 2] == 'C')
                    {
                        if (SearchSize > 7 && ((search[i + 3] == 'E' && search[i + 4] == 'R' && search[i + 5] == 'T') ||
                            (search[i + 3] == 'L' && search[i + 4] == 'O' && search[i + 5] == 'W')))
                        {
                            SpecialCase = true;
                            i += 5;
                            VName = "U(\"";
                        }
                    }
                    else if (i == 0 && SearchSize > 7 && search[i] == 'E' && search[i + 1] == 'R' && search[i + 2] == 'R')
                    {
                        // ERROR skips five characters and ERRLOW skips six. Neither writes
                        // anything for the keyword, and both switch later component letters to
                        // U("...").
                        if (SearchSize > 7 && search[i + 3] == 'O' && search[i + 4] == 'R')
                        {
                            SpecialCase = true;
                            i += 4;
                            VName = "U(\"";
                        }
                        else if (SearchSize > 7 && search[i + 3] == 'L' && search[i + 4] == 'O' && search[i + 5] == 'W')
                        {
                            SpecialCase = true;
                            i += 5;
                            VName = "U(\"";
                        }
                    }
                    // A character not consumed above is either a bounded component letter, which
                    // is replaced by a call, or is copied as it stands.
                    if (!SpecialCase)
                    {
                        bool FoundOne = false;
                        int NumFound = 0;
                        // The loop stops at the first match. At most one letter can equal
                        // search[i], so FoundOne only ends the scan early.
                        for (int j = 0; !FoundOne && j < NumComponents; j++)
                        {
                            char compChar = (char)(0x41 + j);
                            if (search[i] == compChar)
                            {
                                // leftFlag gains 1 for a boundary before the letter and 2 for one
                                // after it. A boundary is the start or end, a separator, a
                                // bracket, an operator, an underscore or a space, and only a total
                                // of 3 counts. With names Water and Fat, "A+B" gives
                                // C("Water")+C("Fat"), while "AB" is copied unchanged. The AND and
                                // OR words from the first pass survive because each of their
                                // letters has a letter beside it.
                                int leftFlag = 0;
                                if (i == 0) leftFlag = 1;
                                else if (search[i - 1] == RobsonItemSeparator[0] || search[i - 1] == '(' || search[i - 1] == '[') leftFlag = 1;
                                else if (search[i - 1] == '+' || search[i - 1] == '-' || search[i - 1] == '*' || search[i - 1] == '/' ||
                                         search[i - 1] == '_' || search[i - 1] == '&' || search[i - 1] == '|') leftFlag = 1;
                                else if (search[i - 1] == ' ') leftFlag = 1;

                                if (i == SearchSize - 1) leftFlag += 2;
                                else if (search[i + 1] == RobsonItemSeparator[0] || search[i + 1] == ')' || search[i + 1] == ']') leftFlag += 2;
                                else if (search[i + 1] == '+' || search[i + 1] == '-' || search[i + 1] == '*' || search[i + 1] == '/' ||
                                         search[i + 1] == '_' || search[i + 1] == '&' || search[i + 1] == '|') leftFlag += 2;
                                else if (search[i + 1] == ' ') leftFlag += 2;

                                if (leftFlag == 3)
                                {
                                    FoundOne = true;
                                    NumFound = j;
                                }
                            }
                        }
                        if (!FoundOne) RobsonComposite += search[i].ToString();
                        else RobsonComposite += VName + ComponentNames[NumFound] + VClose;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one QuantComposite per header composite and appends it to the method's composite
        /// list. Nothing is added when the file has no composite table or the quant type is
        /// Similarity. Entry i reads index i of the names, units, decimals, formula, limit and
        /// report arrays, so each must hold at least wNumComposites entries. Existing list entries
        /// are kept. A report code outside 0 to 3 is the only case that adds to ErrorList.
        /// </summary>
        void GetTQComposite(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            string value;
            // The as cast gives null for any other parameter type, and the first member access
            // then throws, so callers pass a UVQuantParamObject.
            UVQuantParamObject MethObject = QuantParmObject as UVQuantParamObject;
            if (TQInfo.TQMiscInfo.bCompositeTabPresent != 0 &&
                TQInfo.TQHeader.wQuantType != (ushort)QuantFactorType.Similarity)
            {
                for (ushort i = 0; i < TQInfo.TQMiscInfo.wNumComposites; i++)
                {
                    QuantComposite qc = new QuantComposite();
                    qc.CompositeName = TQInfo.CompositeNames[i];
                    // The composite name also serves as the result type and the translated result
                    // type.
                    qc.CompositeResultType = TQInfo.CompositeNames[i];
                    qc.CompositeResultTypeTranslate = TQInfo.CompositeNames[i];
                    qc.CompositeUnitName = TQInfo.CompositeUnit[i];
                    qc.CompositeAutoDecimals = false;
                    // Only column 0 of the decimal-digits table is read.
                    qc.CompositeDecimals = TQInfo.CompositeDecimalDigits[i, 0];
                    qc.CompositeType = (ushort)QuantCompositeTypes.Constructed;
                    qc.CompositeTypeDescription = "User defined";
                    qc.CompositeReportNameOfComponent = ReportingOptions.CompositeIndex;
                    // CompositeConvert writes the rewritten formula straight into the equation
                    // field through its out parameter.
                    CompositeConvert(TQInfo, TQInfo.CompositeFormula[i], out qc.CompositeEquation);
                    if (TQInfo.CompositeControlArray != null)
                    {
                        // Acceptance limits come from columns 0 and 2 of the control row; column 1
                        // is not read here.
                        qc.CompositeAcceptanceLo = TQInfo.CompositeControlArray[i, 0];
                        qc.CompositeAcceptanceHi = TQInfo.CompositeControlArray[i, 2];
                    }
                    else
                    {
                        qc.CompositeAcceptanceLo = 0.0;
                        qc.CompositeAcceptanceHi = 0.0;
                    }
                    // Equal limits, including the 0.0 pair set when no control array exists, turn
                    // acceptance checking off whatever the file's flag says.
                    if (qc.CompositeAcceptanceLo == qc.CompositeAcceptanceHi)
                    {
                        qc.CompositeUseAcceptance = false;
                    }
                    else if(TQInfo.TQMiscInfo.bUseAcceptanceLimits == 0)
                    {
                        qc.CompositeUseAcceptance = false;
                    }
                    else
                    {
                        // Reversed limits are swapped so Lo never exceeds Hi; a row of 5.0 and 2.0
                        // becomes Lo 2.0, Hi 5.0. This branch is only reached with unequal limits,
                        // so the control array is present when it is read again.
                        if(qc.CompositeAcceptanceLo > qc.CompositeAcceptanceHi)
                        {
                            qc.CompositeAcceptanceLo = TQInfo.CompositeControlArray[i, 2];
                            qc.CompositeAcceptanceHi = TQInfo.CompositeControlArray[i, 0];
                        }
                        qc.CompositeUseAcceptance = true;
                    }
                    if (TQInfo.CompositeThresholdArray != null)
                    {
                        // Warning limits use columns 0 and 1 of the threshold row and follow the
                        // same equal, flag and swap rules as the acceptance limits.
                        qc.CompositeWarningLo = TQInfo.CompositeThresholdArray[i, 0];
                        qc.CompositeWarningHi = TQInfo.CompositeThresholdArray[i, 1];
                    }
                    else
                    {
                        qc.CompositeWarningLo = 0.0;
                        qc.CompositeWarningHi = 0.0;
                    }
                    if (qc.CompositeWarningLo == qc.CompositeWarningHi)
                    {
                        qc.CompositeUseWarning= false;
                    }
                    else if (TQInfo.TQMiscInfo.bUseThresholdLimits == 0)
                    {
                        qc.CompositeUseWarning = false;
                    }
                    else
                    {
                        if (qc.CompositeWarningLo > qc.CompositeWarningHi)
                        {
                            qc.CompositeWarningLo = TQInfo.CompositeThresholdArray[i, 1];
                            qc.CompositeWarningHi = TQInfo.CompositeThresholdArray[i, 0];
                        }
                        qc.CompositeUseWarning = true;
                    }
                    // Report codes 0 and 2 select acceptance checking, and 1 and 3 select warning
                    // checking. Any other code falls back to warning checking and records a
                    // message built with the composite index.
                    if (TQInfo.CompositeReportArray[i] == 0)
                    {
                        qc.CompositeReportOption = ReportingTypes.CheckAcceptance;
                    }
                    else if (TQInfo.CompositeReportArray[i] == 1)
                    {
                        qc.CompositeReportOption = ReportingTypes.CheckWarning;
                    }
                    else if (TQInfo.CompositeReportArray[i] == 2)
                    {
                        qc.CompositeReportOption = ReportingTypes.CheckAcceptance;
                    }
                    else if (TQInfo.CompositeReportArray[i] == 3)
                    {
                        qc.CompositeReportOption = ReportingTypes.CheckWarning;
                    }
                    else
                    {
                        qc.CompositeReportOption = ReportingTypes.CheckWarning;
                        value = String.Format(Properties.Resources.IDS_NoCompositeReportOption, i);
                        ErrorList.Add(value);
                    }
                    // The result fields start empty, so a newly read composite carries no result.
                    qc.CompositeAnswerResult = 0.0;
                    qc.CompositeAnswerResultStr = "";
                    qc.CompositePassFailString = "";
                    qc.CompositeAnswerString = "";
                    MethObject.QuantComposites.CompositeList.Add(qc);
                }
            }
        }

        /// <summary>
        /// Unless the method type is single component, points the standards section at a library
        /// file named after the method file and assigns the header's concentration, usage and index
        /// arrays. It then records whether pure spectrum contributions exist. Single component
        /// methods leave the standards section untouched.
        /// </summary>
        void GetTQStandard(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            UVQuantParamObject MethObject = QuantParmObject as UVQuantParamObject;
            if (MethObject.QuantGeneral.TQMethodType != (ushort)TQMethodQuantTypes.SingleComponent)       // only do stuff if multivariate
            {
                // The last four characters are replaced with .lbd, so "Milk.qnt" gives "Milk.lbd".
                // A name of four characters or fewer leaves the library name and the three arrays
                // unchanged, although the pure spectrum step below still runs.
                int x = MethObject.QuantGeneral.MethodFileName.Length;
                if(x > 4)
                {
                    MethObject.QuantStandards.StdLibraryName = MethObject.QuantGeneral.MethodFileName.Substring(0, x - 4) + ".lbd" ;
                    MethObject.QuantStandards.StdConcArray = TQInfo.StdConcArray;
                    MethObject.QuantStandards.StdUsageArray = TQInfo.StdUsageArray;
                    MethObject.QuantStandards.StdIndexArray = TQInfo.StdIndexArray;
                }
                // PureSpectrumContrib is set to 1 or 0 to match whether the header supplied
                // contribution data.
                if(TQInfo.PureSpecContrib != null)
                {
                    MethObject.QuantGeneral.PureSpectrumContrib = 1;
                    MethObject.QuantStandards.PureSpecContrib = TQInfo.PureSpecContrib;
                }
                else
                {
                    MethObject.QuantGeneral.PureSpectrumContrib = 0;
                    MethObject.QuantStandards.PureSpecContrib = null;
                }
            }
        }

        /// <summary>
        /// Fills the collect-standard section. Bandwidth, replicates and collect order are zeroed.
        /// The analytical x range is then derived from the regions for the listed quant types, or
        /// from the measurements for any other type. Finally the instrument collection settings are
        /// copied when the header marks them valid. StdDataSpacing and the processing settings are
        /// read from the object, so they need to be loaded beforehand.
        /// </summary>
        void GetTQCollectStandard(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            UVQuantParamObject MethObject = QuantParmObject as UVQuantParamObject;
            MethObject.QuantCollectStd.StdCollectBandwidth = 0;
            MethObject.QuantCollectStd.StdCollectNumReplicates = 0;
            MethObject.QuantCollectStd.StdCollectCollectOrder = 0;
            if (TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Measurement || 
                TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Calibration ||
                TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Classical ||
                TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.ExtinctionCoefficient ||
                TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Similarity)
            {
                // These quant types take the library x range and point count from the header. The
                // other branch marks the range unset with -1 and the point count with 0.
                MethObject.QuantCollectStd.StdLibraryStartX = TQInfo.TQMiscInfo.nfLibraryStartX;
                MethObject.QuantCollectStd.StdLibraryEndX = TQInfo.TQMiscInfo.nfLibraryEndX;
                MethObject.QuantCollectStd.StdLibraryDataPoints = TQInfo.TQMiscInfo.lLibraryPoints;
                // These are sentinel starting values. A bound of -1 or NaN means "not set" and is
                // ignored. Each bound is tested against both min and max.
                double min = 10000000.0;
                double max = -10000000.0;
                // Each region can contribute up to six bounds: its x start and end, plus the start
                // and end of both base ranges.
                for (int i = 0; i < MethObject.QuantRegions.RegionList.Count; i++)
                {
                    if (MethObject.QuantRegions.RegionList[i].RegionXStart != -1.0 &&
                        !Double.IsNaN(MethObject.QuantRegions.RegionList[i].RegionXStart))
                    {
                        if (MethObject.QuantRegions.RegionList[i].RegionXStart < min) min = MethObject.QuantRegions.RegionList[i].RegionXStart;
                        if (MethObject.QuantRegions.RegionList[i].RegionXStart > max) max = MethObject.QuantRegions.RegionList[i].RegionXStart;
                    }
                    if (MethObject.QuantRegions.RegionList[i].RegionXEnd != -1.0 &&
                        !Double.IsNaN(MethObject.QuantRegions.RegionList[i].RegionXEnd))
                    {
                        if (MethObject.QuantRegions.RegionList[i].RegionXEnd < min) min = MethObject.QuantRegions.RegionList[i].RegionXEnd;
                        if (MethObject.QuantRegions.RegionList[i].RegionXEnd > max) max = MethObject.QuantRegions.RegionList[i].RegionXEnd;
                    }
                    if (MethObject.QuantRegions.RegionList[i].RegBase1Start != -1.0 &&
                        !Double.IsNaN(MethObject.QuantRegions.RegionList[i].RegBase1Start))
                    {
                        if (MethObject.QuantRegions.RegionList[i].RegBase1Start < min) min = MethObject.QuantRegions.RegionList[i].RegBase1Start;
                        if (MethObject.QuantRegions.RegionList[i].RegBase1Start > max) max = MethObject.QuantRegions.RegionList[i].RegBase1Start;
                    }
                    if (MethObject.QuantRegions.RegionList[i].RegBase1End != -1.0 &&
                        !Double.IsNaN(MethObject.QuantRegions.RegionList[i].RegBase1End))
                    {
                        if (MethObject.QuantRegions.RegionList[i].RegBase1End < min) min = MethObject.QuantRegions.RegionList[i].RegBase1End;
                        if (MethObject.QuantRegions.RegionList[i].RegBase1End > max) max = MethObject.QuantRegions.RegionList[i].RegBase1End;
                    }
                    if (MethObject.QuantRegions.RegionList[i].RegBase2Start != -1.0 &&
                        !Double.IsNaN(MethObject.QuantRegions.RegionList[i].RegBase2Start))
                    {
                        if (MethObject.QuantRegions.RegionList[i].RegBase2Start < min) min = MethObject.QuantRegions.RegionList[i].RegBase2Start;
                        if (MethObject.QuantRegions.RegionList[i].RegBase2Start > max) max = MethObject.QuantRegions.RegionList[i].RegBase2Start;
                    }
                    if (MethObject.QuantRegions.RegionList[i].RegBase2End != -1.0 &&
                        !Double.IsNaN(MethObject.QuantRegions.RegionList[i].RegBase2End))
                    {
                        if (MethObject.QuantRegions.RegionList[i].RegBase2End < min) min = MethObject.QuantRegions.RegionList[i].RegBase2End;
                        if (MethObject.QuantRegions.RegionList[i].RegBase2End > max) max = MethObject.QuantRegions.RegionList[i].RegBase2End;
                    }
                }

                // A derivative needs extra points beyond each end of the range: (ProcSGPolyPoints
                // - 1) / 2 with integer division. For example, 7 points gives 3, and with
                // StdDataSpacing 2.0 a min of 1000.0 becomes a start of 994.0.
                int RegionMargin = 0;
                if (MethObject.QuantProcessing.ProcDerivativeOrder > 0)
                {
                    RegionMargin = (MethObject.QuantProcessing.ProcSGPolyPoints - 1) / 2;
                }
                MethObject.QuantCollectStd.AnalyticalStartX = min - RegionMargin * MethObject.QuantCollectStd.StdDataSpacing;
                MethObject.QuantCollectStd.AnalyticalEndX = max + RegionMargin * MethObject.QuantCollectStd.StdDataSpacing;
                MethObject.QuantCollectStd.AnalyticalExtraPts = 0;
            }
            else
            {
                MethObject.QuantCollectStd.StdLibraryStartX = -1.0;
                MethObject.QuantCollectStd.StdLibraryEndX = -1.0;
                MethObject.QuantCollectStd.StdLibraryDataPoints = 0;

                // For the other quant types the range comes from the six bounds of each
                // measurement, with the same skipping of -1 and NaN.
                double min = 10000000.0;
                double max = -10000000.0;
                for (int i = 0; i < MethObject.QuantMeasurements.MeasurementList.Count; i++)
                {
                    if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXStart != -1.0 &&
                        !Double.IsNaN(MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXStart))
                    {
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXStart < min) min = MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXStart;
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXStart > max) max = MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXStart;
                    }
                    if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXEnd != -1.0 &&
                        !Double.IsNaN(MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXEnd))
                    {
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXEnd < min) min = MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXEnd;
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXEnd > max) max = MethObject.QuantMeasurements.MeasurementList[i].MeasRegionXEnd;
                    }
                    if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1Start != -1.0 &&
                        !Double.IsNaN(MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1Start))
                    {
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1Start < min) min = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1Start;
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1Start > max) max = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1Start;
                    }
                    if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1End != -1.0 &&
                        !Double.IsNaN(MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1End))
                    {
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1End < min) min = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1End;
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1End > max) max = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase1End;
                    }
                    if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2Start != -1.0 &&
                        !Double.IsNaN(MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2Start))
                    {
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2Start < min) min = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2Start;
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2Start > max) max = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2Start;
                    }
                    if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2End != -1.0 &&
                        !Double.IsNaN(MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2End))
                    {
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2End < min) min = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2End;
                        if (MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2End > max) max = MethObject.QuantMeasurements.MeasurementList[i].MeasRegBase2End;
                    }
                }
                // If no bound was usable, an extreme still holds its starting value, and both ends
                // are set to -1.
                if(min == 10000000.0 || max == -10000000.0)
                {
                    MethObject.QuantCollectStd.AnalyticalStartX = -1.0;
                    MethObject.QuantCollectStd.AnalyticalEndX = -1.0;
                }
                else
                {
                    MethObject.QuantCollectStd.AnalyticalStartX = min;
                    MethObject.QuantCollectStd.AnalyticalEndX = max;
                }
                // Here the derivative margin is stored as a point count in AnalyticalExtraPts
                // instead of widening the x range. With a derivative order of 0, the field keeps
                // whatever value it already had.
                if (MethObject.QuantProcessing.ProcDerivativeOrder > 0)
                {
                    MethObject.QuantCollectStd.AnalyticalExtraPts = (MethObject.QuantProcessing.ProcSGPolyPoints - 1) / 2;
                }
            }
            // Instrument settings are copied only when the header marks them valid; otherwise
            // these fields keep what they held.
            if (TQInfo.TQCollect.dwIsValid != 0)
            {
                MethObject.QuantCollectStd.CollectIsValid = (int)TQInfo.TQCollect.dwIsValid;
                MethObject.QuantCollectStd.CollectScans = (int)TQInfo.TQCollect.dwScans;
                MethObject.QuantCollectStd.CollectBkgScans = (int)TQInfo.TQCollect.dwBkgScans;
                MethObject.QuantCollectStd.CollectResolution = (double)TQInfo.TQCollect.nfResolution;
                MethObject.QuantCollectStd.CollectAperture = (double)TQInfo.TQCollect.nfAperture;
                MethObject.QuantCollectStd.CollectSSP = (double)TQInfo.TQCollect.nfSSP;
                MethObject.QuantCollectStd.CollectGain = (double)TQInfo.TQCollect.nfGain;
                MethObject.QuantCollectStd.CollectBkgGain = (double)TQInfo.TQCollect.nfBkgGain;
                MethObject.QuantCollectStd.CollectVelocity = (double)TQInfo.TQCollect.nfVelocity;
                MethObject.QuantCollectStd.CollectDetector = (int)TQInfo.TQCollect.dwDetector;
                MethObject.QuantCollectStd.CollectBench = (int)TQInfo.TQCollect.dwBench;
                MethObject.QuantCollectStd.CollectAccessory = (int)TQInfo.TQCollect.dwAccessory;
                MethObject.QuantCollectStd.CollectLaser = (double)TQInfo.TQCollect.nfLaser;
                MethObject.QuantCollectStd.CollectRamanLaser = (double)TQInfo.TQCollect.nfRamanLaser;
                MethObject.QuantCollectStd.CollectZeroFills = (int)TQInfo.TQCollect.dwZeroFills;
                MethObject.QuantCollectStd.CollectAdodization = (int)TQInfo.TQCollect.dwAdodization;
                MethObject.QuantCollectStd.CollectFirstX = (double)TQInfo.TQCollect.nfFirstX;
                MethObject.QuantCollectStd.CollectLastX = (double)TQInfo.TQCollect.nfLastX;
                MethObject.QuantCollectStd.CollectSpacing = (double)TQInfo.TQCollect.nfSpacing;
                MethObject.QuantCollectStd.CollectXAxisID = (int)TQInfo.TQCollect.dwXAxisID;
                MethObject.QuantCollectStd.CollectYAxisID = (int)TQInfo.TQCollect.dwYAxisID;
                MethObject.QuantCollectStd.CollectPathSetting = (double)TQInfo.TQCollect.nfPathlengthSet;
                // The source starts as IR and becomes NIR under one of three rules on the x axis
                // ID: ID 1 with a last x above 7900, ID 3 with a first x below 1350, or ID 4 with
                // a first x below 1.35. Any other ID stays IR.
                MethObject.QuantCollectStd.CollectSource = (int)CollectType.IR;
                if (TQInfo.TQCollect.dwXAxisID == 1 && TQInfo.TQCollect.nfLastX > 7900.0F) 
                {
                    MethObject.QuantCollectStd.CollectSource = (int)CollectType.NIR;
                }
                else if(TQInfo.TQCollect.dwXAxisID == 3 && TQInfo.TQCollect.nfFirstX < 1350.0F)
                {
                    MethObject.QuantCollectStd.CollectSource = (int)CollectType.NIR;
                }
                else if (TQInfo.TQCollect.dwXAxisID == 4 && TQInfo.TQCollect.nfFirstX < 1.35F)
                {
                    MethObject.QuantCollectStd.CollectSource = (int)CollectType.NIR;
                }
            }

        }

        /// <summary>
        /// For a calibrated Similarity method, converts the header's first P array into a double[,]
        /// with TQMakeArray and appends it to the calibration P list. Otherwise nothing changes.
        /// PArrayList needs at least one entry.
        /// </summary>
        void GetTQSimilarityCalibration(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            UVQuantParamObject MethObject = QuantParmObject as UVQuantParamObject;
            if (MethObject.QuantGeneral.MethodCalibrated &&
                TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Similarity)
            {
                double[,] Values;
                TQMakeArray(TQInfo.PArrayList[0], out Values);
                MethObject.QuantCalibration.PArrayList.Add(Values);
            }
        }

        /// <summary>
        /// For calibrated Classical or ExtinctionCoefficient methods, replaces the X and Y averages
        /// and variances. It also appends the first P, S, T and H arrays, each converted by
        /// TQMakeArray. Each of those header lists needs at least one entry, and any further
        /// entries are ignored.
        /// </summary>
        void GetTQCLSCalibration(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            UVQuantParamObject MethObject = QuantParmObject as UVQuantParamObject;
            if (MethObject.QuantGeneral.MethodCalibrated)
            {
                if (TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Classical ||
                TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.ExtinctionCoefficient)
                {
                    double[,] Values;
                    TQMakeArray(TQInfo.XAve, out Values);
                    MethObject.QuantCalibration.XAve = Values;
                    TQMakeArray(TQInfo.XVar, out Values);
                    MethObject.QuantCalibration.XVar = Values;
                    TQMakeArray(TQInfo.YAve, out Values);
                    MethObject.QuantCalibration.YAve = Values;
                    TQMakeArray(TQInfo.YVar, out Values);
                    MethObject.QuantCalibration.YVar = Values;
                    TQMakeArray(TQInfo.PArrayList[0], out Values);
                    MethObject.QuantCalibration.PArrayList.Add(Values);
                    TQMakeArray(TQInfo.SArrayList[0], out Values);
                    MethObject.QuantCalibration.SArrayList.Add(Values);
                    TQMakeArray(TQInfo.TArrayList[0], out Values);
                    MethObject.QuantCalibration.TArrayList.Add(Values);
                    TQMakeArray(TQInfo.HArrayList[0], out Values);
                    MethObject.QuantCalibration.HArrayList.Add(Values);
                }
            }
        }

        /// <summary>
        /// For a calibrated method of quant type Calibration, copies the averages and variances and
        /// appends every P, S, T and B array in header order. It also copies the validation values,
        /// factor settings, residual variances and factor vectors. Unlike the Classical path, it
        /// uses all list entries and reads B arrays instead of H arrays.
        /// </summary>
        void GetTQPLSCalibration(IQuantParameters QuantParmObject, QntHeaderInfo TQInfo, ref List<string> ErrorList, ref bool DoUncalibrate)
        {
            UVQuantParamObject MethObject = QuantParmObject as UVQuantParamObject;
            if (MethObject.QuantGeneral.MethodCalibrated)
            {
                if (TQInfo.TQHeader.wQuantType == (ushort)QuantFactorType.Calibration)
                {
                    double[,] Values;
                    TQMakeArray(TQInfo.XAve, out Values);
                    MethObject.QuantCalibration.XAve = Values;
                    TQMakeArray(TQInfo.XVar, out Values);
                    MethObject.QuantCalibration.XVar = Values;
                    TQMakeArray(TQInfo.YAve, out Values);
                    MethObject.QuantCalibration.YAve = Values;
                    TQMakeArray(TQInfo.YVar, out Values);
                    MethObject.QuantCalibration.YVar = Values;
                    // Order is kept, so entry i of each header list lines up with entry i of the
                    // calibration list, provided that list started empty.
                    for (int i = 0; i < TQInfo.PArrayList.Count; i++)
                    {
                        TQMakeArray(TQInfo.PArrayList[i], out Values);
                        MethObject.QuantCalibration.PArrayList.Add(Values);
                    }
                    for (int i = 0; i < TQInfo.SArrayList.Count; i++)
                    {
                        TQMakeArray(TQInfo.SArrayList[i], out Values);
                        MethObject.QuantCalibration.SArrayList.Add(Values);
                    }
                    for (int i = 0; i < TQInfo.TArrayList.Count; i++)
                    {
                        TQMakeArray(TQInfo.TArrayList[i], out Values);
                        MethObject.QuantCalibration.TArrayList.Add(Values);
                    }
                    for (int i = 0; i < TQInfo.BArrayList.Count; i++)
                    {
                        TQMakeArray(TQInfo.BArrayList[i], out Values);
                        MethObject.QuantCalibration.BArrayList.Add(Values);
                    }
                    MethObject.QuantCalibration.YValidations = TQInfo.YValidations;
                    // The header's 16-bit values are widened to int.
                    MethObject.QuantCalibration.MaxFactorArchive = (int)TQInfo.TQMiscInfo.wMaxFactorArchive;
                    MethObject.QuantCalibration.PCRWgtIntensity = (int)TQInfo.TQMiscInfo.wPCRWgtIntensity;
                    double[,] Var;
                    TQMakeArray(TQInfo.XResidualVariance, out Var);
                    MethObject.QuantCalibration.XResidualVariance = Var;
                    TQMakeArray(TQInfo.YResidualVariance, out Var);
                    MethObject.QuantCalibration.YResidualVariance = Var;
                    int[] Vect;
                    // TQMakeIntVector turns the maximum and used factor counts into int[] for the
                    // calibration section.
                    TQMakeIntVector(TQInfo.MaximumFactors, out Vect);
                    MethObject.QuantCalibration.MaximumFactors = Vect;
                    TQMakeIntVector(TQInfo.UsedFactors, out Vect);
                    MethObject.QuantCalibration.UsedFactors = Vect;
                }
            }
        }

        #endregion
    }
}
