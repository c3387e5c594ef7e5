// Does AutoCAD's part for LAYSCRIPT: opens two drawings built in code, runs the command as AutoCAD
// does when a user types it (the script file's path is typed at the prompt), then prints each drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Layer_Script;

namespace LayScript
{
    public static class Program
    {
        public static void Main()
        {
            OpenDrawing();
            // In the shown DocumentCollection each Add makes the new drawing active, so the second
            // drawing gets the file prompt and is the one processed when
            // ExecuteOnlyOnCurrentDocument is set.
            OpenDrawing();
            new Commands().CmdLayerScript();
            Console.WriteLine();
            // Prints every open drawing, in the order they were added, after the command has
            // finished with them.
            foreach (Document d in Application.DocumentManager)
                Print(d);
        }

        // Layers (one locked, one off and frozen), lines on them in model space and in the block Title
        // (which also holds the attribute definition NUMBER), the block Frame with the block Bolt nested
        // in it, and a reference to the anonymous copy *U1 of the dynamic block Door.
        public static Document OpenDrawing()
        {
            Document d = Application.DocumentManager.Add("acad.dwt");
            Database db = d.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Model space gets one line on each of these nine layers and the block Title one
                // on each of the first six (Temp to Text), so Locked, Hidden and Notes carry lines
                // only in model space.
                string[] names = { "Temp", "Draft", "Old", "Walls", "Pipes", "Text", "Locked", "Hidden", "Notes" };
                LayerTable layers = trans.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable;
                foreach (string name in names)
                {
                    // Only Locked is locked and only Hidden is off and frozen; the rest keep the
                    // defaults, and layer 0 already exists in a new drawing.
                    LayerTableRecord layer = new LayerTableRecord { Name = name, IsLocked = name == "Locked" };
                    layer.IsOff = layer.IsFrozen = name == "Hidden";
                    layers.Add(layer);
                    trans.AddNewlyCreatedDBObject(layer, true);
                }
                BlockTable blocks = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                Point3d origin = new Point3d(0, 0, 0);
                // Each block record is added before a reference to it is built, since the
                // reference takes the record's id: Bolt goes before Frame, which nests it, and
                // Door before the *U1 reference.
                ObjectId title = AddBlock(trans, blocks, "Title", Lines(names.Take(6)).Append(new AttributeDefinition { Tag = "NUMBER" }));
                ObjectId bolt = AddBlock(trans, blocks, "Bolt", Lines(new[] { "0" }));
                ObjectId frame = AddBlock(trans, blocks, "Frame", Lines(new[] { "0" }).Append(new BlockReference(origin, bolt)));
                ObjectId door = AddBlock(trans, blocks, "Door", Lines(new[] { "0" }));
                // *U1 plays the anonymous copy: the model-space reference points at it, but its
                // DynamicBlockTableRecord is Door, so the effective block name is Door while Print
                // shows *U1.
                ObjectId copy = AddBlock(trans, blocks, "*U1", Lines(new[] { "0" }));
                Append(trans, trans.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord,
                    Lines(names).Concat(new Entity[] { new BlockReference(origin, title), new BlockReference(origin, frame),
                        new BlockReference(origin, copy) { DynamicBlockTableRecord = door } }));
                trans.Commit();
            }
            return d;
        }

        /// <summary>
        /// The Select is lazy, so each enumeration builds fresh Line objects; Append enumerates it
        /// once, giving one new line on each named layer.
        /// </summary>
        private static IEnumerable<Entity> Lines(IEnumerable<string> layers)
        {
            return layers.Select(layer => new Line { Layer = layer });
        }

        /// <summary>
        /// The record goes into the table before its entities are appended, because in the shown
        /// DatabaseServices AppendEntity copies the record's Database, which Add sets; appended
        /// earlier, the entities would have no database.
        /// </summary>
        private static ObjectId AddBlock(Transaction trans, BlockTable blocks, string name, IEnumerable<Entity> entities)
        {
            BlockTableRecord block = new BlockTableRecord { Name = name };
            ObjectId id = blocks.Add(block);
            trans.AddNewlyCreatedDBObject(block, true);
            Append(trans, block, entities);
            return id;
        }

        private static void Append(Transaction trans, BlockTableRecord block, IEnumerable<Entity> entities)
        {
            foreach (Entity entity in entities)
            {
                block.AppendEntity(entity);
                trans.AddNewlyCreatedDBObject(entity, true);
            }
        }

        private static void Print(Document d)
        {
            Database db = d.Database;
            Console.WriteLine(d.Name);
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable)
                {
                    LayerTableRecord layer = trans.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    Console.WriteLine("  layer {0,-8} {1,-4} {2,-7} {3}", layer.Name, layer.IsOff ? "off" : "on",
                        layer.IsFrozen ? "frozen" : "thawed", layer.IsLocked ? "locked" : "unlocked");
                }
                foreach (ObjectId bid in trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                {
                    BlockTableRecord block = trans.GetObject(bid, OpenMode.ForRead) as BlockTableRecord;
                    Console.WriteLine("  block {0}", block.Name);
                    foreach (ObjectId id in block)
                    {
                        Entity entity = trans.GetObject(id, OpenMode.ForRead) as Entity;
                        // The kind is the class name. A reference adds the name of the record it
                        // points at, not of its dynamic block, so the door copy prints as
                        // BlockReference *U1. An attribute definition adds its tag.
                        string kind = entity.GetType().Name;
                        if (entity is BlockReference br)
                            kind += " " + (trans.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord).Name;
                        else if (entity is AttributeDefinition att)
                            kind += " " + att.Tag;
                        Console.WriteLine("    {0,-26} layer {1,-8} colour {2}", kind, entity.Layer, entity.ColorIndex);
                    }
                }
                trans.Commit();
            }
        }
    }
}
