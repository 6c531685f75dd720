/*
 * Holds the selection state for a rolodex view. RolodexReference names a contact by index, name
 * and selected row, with an optional department, and RolodexContextMenuReferences bundles those
 * references with the edit and department flags for a context menu.
 */
namespace WELRITRO.BL.Data
{
    public class RolodexReference
    {

        public int masterIdx { get; set; }
        public string name { get; set; }
        public int selectedRowNum { get; set; }

        public int deptIdx { get; set; }
        public string deptName { get; set; }

        
        /// <summary>
        /// -1 marks an index or row as unset, and the names start empty. Both public constructors
        /// chain here.
        /// </summary>
        private RolodexReference()
        {
            this.masterIdx = -1;
            this.deptIdx = -1;
            this.selectedRowNum = -1;
            this.name = "";
            this.deptName = "";
        }

        public RolodexReference(int masterIdx, string name, int selectedRowNum) : this()
        {
            this.masterIdx = masterIdx;
            this.name = name;
            this.selectedRowNum = selectedRowNum;
        }

        public RolodexReference(int masterIdx, string name, int selectedRowNum, int deptIdx, string deptName) : this(masterIdx, name, selectedRowNum)
        {
            this.deptIdx = deptIdx;
            this.deptName = deptName;
        }

        public override string ToString()
        {
            // The department part is added only when deptIdx is set, so (3, "Station A", 0, 7,
            // "Engine") prints "3: Station A / 7: Engine", and a contact without a department
            // prints "3: Station A".
            string retVal = this.masterIdx.ToString() + ": " + name;
            if (deptIdx > -1)
            {
                retVal += " / " + deptIdx.ToString() + ": " + deptName;
            }

            return retVal;
        }
    }

    public class RolodexContextMenuReferences
    {
        public bool hasConfiguredDataRow { get; set; }
        public bool allowEdits { get; private set; }

        public bool isDepartment { get; private set; }

        public RolodexReference tsmiEditTag { get; private set; }
        public RolodexReference tsmiDeleteTag { get; private set; }
        public RolodexReference tsmiAddDeptTag { get; private set; }

        public string departmentName { get; private set; }
        public string contactName { get; private set; }

        /// <summary>
        /// Every value is fixed at construction except hasConfiguredDataRow, which starts false and
        /// can be set later.
        /// </summary>
        public RolodexContextMenuReferences(bool allowEdits, bool isDepartment, string contactName, string departmentName, RolodexReference tsmiEditTag, RolodexReference tsmiDeleteTag, RolodexReference tsmiAddDeptTag)
        {
            this.departmentName = departmentName;
            this.contactName = contactName;
            this.allowEdits = allowEdits;
            this.isDepartment = isDepartment;
            this.tsmiEditTag = tsmiEditTag;
            this.tsmiDeleteTag = tsmiDeleteTag;
            this.tsmiAddDeptTag = tsmiAddDeptTag;
            this.hasConfiguredDataRow = false;
        }
    }
}
