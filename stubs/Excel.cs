// Stand-in for Microsoft.Office.Interop.Excel, which no package registry serves: only the four types
// that Fexpimp's fields name, empty, since the program never calls them.
namespace Microsoft.Office.Interop.Excel
{
    public interface Application { }
    public interface Workbook { }
    public interface Sheets { }
    public interface Worksheet { }
}
