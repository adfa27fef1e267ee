/*
 * Sends one HTTP request to the app's server and returns the response body as a string. The
 * relative path is joined to App.serverAddress, optional parameters become an escaped query
 * string, headers are copied onto the request, and an optional body is sent as UTF-8 JSON. The
 * body comes back only for status 200 or 201. Any other status, and any exception inside the try,
 * yields an empty string, so an empty result cannot be told apart from an empty successful reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BuckShot.Models;
using ModernHttpClient;

namespace BuckShot.Services
{
    public class RestBase
    {
        /// <summary>
        /// This is used below as the media type of the request body, not as an Accept header.
        /// </summary>
        public const string REQUEST_HEADER_ACCEPT = "application/json";
        public const String MSG_ERROR_PREFIX = "Error:";

        /// <summary>
        /// isPost picks POST over GET, and a null headers, parameters or body is skipped. URLin is
        /// appended to the server address as is, with no separator added between them.
        /// </summary>
        public static async Task<string> restful(string URLin, List<KeyValue> headers, List<KeyValue> parameters, string body, bool isPost = false)
        {
            string URL = App.serverAddress + URLin;
            System.Console.WriteLine("Restful - initial url: " + URL);
            if (parameters != null)
            {
                // Each pair adds key=value& and the last character is then cut. Pairs a=1 and b=2
                // give ?a=1&b=2, while an empty list leaves only ?, which the cut removes, so
                // nothing is appended.
                string moreparams = "?";
                foreach (KeyValue param in parameters)
                {
                    // EscapeDataString percent-encodes reserved characters, so a space becomes
                    // %20. A null key or value throws here, before the try, so the caller gets the
                    // exception rather than an empty string.
                    moreparams += Uri.EscapeDataString(param.Key) + "=" + Uri.EscapeDataString(param.Value) + "&";
                }
                moreparams = moreparams.Substring(0, moreparams.Length - 1);
                URL += moreparams;
            }
            System.Console.WriteLine("Restful - url with params: " + URL);
            if (headers != null)
            {
                System.Console.WriteLine("Restful - headers:");
                foreach (KeyValue header in headers)
                {
                    // Only header names are logged; values are masked.
                    System.Console.WriteLine(header.Key + ": ***");
                }
            }
            if (body != null)
            {
                System.Console.WriteLine("Restful - body: " + body);
            }
            try
            {
                // Each call creates a client with the platform's native message handler and
                // disposes it when the call ends.
                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    HttpRequestMessage request;
                    if (isPost)
                    {
                        request = new HttpRequestMessage(HttpMethod.Post, URL);
                    }
                    else
                    {
                        request = new HttpRequestMessage(HttpMethod.Get, URL);
                    }
                    if (headers != null)
                    {
                        foreach (KeyValue header in headers)
                        {
                            // Headers.Add rejects content headers such as Content-Type on the
                            // request itself, and that exception lands in the catch below.
                            request.Headers.Add(header.Key, header.Value);
                        }
                    }
                    if (body != null)
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, REQUEST_HEADER_ACCEPT);
                    }

                    System.Console.WriteLine("Accessing URL: " + URL);

                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        // Any status other than these two falls through to the final empty return.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Created)
                        {
                            using (HttpContent content = response.Content)
                            {
                                string result = await content.ReadAsStringAsync();
                                if (result != null)
                                {
                                    System.Console.WriteLine("Got result with 200/201: " + result);
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Restful error: " + e.ToString());
                return "";
            }
            System.Console.WriteLine("Returning blank 1 ");
            return "";
        }
    }
}
