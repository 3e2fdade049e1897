/*
 * Two web services that answer Ping with "pong"; only OrderService declares conformance to WS-I
 * Basic Profile 1.1.
 */
using System.Web.Services;

namespace Demo.Services
{
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class OrderService : WebService
    {
        [WebMethod]
        public string Ping()
        {
            return "pong";
        }
    }

    public class LegacyService : WebService
    {
        [WebMethod]
        public string Ping()
        {
            return "pong";
        }
    }
}
