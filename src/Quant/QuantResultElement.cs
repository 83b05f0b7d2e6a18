using System;
using RobsonDefines;
using ParamObj;

namespace Quant
{
    /// <summary>
    /// A container class for a single element of quantitation results.
    /// Quantitation results are stored in this class and externalized using
    /// the IReportable paradigm.  It is not known to which data external modules
    /// are interested in hence the storage in the object.
    /// </summary>
    public class QuantResultElement : ParamObject
    {
        /// <summary>
        /// The value can be a double, float, int, long, bool or string when added through
        /// QuantResults.AddItemToGroup. Message strings are stored here in place of numbers.
        /// </summary>
        [PersistOnly]
        private object m_Value;
        /// <summary>
        /// This is the number of decimal digits reported through GetReportParamFormat. It is 0 for
        /// message strings.
        /// </summary>
        [PersistOnly]
        private int m_NumDigits;
        [PersistOnly]
        private string m_Title = "";
        [PersistOnly]
        private string m_ResultType = "";
        [PersistOnly]
        private string m_ConfigureDescription = "";
       
        /// <summary>
        /// Empty constructor used when a new results item is needed.
        /// </summary>
        public QuantResultElement()
        {
        }

        /// <summary>
        /// Contruct a result item of a particular type, title, and value.
        /// </summary>
        /// <param name="ElementID">The type of result item (ex. RESPONSEFACTOR is a result item).</param> 
        /// <param name="Title">The title of the result item</param>
        /// <param name="Value">The result itself as an object.</param>
        public QuantResultElement(string ElementID, string Title, string ConfigureDesc, Object Value, int NumDigits)
        {
            m_ResultType = ElementID;
            m_Title = Title;
            m_ConfigureDescription = ConfigureDesc;
            m_Value = Value;
            m_NumDigits = NumDigits;
        }

        /// <summary>
        /// The result value encapsulated by the object.
        /// </summary>
        /// <value>The result value encapsulated by the object.</value>
        [AccessOnly]
        public object Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// The result type of the result element.  (For example = RESPONSEFACTOR)
        /// </summary>
        /// <value>The result type of the result element.</value>
        [AccessOnly]
        public string ResultType
        {
            get { return m_ResultType; }
        }

        /// <summary>
        /// The appropriate title or display name for the result element.
        /// </summary>
        /// <value>The appropriate title or display name for the result element.</value>
        [AccessOnly]
        public string Title
        {
            get { return m_Title; }
        }

        /// <summary>
        /// The configure description to use for the result if different than the result name
        /// </summary>
        [AccessOnly]
        public string ConfigureDescription
        {
            get { return m_ConfigureDescription; }
        }

        #region IReportable
        /// <summary>
        /// An element exposes exactly one parameter, so the index arguments below are ignored.
        /// </summary>
        public override int GetReportParamCount()
        {
            return 1;
        }

        public override int GetReportParamIndex(string name)
        {
            return 0;
        }

        public override string GetReportParamDescription(int index)
        {
            return m_Title;
        }
        public override string GetReportParamConfigDescription(int index)
        {
            // Falls back to the ItemID when no configure description was given, for example ""
            // gives the ResultType. A null description would throw here.
            if (m_ConfigureDescription.Length == 0)
            {
                return m_ResultType;
            }
            else
            {
                return m_ConfigureDescription;
            }
        }

        public override string GetReportParamName(int index)
        {
            return m_ResultType;
        }

        public override object GetReportParamValue(int index)
        {
            return m_Value;
        }

        public override System.Type GetReportParamType(int index)
        {
            // Throws NullReferenceException when the element was built with a null value or with
            // the empty constructor.
            return m_Value.GetType();
        }

        public override int GetReportParamFormat(int index)
        {
            return m_NumDigits;
        }

        public override Type GetSpecialReportParamType(int index)
        {
            double dummy = 0.0;
            return dummy.GetType();
        }
        #endregion

    }

}
