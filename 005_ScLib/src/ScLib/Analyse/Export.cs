/*
 * Exports drawing data into dBase (.dbf) tables, each built by copying a template table from the
 * product database directory and then filling it. CreateDatabase copies the template to the target
 * path and opens it through DBServer. ExportToDbf and ReportSummaryDatabase empty that table,
 * append one record per item while a progress meter runs, then close it and destroy the DBServer
 * instance. ReportSummary gathers sorted ScCode data for the statistic overview, and the overlap
 * export reshapes OV/O1/O2/AREA records into rows written to an OVL_ table in the drawing data
 * directory. When there is nothing to export, the target file is deleted and null is returned.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;
using braraVia.Properties;
using braraVia.StadtCAD;
using Convert = braraVia.AutoCAD.Convert;

namespace braraVia.Analyse
{
  public static class Export
  {
    #region DBF

    /// <summary>
    /// Returns an opened database handle or null. Null in DBF mode means a message box was shown,
    /// or DBServer failed to start or open the file. Callers that get a handle must close it and
    /// call DBServer.DestroyInstance.
    /// </summary>
    public static object CreateDatabase( string strTable, string strDestFile )
    //... Die Funktion kopiert die strTable.dbf aus dem Datenbankverzeichnis nach strDestFile. Die Funktion liefert die Datenbank zurück.
    {
      object db = null;
      string dir = "";

      // Only null falls back to the current drawing here, while ExportToDbf also treats an empty
      // string this way.
      if ( strDestFile == null ) strDestFile = AutoCAD.Docs.CurrentFile;
      // The extension check is upper-cased, so ".dbf", ".Dbf" and ".DBF" all keep the given name.
      if ( Path.GetExtension( strDestFile ).ToUpper() == ".DBF" )
      {
        var fi = new FileInfo( strDestFile );
        dir = fi.Directory.FullName;
        if ( dir == "" )
          return null;
        if ( fi.Name == "" )
          return null;
      }
      else
      {
        // Any other extension is swapped for .dbf, and the directory is taken from the adjusted
        // path.
        strDestFile = FileSystem.FileNameReplaceExtension( strDestFile, ".dbf" );
        dir = Path.GetDirectoryName( strDestFile );
      }

      // The old target is removed first, so a locked or read-only file is reported here and
      // nothing is copied.
      if ( File.Exists( strDestFile ) )
      {
        try
        {
          File.Delete( strDestFile );
        }
        catch
        {
          MsgBox.ShowError( "Ich kann die Tabelle " + strDestFile + " nicht überschreiben, " + ScProduct.ScUserName + "!\nBitte stellen Sie sicher, dass Sie im Zielverzeichnis " + dir + " Schreibrechte besitzen.\nSollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist und versuchen Sie den Vorgang erneut!", "" );
          return null;
        }
      }
      // The template is the table name plus ".dbf", appended directly to ScProduct.ScProductDb.
      string strSource = ScProduct.ScProductDb + strTable + ".dbf";

      if ( File.Exists( strSource ) )
      {
        if ( !Directory.Exists( dir ) )
        {
          // Creating the directory and copying share one try, so either failure gives the same
          // message and null.
          try
          {
            Directory.CreateDirectory( dir );
            File.Copy( strSource, strDestFile );
          }
          catch
          {
            MsgBox.ShowError( "Ich konnte die Tabelle " + strDestFile + " nicht erstellen, " + ScProduct.ScUserName + "!\nBitte stellen Sie sicher, dass Sie im Zielverzeichnis " + dir + " Schreibrechte besitzen.\nSollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist und versuchen Sie den Vorgang erneut!", "" );
            return null;
          }
        }
        else
        {
          try
          {
            File.Copy( strSource, strDestFile, true );
          }
          catch
          {
            MsgBox.ShowError( "Ich konnte die Tabelle " + strDestFile + " nicht erstellen, " + ScProduct.ScUserName + "!\nBitte stellen Sie sicher, dass Sie im Zielverzeichnis " + dir + " Schreibrechte besitzen.\nSollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist und versuchen Sie den Vorgang erneut!", "" );
            return null;
          }
        }

        // The copy is checked before opening, so a copy that silently left no file is reported
        // instead of opened.
        if ( File.Exists( strDestFile ) )
        {
          //... Exportdatei erzeugen
          try
          {
            // OpenDb runs only if CreateInstance succeeded. If it returns false, db stays null and
            // no message is shown.
            if ( DBServer.CreateInstance() )
              if ( ( db = DBServer.OpenDb( strDestFile ) ) == null )
                MsgBox.ShowError( "Ich konnte die Tabelle " + strDestFile + " nicht öffnen, " + ScProduct.ScUserName + "!\nBitte stellen Sie sicher, dass Sie im Zielverzeichnis " + dir + " Schreibrechte besitzen.\nSollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist und versuchen Sie den Vorgang erneut!", "" );
          }
          catch ( System.Exception e )
          {
            // Exceptions while opening go to DBServer.Error, and db stays null.
            DBServer.Error( e );
          }
        }
        else
        {
          MsgBox.ShowError( "Ich konnte die Tabelle " + strDestFile + " nicht erstellen, " + ScProduct.ScUserName + "!\nBitte stellen Sie sicher, dass Sie im Zielverzeichnis " + dir + " Schreibrechte besitzen.\nSollte diese Datei vorhanden sein, stellen Sie bitte sicher, dass diese Datei nicht in Benutzung ist und versuchen Sie den Vorgang erneut!", "" );
        }
      }
      else
      {
        // A missing template is reported as a broken installation, and null is returned.
        MsgBox.ShowError( "Ich kann eine wichtige Datenbank im DBK-Verzeichnis nicht finden, " + ScProduct.ScUserName + "!\nBitte installieren Sie " + Resources.ProductName + " erneut!", "" );
      }
      return db;
    }

    /// <summary>
    /// Writes lstData into a copy of the strTable template and returns the path used, or null when
    /// lstData is empty. strExtension is inserted before ".dbf" only when the target has no .dbf
    /// extension, e.g. "_stat_ov" gives a name ending in "_stat_ov.dbf".
    /// </summary>
    public static string ExportToDbf( string strDestFile, string strTable, DataRecords lstData, string strExtension = "" )
    {
      if ( strDestFile == null || strDestFile == "" ) strDestFile = AutoCAD.Docs.CurrentFile;
      if ( Path.GetExtension( strDestFile ).ToUpper() != ".DBF" ) strDestFile = FileSystem.FileNameReplaceExtension( strDestFile, strExtension + ".dbf" );

      if ( lstData.Count > 0 )
      {
        object db = CreateDatabase( strTable, strDestFile );

        if ( db != null )
        {
          //... Datenbank leeren
          if ( DBServer.Count( db ) > 0 )
            while ( DBServer.NotEOF( db ) )
            {
              // The template copy may already hold records. Each is marked deleted and the cursor
              // moves on until EOF, so only the new rows stay active.
              DBServer.Delete( db );
              DBServer.Skip( db );
            }

          //... Daten der Tabelle (lst) in die Datenbank speichern
          var acPm = new ProgressMeter();
          acPm.Start( "Ich exportiere " + lstData.Count + " Datensätze in die Datenbank: " );
          acPm.SetLimit( lstData.Count );
          foreach ( DataRecord rec in lstData )
          {
            acPm.MeterProgress();
            //... neuen DataSatz speichern
            DBServer.Append( db, rec );
          }
          // Close comes before DestroyInstance, which ends the instance started in CreateDatabase.
          DBServer.Close( db );
          DBServer.DestroyInstance();
          acPm.Stop();
          acPm.Dispose();
        }
      }
      else
      {
        // With no data, a stale table from an earlier export is removed. Delete errors are
        // ignored, and the result is still null.
        if ( File.Exists( strDestFile ) )
        {
          try
          {
            File.Delete( strDestFile );
          }
          catch
          {
          }
        }

        strDestFile = null;
      }
      return strDestFile;
    }

    #endregion DBF

    #region Statistic

    /// <summary>
    /// Reads ScObj.GetScCode for every id, skips ids without data, and sorts the list by Comb using
    /// Common.Convert.CompareTo with false as the third argument.
    /// </summary>
    public static ScCodes ReportSummary( ObjectId[] arrObjects )
    {
      var lstMain = new ScCodes();
      var acPm = new ProgressMeter();
      acPm.Start( "Ich analysiere " + arrObjects.Length + " " + Resources.ProductName + "-Objekte: " );
      acPm.SetLimit( arrObjects.Length );

      foreach ( ObjectId id in arrObjects )
      {
        acPm.MeterProgress();
        var scData = ScObj.GetScCode( id );
        if ( scData != null )
          lstMain.Add( scData );
      }
      acPm.Stop();
      acPm.Dispose();
      lstMain.Sort(
        delegate ( ScCode Obj1, ScCode Obj2 )
        {
          return Common.Convert.CompareTo( Obj1.Comb, Obj2.Comb, false );
        } );
      return lstMain;
    }

    public static ScCodes ReportSummary()
    {
      var lstMain = new ScCodes();
      // All objects matching Filter.AllScObj are selected. A failed or empty selection returns an
      // empty list.
      PromptSelectionResult psr = AutoCAD.Docs.CurrentEd.SelectAll( new SelectionFilter( Filter.AllScObj ) );
      if ( psr != null && psr.Status == PromptStatus.OK && psr.Value.Count > 0 )
        lstMain = ReportSummary( psr.Value.GetObjectIds() );
      return lstMain;
    }

    /// <summary>
    /// The name always gets "_stat_ov.dbf" via FileNameReplaceExtension, even when a .dbf path is
    /// passed. A null arrObjects analyses every matching object in the drawing.
    /// </summary>
    public static string ReportSummaryDatabase( string strDestFile, ObjectId[] arrObjects = null )
    {
      //... mit entsprechender Filserweiterung speichern
      if ( strDestFile == null ) strDestFile = AutoCAD.Docs.CurrentFile;
      strDestFile = FileSystem.FileNameReplaceExtension( strDestFile, "_stat_ov.dbf" );

      //... Objekte zählen
      ScCodes lst;
      if ( arrObjects == null )
        lst = ReportSummary();
      else
        lst = ReportSummary( arrObjects );

      if ( lst.Count > 0 )
      {
        object db = CreateDatabase( "statistic_overview", strDestFile );

        if ( db != null )
        {
          //... Datenbank leeren
          if ( DBServer.Count( db ) > 0 )
            while ( DBServer.NotEOF( db ) )
            {
              DBServer.Delete( db );
              DBServer.Skip( db );
            }

          //... Felder des Profils ProductCode mit den legalen (RECHT) und wirklichen Rechten (RECHT2)
          var arrProfCodeFields = new[] { "RECHT", "RECHT2" };
          //... Daten für die Tabelle
          DataRecord fields;

          var acPm = new ProgressMeter();
          acPm.Start( "Ich exportiere " + lst.Count + " Datensätze in die Datenbank: " );
          acPm.SetLimit( lst.Count );

          string strLeg1;
          string strLeg2;
          string strProfName;
          string strObjName;
          foreach ( ScCode Data in lst )
          {
            acPm.MeterProgress();
            //... Daten der Statistik
            var obj = new ScObj( Data );

            //... ScDatensätze
            var DBData = new DataRecord();

            //... Objektprofil ermitteln
            var prof = ObjectProfiles.Installed[Data.Prof];
            // With an unknown profile, names become "Unbekannt..." placeholders and both legal
            // columns stay empty.
            if ( prof != null )
            {
              //... Profilname bekannt
              strProfName = prof.Name;

              //... Profilattribute des Objekttypes ermitteln
              fields = ObjectManager.FieldsGet( Data.Prof, Data.Code, arrProfCodeFields );
              // No field record for this profile and code means no legal requirement, so LEG1 and
              // LEG2 stay empty.
              if ( fields == null )
              {
                //... Dew Objekte haben keine gesetzlichen Vorgaben
                strLeg1 = "";
                strLeg2 = "";
              }
              else
              {
                //... DEW Objekte sind Pflicht
                strLeg1 = fields[arrProfCodeFields[0]].ToString();
                strLeg2 = fields[arrProfCodeFields[1]].ToString();
              }

              // An object that does not resolve keeps its code visible in the placeholder name.
              if ( obj.IsValid )
                strObjName = obj.Name;
              else
                strObjName = "Unbekanntes Objekt: " + Data.Code;
            }
            else
            {
              strProfName = "Unbekanntes Objektprofil: " + Data.Prof;
              strObjName = "Unbekanntes Objekt: " + Data.Code;
              strLeg1 = "";
              strLeg2 = "";
            }

            //... Datensatz bauen
            DBData.Add( "PROF_ID", Data.Prof );
            DBData.Add( "PROF_NAME", strProfName );
            DBData.Add( "SC_ID", Data.Code );
            DBData.Add( "SC_NAME", strObjName );
            DBData.Add( "CODE_SC7", Data.Comb );
            // Topology is taken from the ScObj whether or not the profile was found.
            DBData.Add( "TOPOL", obj.Topology );
            DBData.Add( "LEG1", strLeg1 );
            DBData.Add( "LEG2", strLeg2 );
            // NUMBOFENT is the Count carried by the summary entry.
            DBData.Add( "NUMBOFENT", Data.Count );

            //... neuen DatenSatz speichern
            DBServer.Append( db, DBData );
          }
          DBServer.Close( db );
          DBServer.DestroyInstance();
          acPm.Stop();
          acPm.Dispose();
        }
      }
      else
      {
        if ( File.Exists( strDestFile ) )
        {
          try
          {
            File.Delete( strDestFile );
          }
          catch
          {
          }
        }

        strDestFile = null;
      }
      return strDestFile;
    }

    /// <summary>
    /// Writes already prepared records into the statistic_overview template with the "_stat_ov"
    /// suffix.
    /// </summary>
    public static string ReportSummaryDatabase( string strDestFile, DataRecords lstData )
    {
      return ExportToDbf( strDestFile, "statistic_overview", lstData, "_stat_ov" );
    }

    #endregion Statistic

    #region Überlappungen

    /// <summary>
    /// Returns true when the file is absent afterwards. Delete errors are swallowed and the result
    /// comes from checking again, so a locked file gives false.
    /// </summary>
    public static bool ExportOverlapTableDelete( string strFile = null )
    {
      if ( strFile == null ) strFile = ExportOverlapTableName();
      if ( !File.Exists( strFile ) ) return true;
      try
      {
        File.Delete( strFile );
      }
      catch
      { }
      if ( !File.Exists( strFile ) ) return true;
      return false;
    }

    /// <summary>
    /// Upper-cases the drawing name and replaces every character that is not a letter or digit with
    /// "_". E.g. "Plan 1-A.dwg" becomes "PLAN_1_A", giving "OVL_PLAN_1_A.dbf". The data directory
    /// path is prepended with no separator added.
    /// </summary>
    public static string ExportOverlapTableName()
    {
      string strName = Path.GetFileNameWithoutExtension( AutoCAD.Docs.CurrentFile ).ToUpper();
      string strTable = "";
      foreach ( char c in strName.ToCharArray() )
      {
        if ( char.IsLetter( c ) || char.IsNumber( c ) )
          strTable = strTable + c;
        else
          strTable += "_";
      }
      return Projects.GetDrawingDataDir( AutoCAD.Docs.CurrentFile ) + "OVL_" + strTable + ".dbf";
    }

    /// <summary>
    /// Builds one output row per input record in the same order, then exports it. Returns the table
    /// path, or null after deleting the old table when the input is null or empty.
    /// </summary>
    public static string ExportOverlapTable( DataRecords lstData )
    {
      if ( lstData != null && lstData.Count > 0 )
      {
        var ovl = new DataRecords();

        var acPm = new ProgressMeter();
        acPm.Start( "Ich stelle die Daten von " + lstData.Count + " Ergebnisflächen zusammen: " );
        acPm.SetLimit( lstData.Count );

        foreach ( DataRecord rec in lstData )
        {
          acPm.MeterProgress();

          var data = new DataRecord();
          string strHOvl = rec["OV"].ToString();
          string strHO1 = rec["O1"].ToString();
          string strHO2 = rec["O2"].ToString();
          double dblArea = System.Convert.ToDouble( rec["AREA"] );

          // If either handle is empty, the row only keeps the negated area and the overlap handle.
          // E.g. AREA 12.5 becomes -12.5, while complete rows store 12.5.
          if ( strHO1 == "" || strHO2 == "" )
          {
            // Platzhalter für DEW Verschiebedaten
            data.Add( "AREA", -1 * Math.Abs( dblArea ) );
            data.Add( "HANDLE_OVL", strHOvl );
          }
          else
          {
            // normaler Datensatz
            data.Add( "AREA", Math.Abs( dblArea ) );
            data.Add( "HANDLE_OVL", strHOvl );
            data.Add( "HANDLE_P1", strHO1 );
            data.Add( "HANDLE_P2", strHO2 );

            // Both handles are turned back into ObjectIds so that code, profile id, profile name
            // and type name can be read for each side.
            var s1 = new ScObj( Convert.HandleToObjectId( strHO1 ) );
            var s2 = new ScObj( Convert.HandleToObjectId( strHO2 ) );

            data.Add( "CODE_NR_P1", s1.ScData.Code );
            data.Add( "CODE_NR_P2", s2.ScData.Code );

            data.Add( "ID_P1", s1.ScData.Prof );
            data.Add( "ID_P2", s2.ScData.Prof );
            data.Add( "PROFILE_P1", ObjectProfiles.NameOf( s1.ScData.Prof ) );
            data.Add( "PROFILE_P2", ObjectProfiles.NameOf( s2.ScData.Prof ) );
            data.Add( "TYPUS_P1", s1.Name );
            data.Add( "TYPUS_P2", s2.Name );
          }

          ovl.Add( data );
        }
        acPm.Stop();
        acPm.Dispose();

        // The name already ends in .dbf, so the empty suffix is never used. Because ovl has one
        // row per input record, the table is written rather than deleted.
        return ExportToDbf( ExportOverlapTableName(), "OVL", ovl, "" );
      }
      // Empty input also clears the table from an earlier run.
      ExportOverlapTableDelete();
      return null;
    }

    #endregion Überlappungen
  }
}
