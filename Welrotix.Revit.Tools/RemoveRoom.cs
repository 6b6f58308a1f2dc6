/*
 * Lets the user pick several rooms in the active document, limited by RoomSelectionFilter. Each
 * picked room is then deleted inside the transaction that Revit opens automatically for this
 * command.
 */
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace Welrotix.Revit.Tools
{
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Automatic)]
    public class RemoveRoom : IExternalCommand
    {
        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;

            RoomSelectionFilter filter = new RoomSelectionFilter();

            // Returns once the user finishes the multi-pick. The prompt is passed as the status
            // text shown while picking.
            IList<Reference> references = uidoc.Selection.PickObjects(
                ObjectType.Element, filter, "Sélectionnez les pièces à supprimer");

            foreach (Reference reference in references)
            {
                uidoc.Document.Delete(reference.ElementId);
            }

            return Result.Succeeded;
        }
    }
}
