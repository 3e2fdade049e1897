// Stand-in for Microsoft.Office.Core, the enums that Office's shared library gives Excel and Word:
// only the values that Zalmetia.Blueprint.Office passes.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoCTrue = 1
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1
    }
}
