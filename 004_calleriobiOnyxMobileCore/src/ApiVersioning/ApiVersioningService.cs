/*
 * Builds a query fragment, e.g. "6" and "2" give "api-version=6.2".
 */
namespace callerio.biOnyx.Mobile.Core.ApiVersioning
{
    public class ApiVersioningService
    {
        public string AttachApiVersioning(string apiVersionMajor, string apiVersionMinor)
        {
            return "api-version=" + apiVersionMajor + "." + apiVersionMinor;
        }
    }
}
