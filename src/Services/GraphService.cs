using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Xamarin.Forms;

using AlsaLix.Models;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using AlsaLix.Interfaces;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.IO;

namespace AlsaLix.Services
{
    /// <summary>
    /// This holds state between calls, including results, skiptoken and jResult, so one instance
    /// should not serve overlapping requests.
    /// </summary>
    public class GraphService
    {
        #region Atributes

        List<User> results = new List<User>();
        List<User> nextusers = new List<User>();
        Image image = new Image();
        HttpClient client = new HttpClient();
        JObject jResult;
        string skiptoken = string.Empty;

        #endregion

        #region Methods

        public async Task<List<User>> GetAllUsers(string graphResourceUri, AuthenticationResult authResult, string graphApiVersion)
        {

            // Resetting results here keeps a previous run from leaking into this one, and every
            // paging call below appends to this same list.
            results = new List<User>();
            //Asynchronous Get all the user in the application's directory
            try
            {
                //Prepare the HTTP request
                string usersUri = String.Format(CultureInfo.InvariantCulture, "{0}/{1}/users?api-version={2}", graphResourceUri, authResult.TenantId, graphApiVersion);
                var request = new HttpRequestMessage(HttpMethod.Get, usersUri);
                // Each request carries the bearer token from the ADAL result, so an expired token
                // comes back as an odata.error response instead of a thrown exception.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);

                //Send the HTTP Request
                HttpResponseMessage response = await client.SendAsync(request);

                //Decode and deserialize the HTTP Response
                string responseString = await response.Content.ReadAsStringAsync();

                //From graph the odata.error can also come until we don't this error pattern will work.
                jResult = JObject.Parse(responseString);
            }
            catch (Exception ex)
            {
                // A failed call still returns a list, holding one User whose Error is set, so
                // callers must check Error rather than rely on a count or a catch.
                results.Add(new User
                {
                    Error = ex.Message
                });

                return results;
            }

            //Check if Graph has returned an error response
            if (jResult["odata.error"] != null)
            {
                results.Add(new User
                {
                    Error = (string)jResult["odata.error"]["message"]["value"]
                });

                return results;
            }

            //In the case the graph doesn't returned an error message and any expected content
            if (jResult["value"] == null)
            {
                results.Add(new User
                {
                    Error = "Unknown Error."
                });

                return results;
            }

            //In the result we get from Graph is NextLink available we set it globally
            //Reason for doing is that once we execute view model again for next set of records
            //We don't get that variable in constructor, hence for knowing can there any records
            //Exist or not on Graph.
            if (jResult["odata.nextLink"] != null)
            {
                // The nextLink is split on '$' and the third piece is kept. For example,
                // "directoryObjects?$top=100&$skiptoken=X" splits into ["directoryObjects?",
                // "top=100&", "skiptoken=X"], giving "skiptoken=X". A link with fewer than two '$'
                // would throw here.
                string[] skiptokenarray = ((string)jResult["odata.nextLink"]).Split('$');
                skiptoken = skiptokenarray[2];
            }

            //Add the user to the results bag.
            foreach (var user in jResult["value"])
            {
                //Extract each itmers inside the json response, so we can manipulate it
                var item = (JObject)user;

                //Strip out to get the email address in the format we want, because format in graph //object changes.
                string mail = ((string)item["userPrincipalName"]).Split('#')[0].Replace('_', '@');

                //Creating user array 
                results.Add(new User
                {
                    FullName = (string)item["displayName"],
                    FirstName = (string)item["givenName"],
                    LastName = (string)item["surname"],
                    Email = mail,
                    City = (string)item["city"],
                    Phone = (string)item["telephoneNumber"] == null ? "Not Listed." : (string)item["telephoneNumber"],
                    JobTitle = (string)item["jobTitle"] == null ? "Role is undefined" : (string)item["jobTitle"],
                    Department = (string)item["department"],
                    Id = (string)item["objectId"],
                    Comments = String.Empty
                });

            }
            //Check if Odata NextLink is not null
            //If not null then request the next set of users

            if (!String.IsNullOrEmpty(skiptoken))
            {
                // The returned value is ignored because GetNextUsers appends each further page
                // into the shared results list.
                await GetNextUsers(graphResourceUri, authResult, skiptoken, graphApiVersion);
            }

            // Cleared so that a later call on this instance does not start from a stale token.
            skiptoken = string.Empty;

            return results;

        }

        /// <summary>
        /// On success, the image source is set and the bytes are also saved on the device under the
        /// objectId. On a non-success status, the returned Image has no source.
        /// </summary>
        public async Task<Image> GetImage(string graphResourceUri, AuthenticationResult authResult, string objectId, string graphApiVersion)
        {
            image = new Image();
            //Asynchronous Get the thumbnail photo of the user
            try
            {
                //Prepare the HTTP request
                string usersUri = String.Format(CultureInfo.InvariantCulture, "{0}/{1}/users/{2}/thumbnailPhoto?api-version={3}", graphResourceUri, authResult.TenantId, objectId, graphApiVersion);
                var request = new HttpRequestMessage(HttpMethod.Get, usersUri);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);

                //Send the HTTP Request
                HttpResponseMessage response = await client.SendAsync(request);

                //Check if Graph has returned a successful response
                if (response.IsSuccessStatusCode)
                {
                    //Obtain the byte array of the image from the response
                    byte[] content = await response.Content.ReadAsByteArrayAsync();
                    //After the bytes array is obtained we generate the image
                    // The factory makes a fresh stream over the same bytes each time, so the
                    // source can be read more than once.
                    image.Source = ImageSource.FromStream(() => new MemoryStream(content));
                    //Store at the phone the bytes array to be used in the future
                    DependencyService.Get<IFileUtility>().SaveFile(objectId, content);
                }
            }
            catch (Exception ex)
            {
                // The exception text goes into the shared results list rather than into the
                // returned Image, so the caller only sees an Image without a source.
                results.Add(new User
                {
                    Error = ex.Message
                });
            }

