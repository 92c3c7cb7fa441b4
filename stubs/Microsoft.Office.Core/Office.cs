// Stand-in for Microsoft.Office.Core (the Office host program's shared types): the enums this project uses with Word.
namespace Microsoft.Office.Core
{
    public enum MsoVerticalAnchor { msoAnchorTop, msoAnchorMiddle, msoAnchorBottom }

    public enum MsoTextOrientation { msoTextOrientationVerticalFarEast }
}
