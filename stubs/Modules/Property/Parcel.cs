// Stand-in for the Property module's parcel component that Cashiering's parcel popup lists and its internal charge search reads.
using Welririx.Core.Business;

namespace Welririx.Property
{
    public class Parcel : Component
    {
        public int ParcelKey { get; set; }
        public string ParcelID { get; set; }
    }

    public class ParcelCollection : ComponentCollection<Parcel>
    {
    }
}
