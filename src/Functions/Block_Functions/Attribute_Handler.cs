/*
 * Puts the attribute definitions of one block definition whose tag matches, ignoring case, onto a
 * layer. When the drawing lacks the layer, Layer_Handler.GetLayer creates it first.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Layer_Functions;

namespace Block_Functions
{
    public static class Attribute_Handler
    {
        // Moves the block definition's attribute definitions tagged so (ignoring case) to the layer.
        public static void ChangeAttributeLayer(ObjectId block, string tag, string layer)
        {
            Database db = block.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(block, OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in btr)
                {
                    AttributeDefinition att = trans.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                    // The as-cast gives null for lines, references and other entities, so only
                    // attribute definitions reach the tag test; a tag of NUMBER matches number.
                    if (att is null || string.Compare(att.Tag, tag, true) != 0)
                        continue;
                    att.UpgradeOpen();
                    att.Layer = Layer_Handler.GetLayer(db, layer);
                }
                trans.Commit();
            }
        }
    }
}
