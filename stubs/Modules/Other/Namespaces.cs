// Stand-in for suite namespaces that Cashiering imports (agency extensions, CS, utilities).
namespace Welririx.IS.Agency
{
    public class AgencyPageExtension
    {
    }
}

namespace Welririx.IS.AgencyPages
{
    internal static class AgencyPagesNamespace
    {
    }
}

namespace Welririx.CS
{
    internal static class CSNamespace
    {
    }
}

namespace Welririx.Utlities
{
    internal static class UtlitiesNamespace
    {
    }
}

namespace Welririx.Utlities.RMSubject
{
    internal static class RMSubjectNamespace
    {
    }
}
