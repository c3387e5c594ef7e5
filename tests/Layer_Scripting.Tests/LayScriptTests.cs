/*
 * Runs the LAYSCRIPT command end to end against the example drawing. Each test writes a script to
 * a temporary file, feeds its path in through redirected console input, then reads the drawing's
 * block tables and layer table. Captured console output lets tests check error text and prompts.
 * The On and Layer helpers open their own read transactions, so assertions see the state the
 * command left behind.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Layer_Script;
using LayScript;
using Xunit;

namespace Layer_Scripting.Tests
{
    // Each test opens the example's drawing and types a script's path at the LAYSCRIPT prompt.
    public class LayScriptTests
    {
        private const string ModelSpace = BlockTableRecord.ModelSpace;
        private readonly StringWriter output = new StringWriter();
        private readonly Document drawing;

        public LayScriptTests()
        {
            // xUnit builds a new instance for each test, so closing every document here keeps
            // drawings opened by earlier tests out of commands that act on all open drawings.
            Application.DocumentManager.CloseAll();
            // Captured so that tests can search the command's messages.
            Console.SetOut(output);
            drawing = Program.OpenDrawing();
        }

        private void Run(params string[] script)
        {
            // GetTempFileName creates the file, so the prompt finds an existing file and reports
            // OK.
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, script);
            // The path is the only input line, and it is read as the answer to the prompt.
            Console.SetIn(new StringReader(path));
            new Commands().CmdLayerScript();
            File.Delete(path);
        }

        // The first entity of the block on the layer, or null.
        private static Entity On(Document d, string block, string layer)
        {
            Database db = d.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable blocks = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = trans.GetObject(blocks[block], OpenMode.ForRead) as BlockTableRecord;
                // Layer names are compared here with exact case.
                return btr.Select(id => trans.GetObject(id, OpenMode.ForRead) as Entity).FirstOrDefault(e => e.Layer == layer);
            }
        }

        private Entity On(string block, string layer) => On(drawing, block, layer);

        private LayerTableRecord Layer(string name)
        {
            Database db = drawing.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable layers = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                // Checking Has first gives null for a missing layer, which is how a test sees
                // whether the command created one.
                return layers.Has(name) ? trans.GetObject(layers[name], OpenMode.ForRead) as LayerTableRecord : null;
            }
        }

        [Fact]
        public void DeleteInModelSpaceOnlyThenEverywhere()
        {
            Run("DELETE-IN-MS ON LAYER ^Draft$");
            Assert.Null(On(ModelSpace, "Draft"));
            Assert.NotNull(On("Title", "Draft"));
            // A lowercase keyword and pattern still remove the Title block's Draft entity, so
            // layer patterns are matched without regard to case.
            Run("delete-all on layer ^draft$");
            Assert.Null(On("Title", "Draft"));
        }

        [Fact]
        public void TransferInModelSpaceOnlyThenEverywhereToANewLayer()
        {
            Run("TRANSFER-IN-MS FROM LAYER ^Walls$ TO LAYER A-Walls");
            Assert.NotNull(Layer("A-Walls"));
            Assert.Null(On(ModelSpace, "Walls"));
            Assert.NotNull(On(ModelSpace, "A-Walls"));
            Assert.NotNull(On("Title", "Walls"));
            Run("TRANSFER-ALL FROM LAYER ^Walls$ TO LAYER A-Walls");
            Assert.Null(On("Title", "Walls"));
            Assert.NotNull(On("Title", "A-Walls"));
        }

        [Fact]
        public void ColorInModelSpaceOnlyThenEverywhere()
        {
            Run("COLOR-IN-MS ON LAYER ^Text$ TO 3");
            Assert.Equal(3, On(ModelSpace, "Text").ColorIndex);
            // 256 is ByLayer, so the Title block's entity kept its color.
            Assert.Equal(256, On("Title", "Text").ColorIndex);
            Run("COLOR-ALL ON LAYER ^Text$ TO 3");
            Assert.Equal(3, On("Title", "Text").ColorIndex);
        }

        [Fact]
        public void TransferAllInBlockReachesNestedBlocks()
        {
            Run("TRANSFER-ALL-IN-BLOCK ^Frame$ TO LAYER Frames");
            Assert.Null(On("Frame", "0"));
            Assert.NotNull(On("Bolt", "Frames"));
            // Entities inside Frame and in the nested Bolt block move, but nothing in model space
            // lands on Frames.
            Assert.Null(On(ModelSpace, "Frames"));
        }

        [Fact]
        public void TransferBlockInModelSpaceFindsDynamicBlockByItsOwnName()
        {
            Run("TRANSFER-BLOCK-IN-MS ^Door$ TO LAYER Doors");
            BlockReference moved = Assert.IsType<BlockReference>(On(ModelSpace, "Doors"));
            Assert.True(moved.IsDynamicBlock);
            // A block reference on layer 0 stays in model space.
            Assert.IsType<BlockReference>(On(ModelSpace, "0"));
        }

        [Fact]
        public void UnlockLayer()
        {
            // With no trailing $, the pattern also matches Locked.
            Run("UNLOCK LAYER ^Lock");
            Assert.False(Layer("Locked").IsLocked);
        }

        [Fact]
        public void HideAndShowLayers()
        {
            Run("HIDE LAYER ^Notes$", "SHOW LAYER ^Hidden$");
            Assert.True(Layer("Notes").IsOff && Layer("Notes").IsFrozen);
            Assert.False(Layer("Hidden").IsOff || Layer("Hidden").IsFrozen);
            // Pipes matches neither pattern and is checked to be left as it was.
            Assert.False(Layer("Pipes").IsOff || Layer("Pipes").IsFrozen);
        }

        [Fact]
        public void TransferAttributeDefinitionByTagIgnoringCase()
        {
            Run("TRANSFER-ATT number TO LAYER Tags");
            Assert.IsType<AttributeDefinition>(On("Title", "Tags"));
        }

        [Fact]
        public void ABadLineIsReportedAndNothingRuns()
        {
            // The first line is valid, but the error on the second stops the whole script, so
            // Draft stays.
            Run("DELETE-ALL ON LAYER ^Draft$", "COLOR-ALL ON LAYER X TO 300");
            Assert.Contains("line 2: COLOR-ALL ON LAYER X TO 300", output.ToString());
            Assert.NotNull(On(ModelSpace, "Draft"));
        }

        [Fact]
        public void RunsOnEveryOpenDrawing()
        {
            Document second = Program.OpenDrawing();
            Run("DELETE-IN-MS ON LAYER ^Notes$");
            Assert.Null(On(ModelSpace, "Notes"));
            Assert.Null(On(second, ModelSpace, "Notes"));
        }

        [Fact]
        public void AnEmptyAnswerAtThePromptRunsNothing()
        {
            // An empty answer makes the prompt return Cancel, so no drawing is processed.
            Console.SetIn(new StringReader(Environment.NewLine));
            new Commands().CmdLayerScript();
            Assert.NotNull(On(ModelSpace, "Draft"));
            Assert.DoesNotContain("Drawing :", output.ToString());
        }
    }
}
