namespace braraVia.StadtCAD
{
    /// <summary>
    /// Im Programm verwendete Geometrietypen, die den Typen eines SCO-Objekt entsprechen
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// Noch nicht definiert
        /// </summary>
        None = 0,
    /// <summary>
    /// Ist ein Ordner, im Gegensatz zu den übrigen Enumwerten, die reinen BitFlags-Charakter haben
    /// </summary>
    UndefinedOrFolder = 1,
        /// <summary>
        /// Eine Fläche
        /// </summary>
        Polygon = 2,
        /// <summary>
        /// Eine Linie
        /// </summary>
        Polyline = 4,
        /// <summary>
        /// Ein Symbol
        /// </summary>
        Block = 8,
        /// <summary>
        /// Für spätere Erweiterungen, gehört zur Zeit im Workflow zu UndefinedOrFolder
        /// </summary>
        Point = 16
    }

    /// <summary>
    /// Möglicher Prüfstatus eines Elements
    /// </summary>
    public enum ScDataState
    {
        /// <summary>
        /// Alles in Ordnung
        /// </summary>
        CorrectData = 0,
    /// <summary>
    /// Kein XData vorhanden
    /// </summary>
    NoScCode = 1,
    /// <summary>
    /// Das erste Element ist nicht als der SynCity-String erkennbar.
    /// </summary>
    EmptyCodeString = 2,
    /// <summary>
    /// XData vorhanden, aber kein Profil-Teil vorhanden
    /// </summary>
    NoScProf = 4,
    EmptyProfString = 8,
    /// <summary>
    /// Vorhandenes Profil konnte nicht mehr gefunden werden. Prüfung kann nicht erfolgen.
    /// </summary>
    ProfileNotFound = 16,
    /// <summary>
    /// Ein Objekt-Element kann nicht mehr gefunden werden, Umstrukturierung notwendig.
    /// </summary>
    ObjectNotFound = 32
    }
}
