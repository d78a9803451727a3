/*
 * Hashtable keyed by AutoCAD ObjectId, with a read-only typed indexer that hands stored values
 * back as doubles.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections;

namespace braraVia.AutoCAD
{
    public class PolygonAreaCollections : Hashtable
    {
        public double this[ObjectId oObj]
        {
            get
            {
                if (ContainsKey(oObj))
                    return System.Convert.ToDouble(base[oObj]);
                else
                    return 0;
            }
        }
    }
}
