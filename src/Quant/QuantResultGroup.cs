using System;
using System.Collections.Generic;
using RobsonDefines;
using ParamObj;
using System.Collections.ObjectModel;

namespace Quant
{
    /// <summary>
    /// A container class for quantitation results pertaining to a related set of items.
    /// For example, a group called "COMPONENTS" might contain results for a number of
    /// components that were quantitated during the method.
    /// Each result value is then abstracted out into a QuantResultItem class and
    /// aggregate up under this group.
    /// </summary>
    public class QuantResultGroup : ParamObject
    {
        [PersistOnly]
        private bool m_IsTable;
        [PersistOnly]
        private string m_Title = "";
        /// <summary>
        /// ResultType is the group's name, and lookups in QuantResults match on it.
        /// </summary>
        [PersistOnly]
        private string m_ResultType = "";
        [PersistOnly]
        private List<IReportable> m_QuantElements = new List<IReportable>();

        /// <summary>
        /// An empty constructor. This is used whenever a new empty element container is needed.
        /// </summary>
        public QuantResultGroup()
        {
        }

        /// <summary>
        /// Title constructor. This group creates an empty results page with the proper title,
        /// which then can be filled with quantitation results.
        /// </summary>
        /// <param name="GroupName">Name of the results page.</param>
        /// <param name="Title">Title of the results page.</param>
        public QuantResultGroup(string GroupName, string Title)
        {
            m_ResultType = GroupName;
            m_Title = Title;
        }

        /// <summary>
        /// The name of this result page/division/container.
        /// </summary>
        [AccessOnly]
        public string ResultType
        {
            get { return m_ResultType; }
        }

        /// <summary>
        /// The verbose title of this result page/division/container.
        /// </summary>
        [AccessOnly]
        public string Title
        {
            get { return m_Title; }
        }

        /// <summary>
        /// This is the list of result items contained in the result division/page
        /// that were captured by Quantitation and are ready to be output in a report.
        /// </summary>
        [AccessOnly]
        public List<IReportable> QuantElements
        {
            get { return m_QuantElements; }
        }

        /// <summary>
        /// True only for groups created through AddNewTableGroup, or when set here directly.
        /// Writers can use it to lay the group out as a table.
        /// </summary>
        [AccessOnly]
        public bool IsTable
        {
            get { return m_IsTable; }
            set { m_IsTable = value; }
        }

        /// <summary>
        /// Add a new calibration item result, replacing an existing one with the same ID.
        /// </summary>
        /// <param name="ItemID">ID name of the result item.</param>
        /// <param name="Title">Title of the result item.</param>
        /// <param name="ConfigureDesc">Configure description of the result item.</param>
        /// <param name="Value">The result value.</param>
        /// <param name="NumDigits">Number of digits to report.</param>
        public Boolean AddItem(string ItemID, string Title, string ConfigureDesc, Object Value, int NumDigits)
        {
            Boolean success = false;
            QuantResultElement element = null;
            int existingPos = -1;

            // Before allowing the insert, make sure that this value does NOT already exist
            int listsize = m_QuantElements.Count;
            // Only QuantResultElement entries are checked, so a nested group with the same name
            // never counts as a duplicate. The first match wins.
            for (int k = 0; k < listsize; k++)
            {
                QuantResultElement element1 = m_QuantElements[k] as QuantResultElement;
                if ((element1 != null) && (element1.ResultType.Equals(ItemID)))
                {
                    existingPos = k;
                    break;
                }
            }

            // The new element is always created, so the method always returns true.
            element = new QuantResultElement(ItemID, Title, ConfigureDesc, Value, NumDigits);
            if (element != null)
            {
                success = true;

                if (existingPos < 0)
                {
                    // Values don't already exist, just insert this
                    m_QuantElements.Add(element);
                }
                else
                {
                    // Values already exist, remove it then insert
                    m_QuantElements.RemoveAt(existingPos);
                    // Replacing in place at the same index keeps the report order. A second
                    // AddItem with the same ID updates the value without moving it to the end.
                    m_QuantElements.Insert(existingPos, element);
                }
            }

            return success;
        }

        #region IReportable Members


        public override int GetReportParamCount()
        {
            return 0;
        }

        public override int GetReportParamIndex(string name)
        {

            return 0;
        }

        public override string GetReportParamDescription(int index)
        {
            // A group reports itself only through name and description. Its parameter count is 0,
            // so values come from SubComponents.
            return m_Title;
        }

        public override string GetReportParamName(int index)
        {
            return m_ResultType;
        }

        public override object GetReportParamValue(int index)
        {
            return null;
        }

        public override System.Type GetReportParamType(int index)
        {
            return null;
        }

        public override int GetReportParamFormat(int index)
        {
            return 0;
        }

        public override Type GetSpecialReportParamType(int index)
        {
            double dummy = 0.0;
            return dummy.GetType();
        }

        public override System.Collections.ObjectModel.ReadOnlyCollection<RobsonDefines.IReportable> SubComponents
        {
            get
            {
                // Each read returns a read-only snapshot. Changes to membership must go through
                // QuantElements or AddItem.
                List<IReportable> Reports = new List<IReportable>();

                // copy the list of reports
                foreach (IReportable r in m_QuantElements)
                {
                    Reports.Add(r);
                }

                return new ReadOnlyCollection<IReportable>(Reports);
            }
        }

        #endregion
    }

}
