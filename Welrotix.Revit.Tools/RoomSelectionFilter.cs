/*
 * Restricts interactive picking to elements of the Rooms category and refuses every sub-element
 * reference, such as a face or edge.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace Welrotix.Revit.Tools
{
    public class RoomSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            // Elements with no category are rejected before their category Id is read.
            if (null == elem.Category)
            {
                return false;
            }

            return BuiltInCategory.OST_Rooms == (BuiltInCategory)elem.Category.Id.IntegerValue;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
