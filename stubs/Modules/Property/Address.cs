// Stand-in for the Property module's address component, on its property, that Cashiering's address search reads.
using Welririx.Core.Business;

namespace Welririx.Property
{
    public interface IAddress : IComponent
    {
        int AddressKey { get; set; }
        string StreetNumber { get; set; }
        string StreetName { get; set; }
        string City { get; set; }
        string ZipCode { get; set; }
        PropertyInformation PropertyInformation { get; set; }
    }

    public class Address : Component, IAddress
    {
        public int AddressKey { get; set; }
        public string StreetNumber { get; set; }
        public string StreetName { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public PropertyInformation PropertyInformation { get { return GetRelated<PropertyInformation>("PropertyInformation"); } set { SetRelated("PropertyInformation", value); } }
    }
}
