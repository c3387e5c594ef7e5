/*
 * Returns the name of the layer as the drawing's layer table stores it, first adding a layer with
 * only its name set when none of that name exists.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Layer_Functions
{
    public static class Layer_Handler
    {
        // The name of the layer, added to the layer table when the drawing lacks it.
        public static string GetLayer(Database db, string name)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable table = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (!table.Has(name))
                {
                    LayerTableRecord layer = new LayerTableRecord();
                    layer.Name = name;
                    table.UpgradeOpen();
                    table.Add(layer);
                    trans.AddNewlyCreatedDBObject(layer, true);
                }
                // Reading the name from the record gives the stored spelling: the shown layer
                // table ignores case, so walls gives Walls.
                LayerTableRecord record = trans.GetObject(table[name], OpenMode.ForRead) as LayerTableRecord;
                trans.Commit();
                return record.Name;
            }
        }
    }
}
