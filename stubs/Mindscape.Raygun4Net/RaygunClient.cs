// Stand-in for Mindscape.Raygun4Net (crash reports to a web service; not served by NuGet). The program names only the namespace and calls nothing in it, so this holds the library's client class with no members.
namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
    }
}
