using System;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Enthält Methoden um Typen zu lesen
    /// </summary>
    public static class GeometryTypeReader
    {
        /// <summary>
        /// Liest den GeometryTyp aus einem String.
        /// </summary>
        /// <param name="strType">GeometryTyp als string kodiert</param>
        /// <returns>die GeometryTyp-Definition oder UndefinedOrFolder wenn der Typ nicht enthalten ist</returns>
        public static GeometryType Get(string strType)
        {
            try
            {
                switch (strType)
                {
                    case "1":
                        return GeometryType.Polygon;
                    case "2":
                        return GeometryType.Polyline;
                    case "3":
                        return GeometryType.Block;
                    default:
                        return GeometryType.UndefinedOrFolder;
                }
            }
            catch
            {
                return GeometryType.UndefinedOrFolder;
            }
        }

        /// <summary>
        /// Liest den GeometryTyp aus einem integer
        /// </summary>
        /// <param name="nType">GeometryTyp als integer kodiert</param>
        /// <returns>die GeometryTyp-Definition oder UndefinedOrFolder wenn der Typ nicht enthalten ist</returns>
        public static GeometryType Get(int nType)
        {
            try
            {
                switch (nType)
                {
                    case 1:
                        return GeometryType.Polygon;
                    case 2:
                        return GeometryType.Polyline;
                    case 3:
                        return GeometryType.Block;
                    default:
                        return GeometryType.UndefinedOrFolder;
                }
            }
            catch
            {
                return GeometryType.UndefinedOrFolder;
            }
        }

        /// <summary>
        /// Gibt den String zurück der zur entsprechenden Codierung des GeometryTypes gehört
        /// </summary>
        /// <param name="nType">Der GeometryType</param>
        /// <returns>String der GeometryType-Kodierung</returns>
        public static string Get(GeometryType nType)
        {
            switch (nType)
            {
                case GeometryType.Polygon:
                    return "Fläche";
                case GeometryType.Polyline:
                    return "Linie";
                case GeometryType.Block:
                    return "Symbol";
                case GeometryType.UndefinedOrFolder:
                    return "Ordner";
                case GeometryType.Point:
                    return "Punkt";
                default: return "";
            }
        }
    }
}
