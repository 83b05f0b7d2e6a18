using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using RobsonDefines;
using ParamObj;
using System.Collections.ObjectModel;
using QuantInterfaces;

namespace Quant
{
    /// <summary>
    /// Container class that is used by quantitation for reporting results to a variety of result output classes.
    /// This structure is particularly conducive for export/documentation writer classes.
    /// </summary>
    [RobsonDefines.RobsonPlugin]
    public class QuantResults : ParamObject, QuantInterfaces.IQuantResultsInterface, RobsonDefines.ISpectrumResults
    {
        /// <summary>
        /// The method strings start empty rather than null, so an instance made with the empty
        /// constructor can still have its title, file name and description read as empty text.
        /// </summary>
        [PersistOnly]
        private string m_MethodFilename = "";
        [PersistOnly]
        private string m_MethodTitle = "";
        [PersistOnly]
        private string m_MethodDescription = "";
        /// <summary>
        /// This holds only top-level groups. Groups nested with AddNewGroupToGroup are stored
        /// inside their parent's QuantElements, so GetResultGroup, FindResultByName and
        /// NumberOfResults do not see them.
        /// </summary>
        [PersistOnly]
        private List<QuantResultGroup> m_QuantGroups = new List<QuantResultGroup>();

        /// <summary>
        /// An empty constructor.
        /// This is used whenever a new container is needed.
        /// </summary>
        public QuantResults()
        {
        }

        /// <summary>
        /// A short constructor requiring the quantitation method file name, method title, and method description
        /// to be included in this new results container.
        /// </summary>
        public QuantResults(string MethodFilename, string MethodTitle, string MethodDescription)
        {
            m_MethodFilename = MethodFilename;
            m_MethodTitle = MethodTitle;
            m_MethodDescription = MethodDescription;
        }

        /// <summary>
        /// Method used to create a new results group.
        /// Client is returned an interface that contains the new empty group, which then
        /// can be filled with new results for a particular category type.
        /// 
        /// The input parameters determine what type of results group is being created.
        /// If the result type already exists, no new group is added. Instead, the 
        /// method simply returns the existing group for use.
        /// </summary>
        /// <param name="ResultType"> The type of group (ex. COMPONENTS may be a result group type).</param>
        /// <param name="Title">The title describing the purpose of the group.</param>
        /// <returns></returns>
        public IReportable AddNewGroup(string ResultType, string Title)
        {
            // Lookup by ResultType makes the group name act as a key at the top level. A second
            // call with the same name returns the first group, and the Title passed on that call
            // is ignored.
            QuantResultGroup resultDivision = GetResultGroup(ResultType) as QuantResultGroup;
            if (resultDivision == null)
            {
                // Construction cannot yield null, so the following check always passes. Every new
                // group is appended, which keeps m_QuantGroups in creation order for writers that
                // walk SubComponents.
                resultDivision = new QuantResultGroup(ResultType, Title);

                // If new object was created, add to SubComponents list
                if (resultDivision != null)
                {
                    m_QuantGroups.Add(resultDivision);
                }
            }

            return resultDivision;

        }

        /// <summary>
        /// Method used to create a new results group that is marked as a table.
        /// Client is returned an interface that contains the new empty group, which then
        /// can be filled with new results for a particular category type.
        /// 
        /// The input parameters determine what type of results group is being created.
        /// If the result type already exists, no new group is added. Instead, the 
        /// method simply returns the existing group for use.
        /// </summary>
        /// <param name="GroupName"> The type of group (ex. COMPONENTS may be a result group type).</param>
        /// <param name="Title">The title describing the purpose of the group.</param>
        /// <returns></returns>
        public IReportable AddNewTableGroup(string GroupName, string Title)
        {
            // If a plain group with this name already exists, it is returned as it stands and
            // IsTable stays false. Table status is set only when the group is first created here.
            QuantResultGroup resultDivision = GetResultGroup(GroupName) as QuantResultGroup;
            if (resultDivision == null)
            {
                resultDivision = new QuantResultGroup(GroupName, Title);

                // If new object was created, add to SubComponents list
                if (resultDivision != null)
                {
                    // The table flag has to be set before the group is handed back, because
                    // callers receive only the IReportable interface and cannot reach IsTable
                    // through it.
                    resultDivision.IsTable = true;
                    m_QuantGroups.Add(resultDivision);
                }
            }

            return resultDivision;

        }


