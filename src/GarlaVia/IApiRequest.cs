/*
 * Contract for requests that carry the client application name and build number.
 */
using GarlaVia.Model;
using Newtonsoft.Json;
using System.Net.Http;

namespace GarlaVia
{
    public interface IApiRequest
    {
        string ClientApplication { get; set; }
        int ClientBuild { get; set; }
    }
}
