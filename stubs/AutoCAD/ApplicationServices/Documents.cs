// Stand-in for AutoCAD (not Autodesk code): the document manager and the documents (drawings held in memory) with their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _Docs = new List<Document>();
        private Document _Active;
        public int Count => _Docs.Count;
        public Document MdiActiveDocument
        {
            get => _Active;
            set
            {
                _Active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
            }
        }
        public Document GetDocument(Database db) => _Docs.Find(oDoc => oDoc.Database == db);
        public IEnumerator GetEnumerator() => _Docs.GetEnumerator();
        /// <summary>
        /// The file is never read: each call starts a new empty drawing under that name, whereas
        /// AutoCAD opens the drawing file.
        /// </summary>
        public Document Open(string fileName)
        {
            Document oDoc = new Document(fileName, new Database(true, true));
            _Docs.Add(oDoc);
            MdiActiveDocument = oDoc;
            return oDoc;
        }
        internal void Remove(Document oDoc)
        {
            _Docs.Remove(oDoc);
            if (_Active == oDoc) MdiActiveDocument = _Docs.Count > 0 ? _Docs[_Docs.Count - 1] : null;
        }
    }
    public sealed class Document
    {
        internal Document(string name, Database db)
        {
            Name = name;
            Database = db;
            Editor = new Editor(this);
        }
        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public List<string> SentStrings { get; } = new List<string>();
        public event DocumentBeginCloseEventHandler BeginDocumentClose;
        public event CommandEventHandler CommandEnded;
        public event EventHandler ViewChanged;
        public DocumentLock LockDocument() => new DocumentLock();
        /// <summary>
        /// AutoCAD queues the string and runs it later; this stub only records it and reports the
        /// end of a recognised command at once.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            SentStrings.Add(command);
            // a command name ended by a space or Enter runs at once here, so its end is reported
            Match oCmd = Regex.Match(command, @"^[_.']*(-?[A-Za-z][\w-]*)[ \r\n]");
            if (oCmd.Success) CommandEnded?.Invoke(this, new CommandEventArgs(oCmd.Groups[1].Value.ToUpperInvariant()));
        }
        public void CloseAndDiscard()
        {
            BeginDocumentClose?.Invoke(this, new DocumentBeginCloseEventArgs());
            Application.DocumentManager.Remove(this);
        }
        internal void OnViewChanged() => ViewChanged?.Invoke(this, EventArgs.Empty);
    }
    public sealed class DocumentLock : IDisposable
    {
        /// <summary>
        /// Disposing does nothing here, while AutoCAD releases the document lock.
        /// </summary>
        public void Dispose()
        {
        }
    }
    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);
    public sealed class DocumentBeginCloseEventArgs : EventArgs
    {
    }
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public sealed class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName) => GlobalCommandName = globalCommandName;
        public string GlobalCommandName { get; }
    }
}