            //In the case the graph doesn't returned any content the image source remains empty
            //Return source bytes to be interpreted as image source in ListView in XAML.
            return image;
        }

        /// <summary>
        /// Requests the /me photo for the signed-in user but saves the bytes under the given
        /// objectId, so callers must pass that user's id.
        /// </summary>
        public async Task<Image> GetImageUserLoged(string graphResourceUri, AuthenticationResult authResult, string objectId, string graphApiVersion)
        {
            image = new Image();
            //Asynchronous Get the thumbnail photo of the signed-in user
            try
            {
                //Prepare the HTTP request
                string usersUri = String.Format(CultureInfo.InvariantCulture, "{0}/{1}/me/thumbnailPhoto?api-version={2}", graphResourceUri, authResult.TenantId, graphApiVersion);
                var request = new HttpRequestMessage(HttpMethod.Get, usersUri);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);

                //Send the HTTP Request
                HttpResponseMessage response = await client.SendAsync(request);

                //Check if Graph has returned a successful response
                if (response.IsSuccessStatusCode)
                {
                    //Obtain the byte array of the image from the response
                    byte[] content = await response.Content.ReadAsByteArrayAsync();
                    //After the bytes array is obtained we generate the image
                    image.Source = ImageSource.FromStream(() => new MemoryStream(content));
                    //Store at the phone the bytes array to be used in the future
                    DependencyService.Get<IFileUtility>().SaveFile(objectId, content);
                }
            }
            catch (Exception ex)
            {
                results.Add(new User
                {
                    Error = ex.Message
                });
            }

            //Return source bytes to be interpreted as image source in ListView in XAML.
            return image;
        }

        /// <summary>
        /// Fetches one page and then calls itself while a skiptoken remains, so every page is
        /// fetched within one outer call.
        /// </summary>
        public async Task<List<User>> GetNextUsers(string graphResourceUri, AuthenticationResult authResult, string skipToken, string graphApiVersion)
        {
            // Cleared first so that a page with no nextLink ends the recursion.
            skiptoken = String.Empty;

            //Asynchronous Get the next set of users in the application's directory
            try
            {
                //Creating Request Uri for calling the Rest Service.
                string usersUri = String.Format(CultureInfo.InvariantCulture, "{0}/{1}/users?${2}&api-version={3}", graphResourceUri, authResult.TenantId, skipToken, graphApiVersion);
                //Exceptions thrown here are caught in the catch block,
                //so the app does not crash if something goes wrong with Graph.
                var request = new HttpRequestMessage(HttpMethod.Get, usersUri);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authResult.AccessToken);

                //Send the HTTP Request
                HttpResponseMessage response = await client.SendAsync(request);

                //Decode and deserialize the HTTP Response
                string responseString = await response.Content.ReadAsStringAsync();

                //From graph the odata.error can also come until we don't this error pattern will work.
                jResult = JObject.Parse(responseString);
            }
            catch (Exception ex)
            {
                results.Add(new User
                {
                    Error = ex.Message
                });

                return results;
            }

            //Check if Graph has returned an error response
            if (jResult["odata.error"] != null)
            {
                results.Add(new User
                {
                    Error = (string)jResult["odata.error"]["message"]["value"]
                });

                return results;
            }

            //In the case the graph doesn't returned any expected content
            if (jResult["value"] == null)
            {
                results.Add(new User
                {
                    Error = "Unknown Error."
                });

                return results;
            }

            //In the result we get from Graph is NextLink available we set it globally
            //Reason for doing is that once we execute view model again for next set of records
            //We don't get that variable in constructor, hence for knowing can there any records
            //Exist or not on Graph.
            if (jResult["odata.nextLink"] != null)
            {
                string[] skiptokenarray = ((string)jResult["odata.nextLink"]).Split('$');
                // Same split rule as in GetAllUsers, which needs at least two '$' in the link.
                skiptoken = skiptokenarray[2];
            }

            //Add the user to the results bag.
            foreach (var user in jResult["value"])
            {
                //Extract each elements inside the json response
                var item = (JObject)user;

                //Strip out to get the email address in the format we want, because format in graph //object changes.
                string mail = ((string)item["userPrincipalName"]).Split('#')[0].Replace('_', '@');

                //Add the user to the user list
                results.Add(new User
                {
                    FullName = (string)item["displayName"],
                    FirstName = (string)item["givenName"],
                    LastName = (string)item["surname"],
                    Email = mail,
                    City = (string)item["city"],
                    Phone = (string)item["telephoneNumber"] == null ? "Not Listed." : (string)item["telephoneNumber"],
                    JobTitle = (string)item["jobTitle"] == null ? "Role is undefined" : (string)item["jobTitle"],
                    Department = (string)item["department"],
                    Id = (string)item["objectId"],
                    Comments = String.Empty
                });

            }
            //Check if Odata NextLink is not null
            //If not null then request the next set of users

            if (!String.IsNullOrEmpty(skiptoken))
            {
                // Recursion depth grows by one with each page of the directory.
                await GetNextUsers(graphResourceUri, authResult, skiptoken, graphApiVersion);
            }

            skiptoken = string.Empty;

            // All users gathered from the pages live in results, which is why GetAllUsers ignores
            // this return value.
            return nextusers;

        }

        #endregion
    }
}
