// Stand-in for Excel's interop assemblies (Excel is a host program, not available here):
// workbooks are read through ExcelDataReader. Only the enums and members that
// 002_Extraction's ExcelFile names are declared, with Excel's numeric values.

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }

    public enum MsoShapeType
    {
        msoShapeTypeMixed = -2,
        msoPicture = 13,
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
    }

    public enum XlFixedFormatType
    {
        xlTypePDF = 0,
    }

    public enum XlFixedFormatQuality
    {
        xlQualityStandard = 0,
    }

    public enum XlPictureAppearance
    {
        xlScreen = 1,
    }

    public enum XlCopyPictureFormat
    {
        xlBitmap = 2,
    }

    public enum XlFindLookIn
    {
        xlValues = -4163,
    }

    public enum XlLookAt
    {
        xlPart = 2,
    }

    public enum XlSearchOrder
    {
        xlByRows = 1,
    }

    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2,
    }
}
