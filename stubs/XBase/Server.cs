// Stand-in for the xBase table server that braraVia.Common.DBServer drives (on Windows a COM server):
// opens dBase III tables; DBServer calls its members by name.
using System;

namespace XBase
{
    public class Server
    {
        public Table Open(string strFile, bool isExclusive)
        {
            return new Table(strFile);
        }
    }
}
