using System.Reflection;

// ApplicationPaths builds the user's data folder from these two names.
[assembly: AssemblyCompany("Contoso")]
[assembly: AssemblyProduct("Vision Manager")]
