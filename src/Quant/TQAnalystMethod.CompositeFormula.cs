/*
 * Rewrites a composite formula into a compact notation in a single left-to-right scan of the input
 * string. Culture separators are swapped for caller-supplied characters, square brackets become
 * parentheses, and AND/OR become '&' and '|'. Named component and measurement references become
 * index letters, and composite references become 'V' plus a 1-based index. TQ_Z, TQ_Y and TQ_U
 * calls with a numeric argument become a letter plus that number. The loop index is pushed past
 * each matched token, and any character that starts no token is copied unchanged.
 */
using System;
using QuantFileFormat;
using QuantInterfaces;
using DataVectorInterfaces;
using NorleriaRoot;
using CommandInterfaces;
using EquationParser;
using System.Windows.Forms;
using NorleriaDefines;
using NorleriaUtilities;
using System.Globalization;
using LBReader;


namespace Quant 
{
    public partial class TQAnalystMethod : BaseQuantMethod, IQuantMethodPlugin
    {
		private void CompositeUnConvert(UVQuantParamObject QuantParameters, UInt16 TQDecimal, UInt16 TQList, string NorleriaComposite2, out string TQComposite)
		{
			Int32 compononumber;
			Int32 measnumber;
			Int32 compostnumber;
			Boolean foundcomp;
			String csub;
			Int32 j;
			Int32 compolength;
			Int32 compled;
			Boolean foundmeas;
			String tsub;
			Boolean foundcompost;
			Int32 InSize;
			
			TQComposite = NorleriaComposite2;
			TQComposite = "";
			
			// Both separators come from the current thread culture, so the same input can convert
			// differently under different cultures; only their first characters are compared
			// below.
			String defaultListSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
			String nds = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			char defaultDecimal = nds[0];
			// When the culture uses one character for both separators, the decimal test below
			// would claim it every time, so ';' is taken as the list separator instead.
			if (defaultListSeparator[0] == defaultDecimal)
				defaultListSeparator = ";"; //Hard!
			
			// These counts bound the name searches in the C(, M(, V( and U( branches.
			compononumber = QuantParameters.QuantComponents.NumberComponents;
			measnumber = QuantParameters.QuantMeasurements.NumberMeasurements;
			compostnumber = QuantParameters.QuantComposites.NumberComposites;
			InSize = NorleriaComposite2.Length;				
			// Branches are tried in order and the first match wins; a matched branch advances i so
			// that the loop's own increment lands just past the token.
			for (int i = 0; i < InSize; ++ i)
			{
				UInt16 Carac = (UInt16)NorleriaComposite2[i];
				// Characters are compared as numeric code units, and the caller's TQDecimal and
				// TQList values are emitted as chars.
				if (Carac == (UInt16)defaultDecimal)
				{
					TQComposite = TQComposite + (char)TQDecimal;
				}
				else if (Carac == (UInt16)defaultListSeparator[0])
				{
					TQComposite = TQComposite + (char)TQList;
				}
				else if (Carac == '[')
				{
					TQComposite = TQComposite + '(';
				}
				else if (Carac == ']')
				{
					TQComposite = TQComposite + ')';
				} 
				
				else if ((InSize >= 3) && (i == 0) && (NorleriaComposite2[i] == 'A') && 
				         (NorleriaComposite2[i + 1] == 'N') && (NorleriaComposite2[i + 2] == 'D'))	        
				{ 
					TQComposite = TQComposite + '&';
					i += 2;
				}
				else if ((i + 3 < InSize) && (NorleriaComposite2[i] == ' ') && (NorleriaComposite2[i + 1] == 'A') && 
				         (NorleriaComposite2[i + 2] == 'N') && (NorleriaComposite2[i + 3] == 'D'))	        
				{
					TQComposite = TQComposite + '&';
					i += 3;
				}
				else if ((InSize >= 2) && (i == 0) && (NorleriaComposite2[i] == 'O') && (NorleriaComposite2[i + 1] == 'R'))
				{
					TQComposite = TQComposite + '|';
					i ++;
				}
				else if ((i + 2 < InSize) && (NorleriaComposite2[i] == ' ') && 
				         (NorleriaComposite2[i + 1] == 'O') && (NorleriaComposite2[i + 2] == 'R'))
				{
					TQComposite = TQComposite + '|';
					i += 2;
				}
				else if ((i + 3 < InSize) && (NorleriaComposite2[i] == 'P') && (NorleriaComposite2[i + 1] == 'L') 
				         && (NorleriaComposite2[i + 2] == '(') && (NorleriaComposite2[i + 3] == ')'))
				  {
					TQComposite = TQComposite + "XX";
					i += 3;
				}		
				       
				else if ((i + 1 < InSize) && (NorleriaComposite2[i] == 'C') && (NorleriaComposite2[i + 1] == '('))
				{
					foundcomp = false;
					for (j = 0; j < compononumber; ++ j)
					{
						//Look if C(NAME)
						Boolean found = true;
						csub = "C(\"" + QuantParameters.QuantComponents.ComponentList[j].ComponentName + "\")";
						compolength = csub.Length;
						if (i + compolength <= InSize)
						{
							for (compled = 0; compled < compolength; ++ compled)
							{
								if (NorleriaComposite2[i + compled] != csub[compled])
								{
									found = false;
									break;
								}
							}
						}
						else
							found = false;
						
						if (found == true)
						{
							foundcomp = true;
							//A + integer j and not + j
							TQComposite = TQComposite + (char)('A' + j);
							// One is subtracted because the for loop's ++i steps over the last
							// character of the reference.
							i += csub.Length - 1;
							break;
						}
					}
					
					//Not found a replacing component: keep C
					if (foundcomp == false)
						TQComposite = TQComposite + "C";
				}
				
				else if ((i + 1 < InSize) && (NorleriaComposite2[i] == 'M') && (NorleriaComposite2[i + 1] == '('))
				{
					foundmeas = false;
					for (j = 0; j < measnumber; ++ j)
					{
						//Look if M(NAME)
						Boolean found = true;
						tsub = "M(\"" + QuantParameters.QuantMeasurements.MeasurementList[j].MeasName + "\")";
						compolength = tsub.Length;
						if (i + compolength <= InSize)
						{
							for (compled = 0; compled < compolength; ++ compled)
							{
								if (NorleriaComposite2[i + compled] != tsub[compled])
								{
									found = false;
									break;
								}
							}
						}
						else
							found = false;
						
						if (found == true)
						{
							foundmeas = true;
							TQComposite = TQComposite + (char)('A' + j);
							i += tsub.Length - 1;
							break;
						}
					}
					
					//Not found a replacing measurement: keep M
					if (foundmeas == false)
						TQComposite = TQComposite + "M";
				}
				
				else if ((i + 1 < InSize) && (NorleriaComposite2[i] == 'V') && (NorleriaComposite2[i + 1] == '('))
				{
					foundcompost = false;
					// Composites are numbered from 1, so V("Total") as the second composite
					// becomes "V2".
					for (j = 1; j <= compostnumber; ++ j)
					{
						//Look if V(COMP)
						Boolean found = true;
						
						var compositeSearch = QuantParameters.QuantComposites.CompositeList[j - 1].CompositeName; 
						
						tsub = "V(\"" + compositeSearch + "\")";
						compolength = tsub.Length;
						if (i + compolength <= InSize)
						{
							for (compled = 0; compled < compolength; ++ compled)
							{
								if (NorleriaComposite2[i + compled] != tsub[compled])
								{
									found = false;
									break;
								}
							}
						}
						else
							found = false;
						
						if (found == true)
						{
							foundcompost = true;
							TQComposite = TQComposite + "V";
							TQComposite = TQComposite + j.ToString();
							i += tsub.Length - 1;
							break;
						}
					}
					
					//Not found a replacing composite: keep V
					if (foundcompost == false)
						TQComposite = TQComposite + "V";	
				}
				
				else if ((i + 1 < InSize) && (NorleriaComposite2[i] == 'U') && (NorleriaComposite2[i + 1] == '('))
				{
					foundcomp = false;
					for (j = 0; j < compononumber; ++ j)
					{
						//Look if U(NAME)
						Boolean found = true;
						csub = "U(\"" + QuantParameters.QuantComponents.ComponentList[j].ComponentName + "\")";
						compolength = csub.Length;
						if (i + compolength <= InSize)
						{
							for (compled = 0; compled < compolength; ++ compled)
							{
								if (NorleriaComposite2[i + compled] != csub[compled])
								{
									found = false;
									break;
								}
							}
						}
						else
							found = false;
						
						if (found == true)
						{
							foundcomp = true;
							//A + integer j and not + j
							TQComposite = TQComposite + "ERROR(";
							TQComposite = TQComposite + (char)('A' + j);
							TQComposite = TQComposite + ")";
							i += csub.Length - 1;
							break;
						}
					}
					
					//Not found a replacing component: keep U
					if (foundcomp == false)
						TQComposite = TQComposite + "U";
				}
				else if (((i + 6) < InSize) && (NorleriaComposite2[i] == 'T') && (NorleriaComposite2[i + 1] == 'Q') && (NorleriaComposite2[i + 2] == '_') &&
				    (NorleriaComposite2[i + 3] == 'Z') && (NorleriaComposite2[i + 4] == '(') && 
				    ((NorleriaComposite2[i + 6] == ')') || (((i + 7) < InSize) && (NorleriaComposite2[i + 7] == ')')) || (((i + 8) < InSize) && (NorleriaComposite2[i + 8] == ')')) ))
				{
					Int32 num = 0;
					Int32 skip = 0;
					if (NorleriaComposite2[i + 6] == ')')
					{
						// Subtracting 48, the code of '0', turns an ASCII digit into its value;
						// the characters are not checked to be digits.
						num = NorleriaComposite2[i + 5] - 48;
						skip = 6;
					}
					else if (NorleriaComposite2[i + 7] == ')')
					{
						num = NorleriaComposite2[i + 5] - 48;
						num = 10 * num + (NorleriaComposite2[i + 6] - 48);
						skip = 7;
					}
					else
					{
						num = NorleriaComposite2[i + 5] - 48;
						num = 10 * num + (NorleriaComposite2[i + 6] - 48);
						num = 10 * num + (NorleriaComposite2[i + 7] - 48);
						skip = 8;
					}	
					TQComposite = TQComposite + "Z" + num.ToString();					
					i += skip;
				}
				else if (((i + 6) < InSize) && (NorleriaComposite2[i] == 'T') && (NorleriaComposite2[i + 1] == 'Q') && (NorleriaComposite2[i + 2] == '_') &&
				    (NorleriaComposite2[i + 3] == 'Y') && (NorleriaComposite2[i + 4] == '(') && 
				    ((NorleriaComposite2[i + 6] == ')') || (((i + 7) < InSize) && (NorleriaComposite2[i + 7] == ')')) || (((i + 8) < InSize) && (NorleriaComposite2[i + 8] == ')')) ))
				{
					Int32 num = 0;
					Int32 skip = 0;
					if (NorleriaComposite2[i + 6] == ')')
					{
						num = NorleriaComposite2[i + 5] - 48;
						skip = 6;
					}
					else if (NorleriaComposite2[i + 7] == ')')
					{
						num = NorleriaComposite2[i + 5] - 48;
						num = 10 * num + (NorleriaComposite2[i + 6] - 48);
						skip = 7;
					}
					else
					{
						num = NorleriaComposite2[i + 5] - 48;
						num = 10 * num + (NorleriaComposite2[i + 6] - 48);
						num = 10 * num + (NorleriaComposite2[i + 7] - 48);
						skip = 8;
					}	
					TQComposite = TQComposite + "Y" + num.ToString();					
					i += skip;
				}
				
				else if (((i + 6) < InSize) && (NorleriaComposite2[i] == 'T') && (NorleriaComposite2[i + 1] == 'Q') && (NorleriaComposite2[i + 2] == '_') &&
				    (NorleriaComposite2[i + 3] == 'U') && (NorleriaComposite2[i + 4] == '(') && 
				    ((NorleriaComposite2[i + 6] == ')') || (((i + 7) < InSize) && (NorleriaComposite2[i + 7] == ')')) || (((i + 8) < InSize) && (NorleriaComposite2[i + 8] == ')')) ))
				{
					Int32 num = 0;
					Int32 skip = 0;
					if (NorleriaComposite2[i + 6] == ')')
					{
						num = NorleriaComposite2[i + 5] - 48;
						skip = 6;
					}
					else if (NorleriaComposite2[i + 7] == ')')
					{
						num = NorleriaComposite2[i + 5] - 48;
						num = 10 * num + (NorleriaComposite2[i + 6] - 48);
						skip = 7;
					}
					else
					{
						num = NorleriaComposite2[i + 5] - 48;
						num = 10 * num + (NorleriaComposite2[i + 6] - 48);
						num = 10 * num + (NorleriaComposite2[i + 7] - 48);
						skip = 8;
					}	
					TQComposite = TQComposite + "U" + num.ToString();					
					i += skip;
				}
				
				else
					TQComposite = TQComposite + (char)(Carac);
			}
		}
    }
}
