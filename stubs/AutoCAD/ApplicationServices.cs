// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: open drawings kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();

        internal DocumentCollection()
        {
        }

        public Document MdiActiveDocument { get; set; }

        // Opens a new default drawing and makes it the active one.
        public Document Add(string templateFileName)
        {
            // The template name is ignored here; AutoCAD builds the new drawing from that template
            // file.
            Document document = new Document(string.Format("Drawing{0}.dwg", documents.Count + 1));
            documents.Add(document);
            MdiActiveDocument = document;
            HostApplicationServices.WorkingDatabase = document.Database;
            return document;
        }

        public void CloseAll()
        {
            documents.Clear();
            MdiActiveDocument = null;
            HostApplicationServices.WorkingDatabase = null;
        }

        public IEnumerator GetEnumerator()
        {
            return documents.GetEnumerator();
        }
    }

    public sealed class Document
    {
        internal Document(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public Database Database { get; } = new Database();
        public Editor Editor { get; } = new Editor();

        /// <summary>
        /// AutoCAD's LockDocument locks the drawing until the lock is disposed; this lock does
        /// nothing.
        /// </summary>
        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock()
        {
        }

        public void Dispose()
        {
        }
    }
}
