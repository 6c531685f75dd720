/*
 * Declares what a report object offers callers: its DataTable and print guide, date range with
 * text, optional department, form and boolean filter settings, and operations to load, print,
 * export and edit filters.
 */
namespace WELRITRO.BL.Data.Reports
{
    public interface IReportGenerator
    {
        DataTablePrintGuide printGuide { get; }
        System.Data.DataTable reportDataTable { get; }
        System.DateTime startDate { get; }
        System.DateTime endDate { get; }
        string dateInfo { get; }
        string filterInfo { get; }
        int fdNum { get; set; }
        bool allowsDateRange { get; }
        string friendlyFormName { get; }
        bool allowsChooseDept { get; }
        bool allowsFormFilters { get; }
        string formFilterName { get; }
        string selectedFormFilter { get; set; }
        bool hasBoolFilter { get; }
        string boolFilterName { get; }
        bool boolFilterChecked { get; set; }

        bool BuildPrintGuide();
        void ExportToExcel();
        void Print();
        void SetDateInfo(System.DateTime start, System.DateTime end);
        void LoadData();
        void EditFilters();
        /// <summary>
        /// Every class already inherits ToString from object, so this redeclaration adds no duty to
        /// implementers.
        /// </summary>
        string ToString();
    }
}
