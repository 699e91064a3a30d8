/*
 * JSON helpers over HttpClient built on Newtonsoft.Json. One serializes an object and posts it as
 * a UTF-8 application/json body; the other reads a response body and deserializes it into the
 * requested type.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GarlaVia
{
    public static class HttpClientExtensions
    {
        public static async Task<HttpResponseMessage> PostJsonAsync(this HttpClient client, Uri requestUri, object payload)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            // A null payload is posted as an empty JSON object rather than as null.
            string payloadJson = payload != null
                ? JsonConvert.SerializeObject(payload, Formatting.None)
                : "{}";

            return await client.PostAsync(requestUri, new StringContent(payloadJson, Encoding.UTF8, "application/json"));
        }

        public static async Task<T> ReceiveJsonAsync<T>(this HttpResponseMessage response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            string responseString = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(responseString);
        }
    }
}
