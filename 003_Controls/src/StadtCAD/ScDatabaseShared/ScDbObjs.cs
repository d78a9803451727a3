using System;
using System.Collections.Generic;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Liste von Datenbankobjekten
    /// </summary>
    public class ScDbObjs : List<ScDbObj>
    {
        /// <summary>
        /// Die Objekte ohne übergeordneten Code
        /// </summary>
        public ScDbObjs ItemsAtRoot { get { return Select(o => o.AtRoot); } }

        /// <summary>
        /// Gibt die Objekte zurück, die unter dem Code strParent liegen
        /// </summary>
        public ScDbObjs GetItems(string strParent)
        {
            return Select(o => o.Parent == strParent);
        }

        /// <summary>
        /// Ersetzt den Inhalt durch die Objekte aus lstOther
        /// </summary>
        public void CopyFrom(ScDbObjs lstOther)
        {
            Clear();
            AddRange(lstOther);
        }

        private ScDbObjs Select(Predicate<ScDbObj> oMatch)
        {
            ScDbObjs lstResult = new ScDbObjs();
            lstResult.AddRange(FindAll(oMatch));
            return lstResult;
        }
    }
}
