// 替身：Excel COM 互操作程序集 Microsoft.Office.Interop.Excel 中的枚举 XlHAlign、XlSaveAsAccessMode、
// XlSaveConflictResolution；只含 NetTest.NetTestUpdateExcelTable_COM 用到的值（数值与 Excel 相同）。
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// 水平对齐方式
    /// </summary>
    public enum XlHAlign
    {
        xlHAlignCenter = -4108
    }

    /// <summary>
    /// 另存为时的访问方式
    /// </summary>
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    /// <summary>
    /// 另存为时的冲突处理方式
    /// </summary>
    public enum XlSaveConflictResolution
    {
        xlLocalSessionChanges = 2
    }
}