        /// <summary>
        /// Add a new results group to a previously created group.
        /// This allows for further subdivision of the results into a viewing tree.
        /// </summary>
        /// <param name="existingGroup"></param>
        /// <param name="GroupName"></param>
        /// <param name="Title"></param>
        /// <returns></returns>
        public IReportable AddNewGroupToGroup(IReportable existingGroup, string GroupName, string Title)
        {
            // A parent that is not a QuantResultGroup, or is null, makes this method return null
            // and discard the new group. Callers must check the result before adding items to it.
            QuantResultGroup parentGroup = existingGroup as QuantResultGroup;

            // No duplicate check is made under the parent. Calling twice with the same GroupName
            // adds two sibling groups.
            QuantResultGroup resultDivision = new QuantResultGroup(GroupName, Title);

            // If new object was created, add to SubComponents list
            if ((parentGroup != null) && (resultDivision != null))
            {
                // The subgroup sits in the same list as result items. Any code that walks
                // QuantElements must expect both QuantResultElement and QuantResultGroup entries.
                parentGroup.QuantElements.Add(resultDivision);

                return resultDivision;
            }

            return null;

        }

        /// <summary>
        /// Add a new result item to an existing and empty output group.
        /// </summary>
        /// <param name="existingGroup">Empty result group previously created.</param>
        /// <param name="ItemID">ID name of the result item.</param>
        /// <param name="ItemTitle">Verbose title of the result item.</param>
        /// <param name="Value">The basic result value.</param>
        /// <exception cref="NotSupportedException">double, float, int, long, bool, or string only</exception>
        public void AddItemToGroup(IReportable existingGroup, string ItemID, string ItemTitle, string ConfigDesc, object Value, int NumDigits)
        {
            //We only support throwing double, float, int, long, bool, or string types only.
            if (((Value is double) || (Value is float) || (Value is int) || (Value is long) || (Value is bool) || (Value is string)))
            {

                // An unsupported value type throws before the group is looked at. A supported
                // value with a missing or foreign group is dropped without any error.
                QuantResultGroup parentGroup = existingGroup as QuantResultGroup;

                if (parentGroup != null)
                {
                    parentGroup.AddItem(ItemID, ItemTitle, ConfigDesc, Value, NumDigits);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Add a new result item to an existing and empty output group.
        /// </summary>
        /// <param name="GroupName">Name of the result group previously created.</param>
        /// <param name="ItemID">ID name of the result item.</param>
        /// <param name="ItemTitle">Verbose title of the result item.</param>
        /// <param name="Value">The basic result value.</param>
        /// <exception cref="NotSupportedException">double, float, int, long, bool, or string only</exception>
        public void AddItemToGroup(string GroupName, string ItemID, string ItemTitle, string ConfigDesc, object Value, int NumDigits)
        {
            //We only support throwing double, float, int, long, bool, or string types only.
            if (((Value is double) || (Value is float) || (Value is int) || (Value is long) || (Value is bool) || (Value is string)))
            {

                // The lookup is by exact, case-sensitive name and covers top-level groups only, so
                // items cannot reach nested groups through this overload.
                QuantResultGroup parentGroup = GetResultGroup(GroupName) as QuantResultGroup;

                if (parentGroup != null)
                {
                    parentGroup.AddItem(ItemID, ItemTitle, ConfigDesc, Value, NumDigits);
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Find an existing result group by its name.
        /// </summary>
        /// <param name="GroupName"></param>
        /// <returns></returns>
        public IReportable GetResultGroup(String GroupName)
        {
            // Returns the first group whose ResultType equals GroupName with ordinal,
            // case-sensitive comparison, or null when none match. A null GroupName matches
            // nothing.
            QuantResultGroup existingGroup = null;

            //find the matching existing group.
            foreach (QuantResultGroup group in m_QuantGroups)
            {
                if (group.ResultType.Equals(GroupName))
                {
                    existingGroup = group;
                    break;
                }
            }

            return existingGroup;
        }

        /// <summary>
        /// method title
        /// </summary>
        [AccessOnly]
        public string MethodTitle
        {
            get { return m_MethodTitle; }
            set { m_MethodTitle = value; }
        }

        /// <summary>
        /// method Filename
        /// </summary>
        [AccessOnly]
        public string MethodFilename
        {
            get { return m_MethodFilename; }
            set { m_MethodFilename = value; }
        }

        /// <summary>
        /// method description
        /// </summary>
        [AccessOnly]
        public string MethodDescription
        {
            get { return m_MethodDescription; }
            set { m_MethodDescription = value; }
        }

        /// <summary>
        /// Number of results
        /// </summary>
        [AccessOnly]
        public int NumberOfResults
        {
            get
            {
                // This counts top-level groups, not result items.
                return m_QuantGroups.Count;
            }
        }

        /// <summary>
        /// Enumerate function to access all the QuantResultItem's in the container as they're stored in the 
        /// IReportable hierarchy.
        /// All the result items from all the result groups are present here.
        /// </summary>
        /// <returns>An enumerated list of QuantResultItems.</returns>
        public IEnumerable EnumerateResultHeaders()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Enumerate function to access all the QuantResultItem's in the container but organized
        /// according to their SectionType.
        /// </summary>
        /// <returns>An enumerated list of the IResultsByType Objects.</returns>
        public IEnumerable EnumerateResultsByType()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Enumerate function to access the groups of QuantResultItem's in the container organized
        /// according to their SectionType.
        /// </summary>
        /// <returns>An enumerated list of the IResultsByItem objects.</returns>
        public IEnumerable EnumerateResultsByItem()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Method to allow a user to specifically look at a group of results based on the 
        /// string <paramref name="ResultType"/>.
        /// </summary>
        /// <param name="ResultType">The name of the results group ('COMPONENT' or 'COMPOSITE')</param>
        /// <returns></returns>
        public IResultsByType GetResultsByType(string ResultType)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Find a quantitation result based on its common name.
        /// </summary>
        /// <param name="GroupName">The name of the group to search.</param>
        /// <param name="ResultName">The common name of the result to find.</param>
        /// <returns>A reference to the result container if found.  NULL otherwise.</returns>
        public IReportable FindResultByName(string GroupName, string ResultName)
        {
            // For Quant Results we have to have special code that will search through all the results groups
            // to find the result we are looking for
            if (m_QuantGroups.Count > 0)
            {
                foreach (QuantResultGroup rGroup in m_QuantGroups)
                {
                    // This group match ignores case, unlike GetResultGroup. The item match below
                    // is case-sensitive.
                    if (rGroup.ResultType.Equals(GroupName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only direct children that are QuantResultElement are compared. A subgroup
                        // added with AddNewGroupToGroup here is skipped.
                        foreach (object child in rGroup.SubComponents)
                        {
                            QuantResultElement element = child as QuantResultElement;
                            // The item's ResultType (its ItemID) is what is compared, not its
                            // display Title. The first match is returned, and other groups with a
                            // name that differs only in case are still searched.
                            if ((element != null) && element.GetReportParamName(0).Equals(ResultName))
                            {
                                return element;
                            }
                        }
                    }
                }
            }
            return null;
        }

        #region IReportable Members
        /// <summary>
        /// This container reports no parameters of its own; its information is
        /// reported through its sub components.
        /// </summary>
        /// <returns>No official reporting.</returns>
        public override int GetReportParamCount()
        {
            return 0;
        }

        public override int GetReportParamIndex(string name)
        {
            return 0; ;
        }

        public override string GetReportParamDescription(int index)
        {
            return "";
        }

        public override string GetReportParamName(int index)
        {
            return "";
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
                // Each read builds a fresh snapshot, so callers cannot change m_QuantGroups
                // through it. Groups added later do not show up in earlier snapshots.
                List<IReportable> Reports = new List<IReportable>();

                // copy the list of reports
                foreach (QuantResultGroup rg in m_QuantGroups)
                {
                    Reports.Add(rg);
                }

                return new ReadOnlyCollection<IReportable>(Reports);
            }
        }

        #endregion

    }

}
