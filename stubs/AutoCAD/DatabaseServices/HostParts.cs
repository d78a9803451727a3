// Stand-in for AutoCAD (not Autodesk code): the host's services to the database: product registry key, working database.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        public static Database WorkingDatabase { get; set; }
        public virtual string RegistryProductRootKey => @"Software\Autodesk\AutoCAD\R" + ApplicationServices.Application.Release + @"\ACAD-A001:407";
    }
}
