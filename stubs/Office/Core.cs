// Stand-in for Microsoft.Office.Core, the enums that Office's shared library gives Excel and Word:
// only the values that Zalmetia.Blueprint.Office passes, and the false that the Excel stand-in reads them against.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1
    }
}
