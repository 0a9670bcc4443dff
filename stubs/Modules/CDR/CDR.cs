// Stand-in for the CDR module's product families and applications that Cashiering calls.
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Search;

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
        public string ApplicantName { get; set; }
        public ApplicationGroup ApplicationGroup { get { return GetRelated<ApplicationGroup>("ApplicationGroup"); } set { SetRelated("ApplicationGroup", value); } }
        public Welririx.Property.IAddress Address { get { return GetRelated<Welririx.Property.IAddress>("Address"); } set { SetRelated("Address", value); } }
    }

    public class ApplicationFee : Component
    {
        public int ApplicationFeeKey { get; set; }
        public IApplication Application { get { return GetRelated<IApplication>("Application"); } set { SetRelated("Application", value); } }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public bool IsPaid { get; set; }
    }

    public class ApplicationFeeCollection : ComponentCollection<ApplicationFee>
    {
    }

    public class ApplicationGroup : Component
    {
        public int ApplicationGroupKey { get; set; }
        public string ApplicationGroupName { get; set; }
        public CDRProductFamily CDRProductFamily { get; set; }
    }

    public class ApplicationGroupCollection : ComponentCollection<ApplicationGroup>
    {
    }

    /// <summary>Picks an application group of the family (0: any) whose name starts with the filter.</summary>
    public class ApplicationGroupPopupApplet : GenericSearchApplet
    {
        public Result InitView(bool modal, CDRProductFamily family, string filter)
        {
            return Show("Welririx.CDR.ApplicationGroup", "ApplicationGroup.ApplicationGroupName",
                g => (family == 0 || ((ApplicationGroup)g).CDRProductFamily == family) && ((ApplicationGroup)g).ApplicationGroupName.StartsWith(filter ?? ""), "ApplicationGroup.ApplicationGroupName");
        }
    }
}

namespace Welririx.CDR.Building
{
    public class BuildingApplication : Welririx.Core.Business.Component
    {
        public int BuildingApplicationKey { get; set; }
        public string ApplicationNumber { get; set; }
    }
}
