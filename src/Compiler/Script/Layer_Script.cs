/*
 * Runs layer-editing script clauses against an AutoCAD drawing: each clause is dispatched by name
 * to an operation that deletes, recolours or moves entities between layers, moves block contents
 * or attribute definitions to a layer, or unlocks, shows or hides layers. Layer and block
 * arguments are regular expressions, so one clause can hit many layers or blocks. Each top-level
 * operation opens a transaction on the drawing database and commits it in a finally block. Errors
 * are reported through AddMessage and do not roll anything back. The recursive helpers walk model
 * space and, for some operations, the definitions behind nested block references. Each helper
 * opens its own transaction per block definition, nested inside the caller's, and the recolour,
 * transfer-by-layer and delete helpers share a HashSet so a definition used many times is
 * processed once.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

using Compiler_Functions;
using Layer_Functions;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Runtime;
using Block_Functions;
using System.Collections.Generic;

namespace Layer_Script
{
    /// <summary>
    /// Script processor whose clauses act on layers; the base class supplies AddMessage,
    /// PopMessages and the calls into ExecuteClauseOnDocument.
    /// </summary>
    public class LayerScriptProcessor : Scripting_Framework.ScriptingProcessor
    {
        /// <summary>
        /// Arguments are read by counting back from the end of the token array, so any leading
        /// words don't matter. For example, with six tokens in a transfer clause, the source
        /// pattern is index 2 (Length-4) and the target layer is index 5 (Length-1). Clause names
        /// are compared without regard to case, and an unknown name matches no branch, so only
        /// PopMessages runs. int.Parse in the colour branches throws FormatException on a
        /// non-numeric last token. That exception is not caught here, so PopMessages is skipped for
        /// that clause.
        /// </summary>
        protected override void ExecuteClauseOnDocument(Document d, Clause clause)
        {
            if (string.Compare(clause.Name, "delete-all", true) == 0)
            {
                // Delete clauses take the layer pattern from the last token. "delete-all" recurses
                // into nested block definitions, while "delete-in-ms" touches only model space.
                string on = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0}", on));
                DoDelete(d.Database, on, true);
            }
            else if (string.Compare(clause.Name, "delete-in-ms", true) == 0)
            {
                string on = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0}", on));
                DoDelete(d.Database, on, false);
            }
            else if (string.Compare(clause.Name, "transfer-all", true) == 0)
            {
                // The source layer pattern sits three tokens before the target layer name.
                string from = clause.Tokens[clause.Tokens.Length - 4];
                string to = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0} , {1}", from, to));
                DoTransferByLayer(d.Database, from, to, true);
            }
            else if (string.Compare(clause.Name, "transfer-in-ms", true) == 0)
            {
                string from = clause.Tokens[clause.Tokens.Length - 4];
                string to = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0} , {1}", from, to));
                DoTransferByLayer(d.Database, from, to, false);
            }
            else if (string.Compare(clause.Name, "transfer-all-in-block", true) == 0)
            {
                string from = clause.Tokens[clause.Tokens.Length - 4];
                string to = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0} , {1}", from, to));
                DoTransferInBlockByBlockName(d.Database, from, to);
            }
            else if (string.Compare(clause.Name, "transfer-block-in-ms", true) == 0)
            {
                string from = clause.Tokens[clause.Tokens.Length - 4];
                string to = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0} , {1}", from, to));
                DoTransferInMSByBlockName(d.Database, from, to);
            }
            else if (string.Compare(clause.Name, "color-all", true) == 0)
            {
                // For colour clauses the layer pattern is two tokens before the colour index.
                // "color-all" recurses into block definitions and "color-in-ms" does not.
                string layer = clause.Tokens[clause.Tokens.Length - 3];
                int color = int.Parse(clause.Tokens[clause.Tokens.Length - 1]);
                AddMessage(string.Format("Executing On : {0} , {1}", layer, color));
                DoColor(d.Database, layer, color, true );
            }
            else if (string.Compare(clause.Name, "color-in-ms", true) == 0)
            {
                string layer = clause.Tokens[clause.Tokens.Length - 3];
                int color = int.Parse(clause.Tokens[clause.Tokens.Length - 1]);
                AddMessage(string.Format("Executing On : {0} , {1}", layer, color));
                DoColor(d.Database, layer, color, false  );
            }
            else if (string.Compare(clause.Name, "unlock", true) == 0)
            {
                string on = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0}", on));
                Unlock(d.Database, on);
            }
            else if (string.Compare(clause.Name, "show", true) == 0)
            {
                string on = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0}", on));
                // "show" passes isOff=false, which turns matching layers on and thaws them. "hide"
                // passes true, which turns them off and freezes them.
                ChangeVisibility(d.Database, on,false);
            }
            else if (string.Compare(clause.Name, "hide", true) == 0)
            {
                string on = clause.Tokens[clause.Tokens.Length - 1];
                AddMessage(string.Format("Executing On : {0}", on));
                ChangeVisibility(d.Database, on,true);
            }
            else if (string.Compare(clause.Name, "transfer-att", true) == 0)
            {
                // The attribute argument comes three tokens before the target layer, the reverse
                // of the read order used in the transfer branches above.
                string on = clause.Tokens[clause.Tokens.Length - 1];
                string att = clause.Tokens[clause.Tokens.Length - 4];
                AddMessage(string.Format("Executing On : {0}, {1}", att,on));
                DoTransferAttribute(d.Database,att,on);
            }

            // Runs after whichever branch ran, as long as the branch did not throw past its own
            // handlers.
            PopMessages();
        }

        /// <summary>
        /// Visits only top-level model-space entities. Each block reference contributes the id of
        /// its definition, or of the dynamic definition for a dynamic block, to
        /// Attribute_Handler.ChangeAttributeLayer. A definition inserted N times is passed N times.
        /// Any exception is swallowed with no message, and the transaction is still committed.
        /// </summary>
        private void DoTransferAttribute(Database db, string attribute, string toLayer)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                    foreach (ObjectId id in btr)
                    {
                        BlockReference br = trans.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (br is null)
                            continue;
                        ObjectId blockId = br.BlockTableRecord;
                        if (br.IsDynamicBlock)
                            blockId = br.DynamicBlockTableRecord;
                        
                        Attribute_Handler.ChangeAttributeLayer(blockId, attribute, toLayer);
                    }
                }
                catch (System.Exception) { }
                finally
                {
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Starts at model space with a fresh processed set. Any exception is reported, and work
        /// already done in the nested transactions is still committed.
        /// </summary>
        private void DoTransferByLayer(Database db, string fromLayer, string toLayer, bool isRecurse) 
        {             

            

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                    TransferInBlockRecordByLayer(db,bt[BlockTableRecord.ModelSpace], fromLayer, toLayer, new HashSet<ObjectId>(), isRecurse);
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Only block references lying directly in model space are moved; their definitions'
        /// contents are untouched. The pattern is matched case-insensitively as a substring unless
        /// it is anchored, so "door" matches "DOOR_LEFT".
        /// </summary>
        private void DoTransferInMSByBlockName(Database db, string blockName, string toLayer)
        {
            Regex check = new Regex(blockName, RegexOptions.IgnoreCase);

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId id in btr)
                    {
                        // GetBlockName is called for every model-space entity. Ids for which it
                        // returns null are skipped before any write open.
                        string bName = Block_Handler.GetBlockName(id, true);
                        if (!(bName is null) && check.IsMatch(bName))
                        {
                            // Non-reference entities become null through the as-cast and are
                            // skipped. The entity's layer is set to whatever string
                            // Layer_Handler.GetLayer returns for the target name.
                            BlockReference br = trans.GetObject(id, OpenMode.ForWrite) as BlockReference;
                            if (br is null)
                                continue;
                            br.Layer = Layer_Handler.GetLayer(db, toLayer);
                            AddMessage(string.Format("updating block {0} in model space to layer {1}", bName, toLayer));
                        }

                    }
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Starts with eligible=false, so model-space entities themselves keep their layers. Only
        /// the contents of matching block definitions, and everything nested inside them, are
        /// moved.
        /// </summary>
        private void DoTransferInBlockByBlockName(Database db, string blockName, string toLayer)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    TransferInBlockRecordByName( db, bt[BlockTableRecord.ModelSpace], blockName, toLayer, false);
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// The block table is taken from HostApplicationServices.WorkingDatabase rather than from
        /// db. Its model-space id is then used to walk db's transaction.
        /// </summary>
        private void DoDelete(Database db,string layer, bool isRecurse)
        {

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;

                    DeleteInBlockRecordByLayer(db, bt[BlockTableRecord.ModelSpace], layer, new HashSet<ObjectId>(), isRecurse);
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }

        }

        /// <summary>
        /// Like DoDelete, this reads the block table id from the working database and starts with
        /// an empty processed set.
        /// </summary>
        private void DoColor(Database db, string layer,int color,bool isRecurse) 
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;

                    ColorInBlockRecordByLayer(db, bt[BlockTableRecord.ModelSpace], layer, color, new HashSet<ObjectId>(), isRecurse);
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// The pattern is case-sensitive, unlike the transfer and delete helpers. Every layer is
        /// opened for write and downgraded afterwards, whether or not its name matches.
        /// </summary>
        private void ChangeVisibility(Database db, string layer, bool isOff) 
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    Regex check = new Regex(layer);
                    LayerTable table = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                    foreach (ObjectId id in table)
                    {
                        LayerTableRecord layerRecord = trans.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                        string text = isOff?"OFF" : "ON";

                        if (check.IsMatch(layerRecord.Name))
                        {
                            // The on/off state and the frozen state are checked and logged
                            // separately, so a layer that differs in both produces two identical
                            // messages. The frozen flag is always set to the same value as the off
                            // flag.
                            if (!layerRecord.IsOff.Equals(isOff))
                            {
                                AddMessage(string.Format("Turn {0} Layer : {1}", text,layerRecord.Name));
                                layerRecord.IsOff = isOff;
                            }
                            if (!layerRecord.IsFrozen.Equals(isOff))
                            {
                                AddMessage(string.Format("Turn {0} Layer : {1}", text, layerRecord.Name));
                                layerRecord.IsFrozen = isOff;
                            }
                        }

                        layerRecord.DowngradeOpen();
                    }
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// The pattern is case-sensitive. Layers open for read and are upgraded only when they
        /// match and are locked, so unmatched layers are never opened for write.
        /// </summary>
        private void Unlock(Database db, string layer)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    Regex check = new Regex(layer);
                    LayerTable table = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                    foreach (ObjectId id in table)
                    {
                        LayerTableRecord layerRecord = trans.GetObject(id, OpenMode.ForRead) as LayerTableRecord;

                        if (check.IsMatch(layerRecord.Name)&&layerRecord.IsLocked)
                        {
                            AddMessage(string.Format("Unlock Layer : {0}", layerRecord.Name));
                            layerRecord.UpgradeOpen();
                            layerRecord.IsLocked = false;
                        }
                    }
                }
                catch (System.Exception ex) { AddMessage(ex.Message); }
                finally
                {
                    trans.Commit();
                }
            }
        }


        /// <summary>
        /// Recolours matching entities in one block record, then, if isRecurse is set, the
        /// definitions behind each nested reference. The bid is added to processed only after its
        /// loop finishes, so later references to a completed definition return immediately at the
        /// Contains check.
        /// </summary>
        private void ColorInBlockRecordByLayer(Database db, ObjectId bid, string layer, int color, HashSet<ObjectId> processed, bool isRecurse)
        {

            Regex checker = new Regex(layer);

            // A reference with no dynamic or anonymous definition yields ObjectId.Null, which ends
            // that branch here.
            if (bid == ObjectId.Null) return;
            if (processed.Contains(bid)) return;

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var block = trans.GetObject(bid, OpenMode.ForRead) as BlockTableRecord;
                foreach (var entId in block)
                {

                    var ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (ent is null) continue;
                    // The entity's layer name is matched against the pattern, and the entity is
                    // upgraded only when its ColorIndex differs from the target. Entities already
                    // at that index are left alone and not logged.
                    if (checker.IsMatch(ent.Layer))
                        if(!ent.ColorIndex.Equals(color))
                        {
                            ent.UpgradeOpen();
                            ent.ColorIndex = color;
                            AddMessage(string.Format("color all entities on layer {0} to {1}", ent.Layer, color));
                            ent.DowngradeOpen();
                        }

                    // The class DXF name filters block references before any cast. Non-dynamic
                    // references recurse into the anonymous and plain definitions, dynamic ones
                    // into the dynamic and plain ones. Ids that coincide are handled once thanks
                    // to processed.
                    if (entId.ObjectClass.DxfName == "INSERT" && isRecurse)
                    {
                        var blockRef = trans.GetObject(entId, OpenMode.ForRead) as BlockReference;
                        if (blockRef is null) continue;
                        if (blockRef.IsDynamicBlock)
                        {
                            ColorInBlockRecordByLayer(db, blockRef.DynamicBlockTableRecord, layer,color, processed, isRecurse);
                            ColorInBlockRecordByLayer(db, blockRef.BlockTableRecord, layer,color, processed, isRecurse);
                        }
                        else
                        {
                            ColorInBlockRecordByLayer(db, blockRef.AnonymousBlockTableRecord, layer, color, processed, isRecurse);
                            ColorInBlockRecordByLayer(db, blockRef.BlockTableRecord, layer, color, processed, isRecurse);
                        }
                    }
                }
                processed.Add(bid);
                trans.Commit();
            }
        }

        /// <summary>
        /// The eligible flag carries down the recursion. Once a reference's definition name
        /// matches, every entity in that definition and in everything nested below it moves to
        /// toLayer. For example, a model-space insert of "DOOR" matched by "door" moves DOOR's
        /// contents and those of any block nested in DOOR. No processed set is kept, so a
        /// definition is revisited once per reference path.
        /// </summary>
        private void TransferInBlockRecordByName(Database db, ObjectId bid, string blockName, string toLayer, bool eligible)
        {
            Regex checker = new Regex(blockName, RegexOptions.IgnoreCase);
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var block = trans.GetObject(bid, OpenMode.ForRead) as BlockTableRecord;
                foreach (var entId in block)
                {

                    var ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (ent is null) continue;
                    // The comparison is with the raw target name. Entities already on that layer
                    // are skipped, which keeps repeated visits from rewriting them.
                    if (eligible && ent.Layer != toLayer)
                    {
                        ent.UpgradeOpen();
                        ent.Layer = Layer_Handler.GetLayer(db, toLayer);
                        AddMessage(string.Format("transfer all entities in block {0} to {1}",block.Name,toLayer));
                    }

                    if (entId.ObjectClass.DxfName == "INSERT")
                    {
                        var blockRef = trans.GetObject(entId, OpenMode.ForRead) as BlockReference;
                        if (blockRef is null) continue;
                        // The name tested is that of the dynamic definition. When that cannot be
                        // opened as a record, the anonymous and plain definitions are each tried,
                        // and each is tested by its own name.
                        var blockDef = trans.GetObject(blockRef.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                        if (!(blockDef is null))
                        {
                            TransferInBlockRecordByName(db, blockRef.DynamicBlockTableRecord, blockName, toLayer, eligible || checker.IsMatch(blockDef.Name));
                            TransferInBlockRecordByName(db, blockRef.BlockTableRecord, blockName, toLayer, eligible || checker.IsMatch(blockDef.Name));
                        }
                        else
                        {
                            blockDef = trans.GetObject(blockRef.AnonymousBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            if (!(blockDef is null))
                                TransferInBlockRecordByName(db, blockRef.AnonymousBlockTableRecord, blockName, toLayer, eligible || checker.IsMatch(blockDef.Name));
                            blockDef = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            if (!(blockDef is null))
                                TransferInBlockRecordByName(db, blockRef.BlockTableRecord, blockName, toLayer, eligible || checker.IsMatch(blockDef.Name));
                        }
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Entities whose layer matches fromLayer (case-insensitive) and is not already toLayer are
        /// moved. RecordGraphicsModified flags the change for redraw. With isRecurse set, every
        /// dynamic, anonymous and plain definition behind each nested reference is processed too,
        /// at most once per run thanks to the shared set.
        /// </summary>
        private void TransferInBlockRecordByLayer(Database db, ObjectId bid, string fromLayer, string toLayer,HashSet<ObjectId> processed, bool isRecurse)
        {

            if (bid == ObjectId.Null) return;
            if (processed.Contains(bid)) return;

            Regex checker = new Regex(fromLayer, RegexOptions.IgnoreCase);
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var block = trans.GetObject(bid, OpenMode.ForRead) as BlockTableRecord;
                foreach (var entId in block)
                {

                    var ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (ent is null) continue;
                    if(checker.IsMatch(ent.Layer)&&ent.Layer!=toLayer)
                    {
                        string oldLayer = ent.Layer;
                        ent.UpgradeOpen();
                        ent.Layer = Layer_Handler.GetLayer(db, toLayer);
                        ent.DowngradeOpen();
                        // The message only describes the scope chosen by the caller. It is built
                        // per moved entity, so a layer with many entities logs many lines.
                        string text = isRecurse ? "for all layers (including in nested blocks)" : "in model space";
                        AddMessage(string.Format("transfer all entities on layer {0} to {1} {2}", oldLayer, toLayer, text));
                        ent.RecordGraphicsModified(true);
                    }

                    if (entId.ObjectClass.DxfName == "INSERT" && isRecurse)
                    {
                        var blockRef = trans.GetObject(entId, OpenMode.ForRead) as BlockReference;
                        if (blockRef is null) continue;
                        TransferInBlockRecordByLayer(db, blockRef.DynamicBlockTableRecord, fromLayer,toLayer, processed, isRecurse);
                        TransferInBlockRecordByLayer(db, blockRef.AnonymousBlockTableRecord, fromLayer,toLayer, processed, isRecurse);
                        TransferInBlockRecordByLayer(db, blockRef.BlockTableRecord, fromLayer,toLayer, processed,isRecurse);
                    }
                }
                processed.Add(bid);
                trans.Commit();
            }
        }

        /// <summary>
        /// The transaction comes from the working database's manager, not from db's. An entity on a
        /// matching layer (case-insensitive) is erased.
        /// </summary>
        private void DeleteInBlockRecordByLayer(Database db, ObjectId bid, string layer,HashSet<ObjectId> processed, bool isRecurse)
        {
            if (bid == ObjectId.Null) return;
            if (processed.Contains(bid)) return;

            Regex checker = new Regex(layer, RegexOptions.IgnoreCase);
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                var block = trans.GetObject(bid, OpenMode.ForRead) as BlockTableRecord;
                foreach (var entId in block)
                {

                    var ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (ent is null) continue;
                    // An erased block reference is not descended into, because the recursion sits
                    // in the else branch. Only references that survive have their definitions
                    // searched.
                    if(checker.IsMatch(ent.Layer))
                    {
                        ent.UpgradeOpen();
                        ent.Erase();
                        AddMessage(string.Format("delete all entities in layer {0}", ent.Layer));
                    }
                    else
                    {

                        if (entId.ObjectClass.DxfName == "INSERT" && isRecurse)
                        {
                            var blockRef = trans.GetObject(entId, OpenMode.ForRead) as BlockReference;
                            if (blockRef is null) continue;
                            // Deleting inside a definition changes every reference to it,
                            // including references elsewhere in the drawing that this walk never
                            // reached.
                            DeleteInBlockRecordByLayer(db, blockRef.BlockTableRecord, layer,  processed, isRecurse);
                            DeleteInBlockRecordByLayer(db, blockRef.DynamicBlockTableRecord, layer, processed, isRecurse);
                            DeleteInBlockRecordByLayer(db, blockRef.AnonymousBlockTableRecord, layer, processed, isRecurse);
                        }
                    }
                }
                // The bid is marked done only after all its entities are handled, and this
                // transaction then commits into the caller's.
                processed.Add(bid);
                trans.Commit();
            }
        }
    }
}
