// Stand-in for the Property module's property component, on its parcel, that Cashiering's property popup lists and its internal charge search reads.
using Welririx.Core.Business;

namespace Welririx.Property
{
    public class PropertyInformation : Component
    {
        public int PropertyInformationKey { get; set; }
        public string PropertyID { get; set; }
        public Parcel Parcel { get { return GetRelated<Parcel>("Parcel"); } set { SetRelated("Parcel", value); } }
    }

    public class PropertyInformationCollection : ComponentCollection<PropertyInformation>
    {
    }
}
