// Stand-in for the CDR module's product families and applications that Cashiering calls.
using Welririx.Core.Business;

namespace Welririx.CDR
{
    public enum CDRProductFamily
    {
        Building = 1,
        License = 2,
        CodeEnforcement = 3,
        Planning = 4,
        Project = 5,
        TradeLicense = 6,
        Use = 7,
        BUILDINGAPPLICATION = Building,
        LICENSEAPPLICATION = License,
        CASE = CodeEnforcement,
        PLANNINGAPPLICATION = Planning,
        PROJECTAPPLICATION = Project,
        TRADELICENSE = TradeLicense,
        USEAPPLICATION = Use
    }

    public interface IApplication : IComponent
    {
        int ApplicationKey { get; set; }
        string ApplicationNumber { get; }
        CDRProductFamily CDRProductFamily { get; }
        int CDRProductFamilyApplicationKey { get; }
    }

    public class Application : Component, IApplication
    {
        public int ApplicationKey { get; set; }
        public string ApplicationNumber { get; set; }
        public CDRProductFamily CDRProductFamily { get; set; }
        public int CDRProductFamilyApplicationKey { get; set; }
    }
}
