using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using braraVia.Common;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Microsoft.Win32;

namespace braraVia.AutoCAD
    {
    public static class Blocks
        {
        private static ObjectId _BlockId;     // Globale Variable mit der ObjektID des Blocks, den Blockreferenzen erzeugt werden dürfen
        private static Editor _Editor;          // Globale Variable für eine Editor-Instanz

        #region Erstellen von Blockdefinitionen und diesbezügliche Hilfsfunktionen

        // ######################################################################
        // #                                                                    #
        // #    Erstellen von Blockdefinitionen und diesbezügliche Hilfsfunk    #
        // #                                                                    #
        // ######################################################################

        /// <summary>
        /// Anzahl der Entities im angegebenen Block
        /// </summary>
        /// <param name="oBlock">Blockdefinition, in der gezählt werden soll</param>
        public static int Count(BlockTableRecord oBlock)
            {
            // Walks every entry on each call; an empty definition gives 0.
            int i = 0;
            BlockTableRecordEnumerator oBTREnum = oBlock.GetEnumerator();

            while (oBTREnum.MoveNext()) i++;
            return i;
            }

        #endregion

        #region Blockname, dynamische Refernezen etc.
        // ######################################################################
        // #                                                                    #
        // #                        Blockname, dynamische Refernezen etc.       #
        // #                                                                    #
        // ######################################################################

        /// <summary>
        /// Ermittelt den effektiven Blocknamen der Blockreferenz
        /// Wenn das eine dynamische Referenz ist, dann liefert der normale Blockname STAR, wir holen uns aber den realen
        /// </summary>
        /// <param name="oBlockRef">Blockreferenz </param>
        /// <returns>effektiver Blockname (bei dyn. Referenz unterschiedlich zum BlockTableRecord.Name)</returns>
        public static string GetEffectiveBlockName(BlockReference oBlockRef)
            {
            string strBlock = oBlockRef.Name;
            if (oBlockRef.IsDynamicBlock)
                { // dyn. Referenz? Dann brauchen wir was anderes
                // A dynamic reference points to an anonymous copy whose name starts with '*'. The
                // dynamic definition carries the name the user sees.
                ObjectId oBTR = oBlockRef.DynamicBlockTableRecord;
                // ObjectId.GetObject works through the database's top transaction, so the caller
                // must have one open; otherwise the call throws.
                BlockTableRecord oDynBTR = oBTR.GetObject(OpenMode.ForRead) as BlockTableRecord;
                // If the dynamic definition cannot be opened as a record, the literal "Unbekannt"
                // is returned instead of null.
                if (oDynBTR != null)
                    {
                    strBlock = oDynBTR.Name;
                    oDynBTR.Dispose();
                    oDynBTR = null;
                    }
                else
                    strBlock = "Unbekannt";
                }
            return strBlock;
            }

        /// <summary>
        /// liefert die gültige BlockTableRecord für die angegebene Blockreferenz. (bei dynamischer Ref eine andere)
        /// </summary>
        /// <param name="oBlockRef">Blockreferenz </param>
        public static ObjectId GetEffectiveBlockTableRecord(BlockReference oBlockRef)
            {
            ObjectId oObjId = ObjectId.Null;
            // Opens no object, so this overload works without a transaction.
            if (oBlockRef.IsDynamicBlock) oObjId = oBlockRef.DynamicBlockTableRecord;
            else oObjId = oBlockRef.BlockTableRecord;
            return oObjId;
            }


        public static ObjectId GetEffectiveBlockTableRecord(ObjectId nBlockRef)
            {
            ObjectId nRetBTR = ObjectId.Null;
            // Same precondition: an open top transaction. Ids of entities that are not block
            // references give ObjectId.Null.
            BlockReference oBlockRef = nBlockRef.GetObject(OpenMode.ForRead) as BlockReference;
            if (oBlockRef != null)
                {
                nRetBTR = GetEffectiveBlockTableRecord(oBlockRef);
                oBlockRef.Dispose();
                oBlockRef = null;
                }
                    return nRetBTR;
            }

        /// <summary>
        /// Neuen Block mit angegebenem Namen erstellen oder vorhandenen mit diesem Namen öffnen und zurückgeben
        /// BlockTable.Has() wird zum Abprüfen der Existenz verwendet, sodass die Bedindungen gelten, die auch für
        /// SymbolTable.Has() - also in der Regel  ohne Beachtung der Groß-/Kleinschreibung! -> Im Zweifelsfalle müsste also noch gegengeprüft
        /// werden, ob die Schreibweise auch exakt passt!!!!
        /// </summary>
        /// <param name="strName">Gewünschter Blockname</param>
        /// <returns>BlockTableRecord (null, wenn es extreme Probleme gab - passiert eigentlich nicht)</returns>
        public static ObjectId GetOrCreate(string sName)
            {
            ObjectId nBTR = ObjectId.Null;

            // Reusing the open top transaction ties the new record to the caller's commit or
            // abort. Without one, a private transaction commits it immediately.
            if (Docs.CurrentTM.TopTransaction != null) 
                nBTR = GetOrCreate(sName, Docs.CurrentTM.TopTransaction).ObjectId;
            else
                { // Selbst eine Transaktion starten
                using (Transaction oTrans = Docs.NewTransaction)
                    {
                    nBTR = GetOrCreate(sName, oTrans).ObjectId;
                    oTrans.Commit();
                    oTrans.Dispose();
                    }
                }
            return nBTR;
            }

        /// <summary>
        /// Neuen Block mit angegebenem Namen erstellen oder vorhandenen mit diesem Namen öffnen und zurückgeben
        /// BlockTable.Has() wird zum Abprüfen der Existenz verwendet, sodass die Bedindungen gelten, die auch für
        /// SymbolTable.Has() - also in der Regel  ohne Beachtung der Groß-/Kleinschreibung! -> Im Zweifelsfalle müsste also noch gegengeprüft
        /// werden, ob die Schreibweise auch exakt passt!!!!
        /// </summary>
        /// <param name="strName">Gewünschter Blockname</param>
        /// <param name="oTrans">Transaktion, in der gearbeitet werden soll. Wenn null, dann passiert gar nichts und es wird auch null zurückgegeben!</param>
        /// <returns>BlockTableRecord (null, wenn es eine Transaction gab, aber Probleme aufgetreten sind - passiert eigentlich nicht)</returns>
        public static BlockTableRecord GetOrCreate(string sName, Transaction oTrans)
            {
            BlockTableRecord oBTR = null;               // Land unter, wenn nichts gefunden oder erstellt wird, aber eigentlich nicht passiert
            // With a null transaction nothing is created and null is returned.
            if (oTrans != null)
                {
                // Opened for write even on the lookup path, because a missing name is added to
                // this table below.
                BlockTable oBT = oTrans.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForWrite) as BlockTable;
                if (oBT.Has(sName)) // Name vorhanden?
                    oBTR = oTrans.GetObject(oBT[sName], OpenMode.ForWrite) as BlockTableRecord; // dann öffnen
                else
                    { // in die Blocktabelle hinzufügen, wenn nicht vorhanden
                    oBTR = new BlockTableRecord();
                    oBTR.Name = sName;
                    // The origin is the base point used when the block is inserted.
                    oBTR.Origin = new Point3d(0, 0, 0);
                    // This must come before AddNewlyCreatedDBObject, which only accepts an object
                    // that already belongs to the database.
                    oBT.Add(oBTR);                          // zur Blocktabelle hinzufügen, damit es überhaupt ein anständiger AutoCAD-Block ist
                    oTrans.AddNewlyCreatedDBObject(oBTR, true); // zur Transaktion hinzufügen
                    }
                }
            return oBTR;
            }

        /// <summary>
        /// Liefert ein Liste mit references (insert oder, wenn angegeben, auch DimAss, MLEADER, MLine alle ohne nonuniform geschalte) für die angegebenen Blockdefinition
        /// </summary>
        /// <param name="strPrompt">Promptstring</param>
        /// <param name="strBlockName">Name der gewünschten Blockdefinition</param>
        /// <param name="getAllReferences">alle Referenzen liefern true/false </param>
        /// <param name="arrFilter">Eventuelle Ergänzungen</param>
        /// <returns></returns>
        public static ObjectIdCollection GetReferences( string strPrompt, string strBlockName, bool getAllReferences, TypedValue[] arrFilter)
            {
            // Never returns null: an unknown block name, a cancelled prompt or an empty result all
            // give an empty collection.
            ObjectIdCollection oRet = new ObjectIdCollection() ;    
            Database oDB = Docs.CurrentDb;
            Editor oEd = Docs.CurrentEd;
            ObjectId nBlk = oDB.BlockTableId;

            using (Transaction oTransAct = Docs.NewTransactionIn(oDB))
                {
                BlockTable oBlockTable = oTransAct.GetObject(nBlk, OpenMode.ForRead) as BlockTable;
                if (oBlockTable.Has(strBlockName))
                    {
                    _StaticTransaction = oTransAct;
                    ObjectId nBlockDef = oBlockTable[strBlockName];
                    // A caller-supplied filter replaces this default completely. The block name is
                    // never part of the filter; matching happens afterwards by effective
                    // definition, so dynamic anonymous copies are found too.
                    if ((arrFilter == null) || (arrFilter.Length == 0))
                        arrFilter = new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") };

                    SelectionFilter oTemplate = new SelectionFilter(arrFilter);
                    PromptSelectionResult oRes;
                    if (getAllReferences)
                        {
                        // Any exception here ends the search with the ids gathered so far.
                        try
                            {
                            oRes = oEd.SelectAll(oTemplate);
                            int intRefs = 0;
                            // Short-circuit evaluation checks Value for null before Count is read
                            // into intRefs.
                            if ((oRes.Status == PromptStatus.OK) && (!(oRes.Value == null)) && ((intRefs = oRes.Value.Count) > 0))
                                {
                                SelectionSet oSS = oRes.Value;
                                for (int intRef = 0; intRef < intRefs; intRef++)
                                    if (GetEffectiveBlockTableRecord(oSS[intRef].ObjectId) == nBlockDef)
                                        oRet.Add(oSS[intRef].ObjectId);
                                }
                            }
                        catch
                            {
                            // nichts tun
                            }
                        }
                    else
                        {
                        try
                            {
                            PromptSelectionOptions oPromOpt = new PromptSelectionOptions();
                            oPromOpt.AllowDuplicates = false;
                            oPromOpt.AllowSubSelections = false;
                            // A null prompt gets the default text with a leading newline; a given
                            // prompt is used verbatim.
                            if (strPrompt == null) oPromOpt.MessageForAdding = "\n" + "Blockreferenzen mit dem Namen \"" + strBlockName + "\" auswählen: ";
                            else oPromOpt.MessageForAdding = strPrompt;
                            oPromOpt.MessageForRemoval = "\n" + "Blockreferenzen mit dem Namen \"" + strBlockName + "\" entfernen: ";
                            // Both statics must be set before the handler is attached, because
                            // SelectionAdded reads them. Only one interactive selection can use
                            // them at a time.
                            _BlockId = nBlockDef;
                            _Editor = oEd;
                            // The handler drops every picked entity whose effective definition
                            // differs from _BlockId. The returned set therefore only holds
                            // references to the requested block, including anonymous copies of
                            // dynamic blocks.
                            oEd.SelectionAdded += SelectionAdded;
                            oRes = oEd.GetSelection(oPromOpt, oTemplate);
                            if (oRes.Status == PromptStatus.OK)
                                if (!(oRes.Value == null))
                                    if (!(oRes.Value.Count == 0))
                                        for (int intObj = 0; intObj < oRes.Value.Count; intObj++)
                                            {
                                            ObjectId nObjekt = oRes.Value[intObj].ObjectId;
                                            if (nObjekt != ObjectId.Null)
                                                oRet.Add(nObjekt);
                                            }
                            _Editor = null;
                            _BlockId = ObjectId.Null;
                            }
                        finally
                            { oEd.SelectionAdded -= SelectionAdded; } // Wichtig afbauen der Von AcadObjects kommenden Events
                        }
                    _StaticTransaction = null;
                    }
                oTransAct.Commit();
                oTransAct.Dispose();
                }
            return oRet;
            }

        private static void SelectionAdded(object sender, SelectionAddedEventArgs e)
            {
            // Runs only while GetReferences has it attached, with _BlockId and _Editor set.
            if ((e.AddedObjects != null) && (e.AddedObjects.Count > 0))
                {
                int intWrongBlock = 0;
                SelectionSet oSS = e.AddedObjects;
                // Walks from the end so that removing an entry does not shift the indexes still to
                // be visited.
                for (int intObj = oSS.Count - 1; intObj >= 0; intObj--)
                    { // füge alle ungültigen zum removal-Set hinzu
                    ObjectId nBTR = GetEffectiveBlockTableRecord(oSS[intObj].ObjectId);
                    // A null id covers picks that are not block references.
                    if (nBTR.IsNull || (nBTR != _BlockId))
                        {
                        intWrongBlock++;
                        e.Remove(intObj);
                        }
                    }
                // One removal prints "Ein Objekt", three print "3 Objekte".
                if (intWrongBlock > 0) _Editor.WriteMessage("\n" + ((intWrongBlock == 1) ? "Ein Objekt" : intWrongBlock.ToString() + " Objekte") + " ausgefiltert...");
                }
            }
        private static Transaction _StaticTransaction = null; // Globale Variable für die aktuelle Transaction - damit man an den Editor kommt
    
        #endregion
    }

    public static class Linetypes
        {
        #region Prüfung, ob die übergebene Datei zu sein //Einstellung (IsoShx oder gewöhnlich) und allgemein suchen passen

        public static bool FileMatchesToSetting(string strFile, bool isIso)
            {
            // Compares case-insensitively. Any file other than acad/acadiso always matches; acad
            // matches only when isIso is false, acadiso only when it is true. Example:
            // "Acadiso.lin" with isIso false gives false, "mine.lin" gives true.
            string strName = Path.GetFileNameWithoutExtension(strFile).ToUpper();
            bool result = false;
            if (strName != "ACAD" && strName != "ACADISO") result = true;
            else if (strName == "ACAD" && !isIso) result = true;
            else if (strName == "ACADISO" && isIso) result = true;
            return result;
            }

        public static List<string> LinetypeFiles
            {
            get
                {
                // Follows the AcadSearchPaths order. Missing directories are skipped, and equal
                // file names in different directories are all listed.
                List<string> lstLTFiles = new List<string>();
                bool isIso =  AcadApp.AcadUsesIsometric;
                foreach (string strSearchPath in AcadApp.AcadSearchPaths)
                    {
                    DirectoryInfo di = new DirectoryInfo(strSearchPath);
                    FileInfo[] lstFI = di.Exists ? di.GetFiles("*.lin") : null;
                    if (lstFI != null && lstFI.Length > 0)
                        { foreach (FileInfo fi in lstFI) if (FileMatchesToSetting(fi.FullName, isIso)) lstLTFiles.Add(fi.FullName); }
                    }
                return lstLTFiles;
                }
            }

        public static List<LinetypeDefinition> LinetypePatterns
            {
            get
                {
                // Every access rescans all files; the meter advances one step per file.
                List<LinetypeDefinition> ret = new List<LinetypeDefinition>();
                List<string> lstFiles = LinetypeFiles;
                ProgressMeter oPM = new ProgressMeter();
                oPM.SetLimit(lstFiles.Count);
                oPM.Start("Ich suche Linientypen...");
                foreach (string strFile in lstFiles)
                    {
                    ret.AddRange(LinetypeDefinition.FromFile(strFile));
                    oPM.MeterProgress();
                    }
                oPM.Stop();
                oPM.Dispose();
                oPM = null;
                return ret;
                }
            }

        #endregion
        }


    public static class Hatches
        {
        public static Hatch CreateSolid(BlockTableRecord oBlock, ObjectIdCollection oColl, Transaction oTrans)
            { 
            Hatch oHat = null;
            // A null transaction returns null without creating a hatch. oBlock must already be
            // open for write for AppendEntity.
            if (oTrans != null)
                {
                oHat = new Hatch();

                // The hatch must belong to the block and the transaction before Associative is set
                // and the loop is appended. An associative boundary can only be linked from a
                // database-resident hatch.
                oBlock.AppendEntity(oHat);
                oTrans.AddNewlyCreatedDBObject(oHat, true);
                oHat.SetDatabaseDefaults(); // Eigentlich nicht nötig, weil Teil des Konstruktors Hatch(), aber sicher ist sicher...
                oHat.SetHatchPattern(HatchPatternType.PreDefined, "Solid");
                oHat.Associative = true;    // Wichtig: durch Assiozativität werden später nachgelagert (oder auch vorhlaufend) vorhandene Linien verknüpft, was die Schraffur 
                                            //          akualisiert, wenn die Linien gelöscht oder verändert werden.

                oHat.AppendLoop(HatchLoopTypes.Outermost, oColl);// In die Schraffur die Kontur laden

                // Alle notwendigen Änderungen am Block und der Schraffur sind getan. Jetzt ist nur noch die Rote Schraffur unter den Linien - die schwarzen Linien
                // sollten immer oben sein - andernfalls stimmt auch nach isoplethen Schraffuren die Zeichnungsreihenfolge nicht und die isolinien sind nicht zu sehen
                DrawOrderTable oDOT = oTrans.GetObject(oBlock.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                // oColl must hold at least one id, and all ids must lie in oBlock. The hatch is
                // placed below the first boundary object only.
                oDOT.MoveBelow(new ObjectIdCollection(new ObjectId[] { oHat.ObjectId }), oColl[0]);
                }
            return oHat;
            }

        public static ObjectId CreateSolid(BlockTableRecord oBlock, ObjectIdCollection oColl)
            {
            ObjectId nRet = ObjectId.Null;
            // Same transaction rule as Blocks.GetOrCreate: join the open top transaction,
            // otherwise commit a private one at once.
            if (Docs.CurrentTM.TopTransaction != null)
                nRet = CreateSolid(oBlock, oColl, Docs.CurrentTM.TopTransaction).ObjectId;
            else
                {
                // Selbst eine Transaction starten
                using (Transaction oTrans = Docs.NewTransaction)
                    {
                    nRet = CreateSolid(oBlock, oColl, oTrans).ObjectId;
                    oTrans.Commit();
                    oTrans.Dispose();
                    }
                }
            return nRet;
            }

        #region Prüfung, ob die übergebene Datei zu sein //Einstellung (IsoShx oder gewöhnlich) und allgemein suchen passen

        /// <summary>
        /// Same rule as Linetypes.FileMatchesToSetting.
        /// </summary>
        public static bool FileMatchesToSetting(string strFile, bool isIso)
            {
            string strName = Path.GetFileNameWithoutExtension(strFile).ToUpper();
            bool result = false;
            if (strName != "ACAD" && strName != "ACADISO") result = true;
            else if (strName == "ACAD" && !isIso) result = true;
            else if (strName == "ACADISO" && isIso) result = true;
            return result;
            }

        public static List<string> HatchFiles
            {
            get
                {
                // Same scan as Linetypes.LinetypeFiles, for *.pat files.
                List<string> lstHatchFiles = new List<string>();
                bool isIso = AcadApp.AcadUsesIsometric;
                foreach (string strSearchPath in AcadApp.AcadSearchPaths)
                    {
                    DirectoryInfo di = new DirectoryInfo(strSearchPath);
                    FileInfo[] lstFI = di.Exists ? di.GetFiles("*.pat") : null;
                    if (lstFI != null && lstFI.Length > 0)
                        { foreach (FileInfo fi in lstFI) if (FileMatchesToSetting(fi.FullName, isIso)) lstHatchFiles.Add(fi.FullName); }
                    }
                return lstHatchFiles;
                }
            }

        public static List<HatchPatternName> HatchPatterns
            {
            get
                {
                // Every access rescans all files, with one meter step per file.
                List<HatchPatternName> ret = new List<HatchPatternName>();
                List<string> lstFiles = HatchFiles;
                ProgressMeter oPM = new ProgressMeter();
                oPM.SetLimit(lstFiles.Count);
                oPM.Start("Ich suche Schraffurmuster...");
                foreach (string strFile in lstFiles)
                    {
                    ret.AddRange(HatchPatternName.FromFile(strFile));
                    oPM.MeterProgress();
                    }
                oPM.Stop();
                oPM.Dispose();
                oPM = null;
                return ret;
                }
            }

        #endregion

        }
    public class PlineGeometryDataCollection : List<PlineGeometryData>
        {
        public PlineGeometryData this[ObjectId nObj]
            {
            get
                {
                // Returns the first entry with this id, or PlineGeometryData.Null when none
                // matches.
                if (Count > 0 && this.Any(oItem => oItem.ObjectId == nObj))
                    return this.Where(oItem => oItem.ObjectId == nObj).FirstOrDefault();
                else
                    return PlineGeometryData.Null;
                }
            }
        }


    /// <summary>
    /// Value type: assigning it or adding it to a list copies all four strings, and FromFile relies
    /// on that.
    /// </summary>
    public struct LinetypeDefinition
        {
        #region Eigenschaften

        // privat Felder für die Eigenschaften
        private string _Description;
        private string _FileName;
        private string _PatternName;
        private string _Definition;

        public string Definition
            {
            // default(LinetypeDefinition) has null fields; the getters map them to "", so callers
            // never see null.
            get { return _Definition == null ? "" : _Definition; }
            set { _Definition = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }

        public string Description
            {
            get { return _Description == null ? "" : _Description; }
            set { _Description = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }

        public string FileName
            {
            get { return _FileName == null ? "" : _FileName; }
            set { _FileName = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }
        public string PatternName
            {
            get { return _PatternName == null ? "" : _PatternName; }
            set { _PatternName = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }

        #endregion

        #region "Konstruktoren"

        public LinetypeDefinition(string strFile, string strName, string strDesc, string strDef)
            {
            if (strFile == null) strFile = "";
            if (strName == null) strName = "";
            if (strDesc == null) strDesc = "";
            if (strDef == null) strDef = "";
            _Description = strDesc;
            _FileName = strFile;
            _PatternName = strName;
            _Definition = strDef;
            }

        public void Clear()
            {
            _Definition = "";
            _Description = "";
            _FileName = "";
            _PatternName = "";
            }
        #endregion

        #region "Laden und Erstellen von Objekten
        public static List<LinetypeDefinition> FromFile(string strFile)
            {
            List<LinetypeDefinition> lstLTDefs = new List<LinetypeDefinition>();
            // A null, empty or missing path yields an empty list.
            if (strFile != null && strFile != "" && File.Exists(strFile))
                {
                FileStream oStream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader oReader = new StreamReader(strFile, System.Text.Encoding.Default);
                LinetypeDefinition ltdef = new LinetypeDefinition();

                // 'continue' skips the end check, but the next ReadLine then returns null and
                // reaches it, so the loop always ends. An empty file yields an empty list.
                while (true)
                    {
                    string strLine = oReader.ReadLine();
                    if (strLine == null) { }
                    else
                        {
                        strLine = strLine.Trim('\t', ' ', '\t');
                        // Lines shorter than two characters are ignored, so a bare "*" never
                        // starts an entry.
                        if (strLine.Length < 2) continue;
                        if (strLine.Substring(0, 1) == ";") continue;
                        if (strLine.Substring(0, 1) == "*") // neue Muster-Information
                            {
                            strLine = strLine.Substring(1);
                            if (strLine.Contains(","))
                                {
                                // Splits at the first comma only, so the description may itself
                                // contain commas. A trailing comma gives an empty description.
                                int intInterp = strLine.IndexOf(',');
                                ltdef.PatternName = strLine.Substring(0, intInterp);
                                if (strLine.Length > intInterp) ltdef.Description = strLine.Substring(intInterp + 1);
                                }
                            else ltdef.PatternName = strLine; // nur der Muster-Name
                            ltdef.FileName = strFile;
                            }
                        else if (strLine.Substring(0, 1).ToUpper() == "A" && strLine.Substring(1).Trim().Substring(0, 1) == "," && ltdef.PatternName != "")
                            {
                            // Only an 'A,' line following a header completes an entry; such lines
                            // before any header are ignored. Example: "*DASHED,Dashed __ __" then
                            // "A,.5,-.25" gives PatternName "DASHED", Description "Dashed __ __",
                            // Definition "A,.5,-.25".
                            ltdef.Definition = strLine;
                            lstLTDefs.Add(ltdef);
                            // The struct went into the list as a copy, so clearing the local
                            // resets only the working value and leaves the stored entry intact.
                            // The next header then starts from empty strings.
                            ltdef.Clear();
                            }
                        }
                    if (oReader.EndOfStream) break;
                    }
                ltdef.Clear();
                oReader.Close();
                oReader.Dispose();
                oReader = null;
                oStream.Close();
                oStream.Dispose();
                oStream = null;
                }
            return lstLTDefs;
            }
        #endregion

        /// <summary>
        /// Umwandlung in String für ToString override
        /// </summary>
        /// <returns></returns>
        public override string ToString()
            {
            // Empty strings count as missing, giving four possible texts.
            if (PatternName != "" && FileName != "") return "Linientyp " + PatternName + " in " + FileName;
            else if (PatternName != "") return "Linientyp " + PatternName;
            else if (FileName != "") return "unbenannter Linientyp in " + FileName;
            else return "unbenannter Linentyp";
            }
        }

    public struct HatchPatternName
        {
        #region Eigenschaften

        // privat Felder für die Eigenschaften
        private string _Description;
        private string _FileName;
        private string _PatternName;

        public string Description
            {
            get { return _Description == null ? "" : _Description;}
            set { _Description = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }

        public string FileName
            {
            get { return _FileName == null ? "" : _FileName; }
            set { _FileName = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }
        public string PatternName
            {
            get { return _PatternName == null ? "" : _PatternName; }
            set { _PatternName = (value == null) ? "" : value; } // definiertes Verhalten bei NULL als Wert
            }

        #endregion

        #region "Konstruktoren"

        public HatchPatternName(string strFile, string strName, string strDesc)
            {
            if (strFile == null) strFile = "";
            if (strName == null) strName = "";
            if (strDesc == null) strDesc = "";
            _Description = strDesc;
            _FileName = strFile;
            _PatternName = strName;
            }

        #endregion

        #region "Laden und Erstellen von Objekten
        public static List<HatchPatternName> FromFile(string strFile)
            {
            List<HatchPatternName> lstHatchNames = new List<HatchPatternName>();
            if (strFile != null && strFile != "" && File.Exists(strFile))
                {
                FileStream oStream= new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                StreamReader oReader = new StreamReader(strFile, System.Text.Encoding.Default);
                // acad and acadiso files list all their patterns. Any other .pat file contributes
                // only its first named pattern, and reading stops there.
                bool IsAcadOrAcadIso = (Path.GetFileNameWithoutExtension(strFile).ToUpper() == "ACADISO" || Path.GetFileNameWithoutExtension(strFile).ToUpper() == "ACAD");

                while (true)
                    {
                    string strLine = oReader.ReadLine();
                    if (strLine == null) { }
                    else
                        {
                        strLine = strLine.Trim('\t', ' ', '\t');
                        if (strLine.Length < 2) continue;
                        if (strLine.Substring(0, 1) == ";") continue;
                        if (strLine.Substring(0, 1) == "*")
                            {
                            strLine = strLine.Substring(1);
                            string strName = "";
                            string strDesc = "";
                            if (strLine.Contains(","))
                                {
                                int intInterp = strLine.IndexOf(',');
                                strName = strLine.Substring(0, intInterp);
                                if (strLine.Length > intInterp) strDesc = strLine.Substring(intInterp + 1);
                                }
                            else strName = strLine;
                            // A header without a name, such as "*,text", adds nothing, and reading
                            // continues.
                            if (strName != "")
                                {
                                lstHatchNames.Add(new HatchPatternName(strFile, strName, strDesc));
                                // break leaves the read loop, not just this line.
                                if (IsAcadOrAcadIso) continue;
                                else break;
                                }
                            }
                        else continue;
                        }
                    if (oReader.EndOfStream) break;
                    }
                oReader.Close();
                oReader.Dispose();
                oReader = null;
                oStream.Close();
                oStream.Dispose();
                oStream = null;
                }
            return lstHatchNames;
            }
        #endregion

        /// <summary>
        /// Umwandlung in String für ToString override
        /// </summary>
        /// <returns></returns>
        public override string ToString()
            {
            if (PatternName != "" && FileName != "") return "Schraffurmuster " + PatternName + " in " + FileName;
            else if (PatternName != "") return "Schraffurmuster " + PatternName;
            else if (FileName != "") return "unbenanntes Schraffurmuster in " + FileName;
            else return "unbenanntes Schraffurmuster";
            }
        }


    #region Infos über das AutoCAD-Programm
    /// <summary>
    /// statische Klasse, die AutoCAD-Informationen liefert
    /// </summary>
    public static class AcadApp
        {
        /// <summary>
        /// Parsed with the invariant culture so '.' is the decimal separator under any locale.
        /// Example: ACADVER "18.1s" is cut to "18.1" and gives 18.1.
        /// </summary>
        private static double GetAcadRel()
            { return System.Convert.ToDouble(_AcadVer, System.Globalization.CultureInfo.InvariantCulture); }

        #region internals
        /// <summary>
        /// These initializers run on the first use of AcadApp and need a running AutoCAD host.
        /// </summary>
        private static string _AcadKey = HostApplicationServices.Current.RegistryProductRootKey;
        #endregion

        #region Eigenschaften
        private static string _AcadVer = Application.GetSystemVariable("ACADVER").ToString().Substring(0, 4); // die ersten vier Zeichen der Systemvariablen ACADVER

        private static double _AcadRel = GetAcadRel();


        /// <summary>
        /// Liefert das Host-Anwendungsservices-Objekt von AutoCAD
        /// </summary>
        public static HostApplicationServices AcadHost
            { 
            get
                {
                return HostApplicationServices.Current;
                }
            }
        /// <summary>
        /// Liefert den Window Handle des AutoCAD-Fensters - shortcut
        /// </summary>
        public static int AcadHWND
            { 
            get
                {
                return AcadIntPtr.ToInt32();
                }
            }
        /// <summary>
        /// Liefert den Installationspfad anhand der von AutoCAD selber gelieferten Zeichenfolgen aus der App
        /// </summary>
        public static string AcadInstallPath
            { 
            get
                {
                string ret = null;
 
                try
                    {
                    // null when the key or the Location value is missing or the read fails.
                    RegistryKey oRegKey = Registry.LocalMachine.OpenSubKey(_AcadKey);

                    if (oRegKey != null)
                        {
                        object oPath = oRegKey.GetValue("Location");
                        if (oPath != null) ret = oPath.ToString().AddBackSlash();
                        oRegKey.Close();
                        oRegKey = null;
                        }
                    }
                catch (System.Exception ex)
                    {
                    // wenn kein Zugriff besteht, zum Debug-Punkt springen
                    string strMsg = ex.Message;
                    }
                return ret;
                }
            }

        /// <summary>
        /// Liefert das IntPtr des AutoCAD-Fensters - shortcut
        /// </summary>
        public static IntPtr AcadIntPtr
            {
            get { return Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.Handle; }
            }
        /// <summary>
        /// Liefert den Registry-Key des AutoCAD-Applications. Der wird von HostApplicationServices geliefert
        /// z.B.  "SOFTWARE/Autodesk/AutoCAD/R16.2"
        /// </summary>
        public static string AcadKey
            { 
            get
                {
                return _AcadKey;
                }
            }
        /// <summary>
        /// Liefert den Produktnamen aus der Registry, z.B. "AutoCAD Map 3D 2008"
        /// </summary>
        public static string AcadName
            { 
            get
                {
                string ret = null;
 
                try
                    {
                    // null when the key or the value is missing; "AutoCAD" only when reading
                    // throws.
                    RegistryKey oRegKey = Registry.LocalMachine.OpenSubKey(_AcadKey);

                    if (oRegKey != null)
                        {
                        object oName = oRegKey.GetValue("ProductName");

                        if (oName != null) ret = oName.ToString();
                        oRegKey.Close();
                        oRegKey = null;
                        }
                    }
                catch (System.Exception ex)
                    {
                    // wenn kein Zugriff besteht, zum Debug-Punkt springen
                    string strMsg = ex.Message;
                    ret = "AutoCAD";
                    }
                return ret;
                }
            }

        /// <summary>
        /// Liefert die Process-Id der Standard-AutoCAD-Instanz 
        /// </summary>
        public static System.Diagnostics.Process AcadProcess
            {
            get { return Common.Windows.FindProcess("acad", AcadIntPtr); }
            }
        /// <summary>
        /// Liefert das Windows Registry Profil, das AutoCAD verwendet.
        /// Das ist eine Teilinformation des Windows Registry Key, den AutoCAD verwendet. Der AutoCAD-Registry Key ist in AcadKey enthalten.
        /// </summary>
        public static string AcadProfile
            {
            get { return SysVar.Get("CPROFILE").ToString(); }
            }
 
        public static string AcadProfileRegKey
            {
            get { return AcadKey.AddBackSlash() + "\\Profiles\\" + AcadProfile; }
            }
        /// <summary>
        /// Liefert die Release-Nummer als Zahl
        /// Anwendung: if (AcadRel >= 20.0) ...
        /// </summary>
        public static double AcadRel
            {
            get { return _AcadRel; }
            }

        public static List<string> AcadSearchPaths
            {
            get 
                {
                string strPath;
                // Resulting order: working directory, current drawing directory, support paths,
                // install path. Entries already present, compared case-insensitively, are not
                // added again.
                List<string> ret = AcadSupportPaths;
                strPath = AcadWorkPath;
                if (strPath != null) 
                    if (ret.ContainsNot(strPath)) ret.Insert(0, strPath);
                strPath = Docs.CurrentDocDir;
                if (strPath != null)
                    if (ret.ContainsNot(strPath)) ret.Insert(1, strPath);
                strPath = AcadInstallPath;
                if(strPath != null)
                    if (ret.ContainsNot(strPath)) ret.Add(strPath);
                return ret;
                }
            }

        /// <summary>
        /// Liefert die AutoCAD-SupportPaths aus der Configuration
        /// </summary>
        public static List<string> AcadSupportPaths
            {
            get 
                {
                string strExt;
                // The profile registry value is tried first, then the ACAD environment value.
                // Entries are trimmed, blanks dropped, passed through AddBackSlash and
                // deduplicated case-insensitively, so "C:\a; ;c:\A" gives one entry.
                object oObj = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\" + AcadProfileRegKey + @"\General", "ACAD", null);
                if (oObj == null) strExt = SysVar.GetEnv("ACAD");
                else strExt = oObj.ToString();
                string[] arrPaths = strExt.Split(';');
                List<string> lstRet = new List<string>();
                for (int intPath = 0; intPath < arrPaths.Length; intPath++)
                    {
                    string strPath = arrPaths[intPath].Trim();
                    if (strPath != "" && (strPath = strPath.AddBackSlash()).Length > 0)
                        {
                        if (lstRet.ContainsNot(strPath)) lstRet.Add(strPath);
                        }
                    }
                return lstRet;
                }
            }

        private static bool ContainsNot(this List<string> lstPaths, string strPath)
            {
            // An empty list always yields true; the comparison ignores case through ToUpper.
            return (lstPaths.Count == 0 || (!lstPaths.Any(strThis => strThis.ToUpper() == strPath.ToUpper())));
            }

        /// <summary>
        /// Liefert die Version des aktuellen AutoCAD-Programms (die ersten vier Zeichen von ACADVER). Beispiel: "18.0", "18.1", ...
        /// </summary>
        public static string AcadVer
            { 
            get 
                {
                return _AcadVer; 
                }
            }
        /// <summary>
        /// Liefert das Hauptfenster des AutoCAD-Fensters - shortcut
        /// </summary>
        public static Window AcadWin
            {
            get { return Autodesk.AutoCAD.ApplicationServices.Application.MainWindow; }
            }

        /// <summary>
        /// Liefert den AutoCAD WorkPath, also das Verzeichnis, in dem sich der Requestor aufhält und von dem aufgerufen wird.
        /// </summary>
        public static string AcadWorkPath
            {
            get 
                {
                // Read on every access because the process directory can change while AutoCAD
                // runs.
                string strPath = System.IO.Directory.GetCurrentDirectory();
                return (strPath != null) ? strPath.AddBackSlash() : null;
                }
            }
        /// <summary>
        /// Feststellen, ob AutoCAD auf Isometric Shx or normale ShxFonts gestellt ist. 
        /// </summary>
        public static bool AcadUsesIsometric
            {
            // MEASUREMENT 1 (metric) gives true, 0 gives false.
            get 
                { return (short)SysVar.Get("MEASUREMENT") == 1; }// <-- So einfach geht das ganze - von ganz alt...
            }

        #endregion

        #region Funktionen/Operationen in verschiedenen Bereichen

        /// <summary>
        /// Stellt den Focus pointerabhängig auf das AutoCAD-Pläsir
        /// </summary>
        public static void SetFocusToAutoCAD()
            {
            Common.Windows.SetFocusToPointer(AcadIntPtr);
            }

        /// <summary>
        /// Titelzeile setzen
        /// - Classname aus Spy: Acad_Doc_Class_Name, Title Doc->Acad: Document Name (Model) - AutoCAD WS 2006
        /// </summary>
        public static void SetAcadCaption(string strTitle)
            {
            AcadWin.Text = strTitle;
            }

        #endregion
        }
    #endregion

    #region Progress-Schiene

    /// <summary>
    /// One meter shared by all callers in the process.
    /// </summary>
    public static class Progress
        {
        static private ProgressMeter _PM;

        #region Eigenschaften

        /// <summary>
        /// Also false once the meter has been disposed elsewhere.
        /// </summary>
        public static bool Active
            { get { return (_PM != null && _PM.IsDisposed == false); } }

        #endregion

        #region Operationen - Methoden

        public static void Start(string strPrompt, int intMax)
            {
            // An active meter is reused, so a second Start resets the limit of the same meter
            // instead of nesting.
            if (!Active) _PM = new ProgressMeter();
            _PM.SetLimit(intMax);
            if (strPrompt == null) _PM.Start();
            else _PM.Start(strPrompt);
            }

        public static bool Continue()
            { 
            // false before Start or after Stop, so loops can use it as a keep-going flag.
            bool bActive = Active;
            if(bActive) _PM.MeterProgress();
            return bActive;
            }

        public static void Stop()
            {
            // Calling Stop again, or before Start, does nothing.
            if (Active)
                {
                _PM.Stop();
                _PM.Dispose();
                _PM = null;
                }
            }
        
        #endregion
        }
    #endregion
    }
