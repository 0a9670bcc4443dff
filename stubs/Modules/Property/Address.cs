// Stand-in for the Property module's address component that Cashiering's address search reads.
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
    }

    public class Address : Component, IAddress
    {
        public int AddressKey { get; set; }
        public string StreetNumber { get; set; }
        public string StreetName { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
    }
}
