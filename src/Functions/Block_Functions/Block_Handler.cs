using Autodesk.AutoCAD.DatabaseServices;

namespace Block_Functions
{
    public static class Block_Handler
    {
        // The block name of a block reference; effective gives a dynamic block's own name. Null for anything else.
        public static string GetBlockName(ObjectId id, bool effective)
        {
            if (id.ObjectClass.DxfName != "INSERT")
                return null;
            using (Transaction trans = id.Database.TransactionManager.StartTransaction())
            {
                BlockReference br = trans.GetObject(id, OpenMode.ForRead) as BlockReference;
                ObjectId bid = effective ? br.DynamicBlockTableRecord : br.BlockTableRecord;
                BlockTableRecord btr = trans.GetObject(bid, OpenMode.ForRead) as BlockTableRecord;
                trans.Commit();
                return btr.Name;
            }
        }
    }
}
