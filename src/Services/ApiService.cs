/*
 * Every call goes through Send, which builds the URL as urlBase + "api/" + path, puts the token in
 * a Bearer header and, when a model is given, sends it as UTF-8 JSON. SendModel wraps posts so
 * they always yield a Response, turning a null result or any exception into a failed one with a
 * message. TryGet turns any exception into null. The public methods only join controller, method
 * and ids into the path with slashes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

using AlsaLix.Classes;

namespace AlsaLix.Services
{
    /// <summary>
    /// Calls the goals API with the bearer token of the API resource. A failed call returns null
    /// (or an unsuccessful Response), except Get of a list, which returns an empty one.
    /// </summary>
    public class ApiService
    {
        #region Atributos

        /// <summary>
        /// Static, so one base is shared by all instances; it must end with a slash because Send
        /// appends "api/" directly, as Phone.Start does by adding "/" to the server's authority.
        /// </summary>
        public static string urlBase = "https://tenant.example/AlsaLixApi/";

        /// <summary>
        /// One client shared by all calls; the token goes on each request message rather than on
        /// the client's default headers, so calls with different tokens don't affect each other.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        #endregion

        #region Metodos

        async Task<T> Send<T>(HttpMethod method, string path, string accessToken, object model = null)
        {
            var request = new HttpRequestMessage(method, urlBase + "api/" + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (model != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
            }

            var response = await client.SendAsync(request);

            // A refused Response still carries the API's message.
            if (!response.IsSuccessStatusCode && typeof(T) != typeof(Response))
            {
                // For int this is 0, so GetGoalPerUsers gives 0 on a refused call as well as on an
                // exception.
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }

        async Task<Response> SendModel(string path, string accessToken, object model)
        {
            try
            {
                // Exceptions here include network and JSON errors; their message is what the
                // caller shows.
                return await Send<Response>(HttpMethod.Post, path, accessToken, model)
                    ?? new Response { IsSuccess = false, Message = "No se pudo registrar la información" };
            }
            catch (Exception ex)
            {
                return new Response { IsSuccess = false, Message = ex.Message };
            }
        }

        async Task<T> TryGet<T>(string path, string accessToken) where T : class
        {
            try
            {
                return await Send<T>(HttpMethod.Get, path, accessToken);
            }
            catch
            {
                return null;
            }
        }

        public async Task<List<T>> Get<T>(string controller, string accessToken)
        {
            // Never null: a failure becomes an empty list, so callers cannot tell a failed call
            // from no rows.
            return await TryGet<List<T>>(controller, accessToken) ?? new List<T>();
        }

        public Task<T> Get<T>(string controller, string accessToken, string id) where T : class
        {
            // Path is controller/id; gives null when the call fails or is refused.
            return TryGet<T>(controller + "/" + id, accessToken);
        }

        public Task<Response> Post<T>(string controller, string accessToken, T model)
        {
            return SendModel(controller, accessToken, model);
        }

        public async Task<int> GetGoalPerUsers(string controller, string method, string accessToken, string id)
        {
            try
            {
                return await Send<int>(HttpMethod.Get, controller + "/" + method + "/" + id, accessToken);
            }
            catch
            {
                return 0;
            }
        }

        public Task<List<T>> GetPhraseOfDay<T>(string controller, string method, string accessToken)
        {
            // Unlike the list Get, this and the next two list calls give null, not an empty list,
            // when the call fails.
            return TryGet<List<T>>(controller + "/" + method, accessToken);
        }

        public Task<List<T>> GetLastScores<T>(string controller, string method, string userId, string accessToken)
        {
            return TryGet<List<T>>(controller + "/" + method + "/" + userId, accessToken);
        }

        public Task<List<T>> GetTempScores<T>(string controller, string method, string accessToken)
        {
            return TryGet<List<T>>(controller + "/" + method, accessToken);
        }

        public Task<List<T>> GetMonthScorer<T>(string controller, string method, string accessToken, int month, int year, string kind)
        {
            // Month and year are written as plain integers, so month 3 puts "3" in its segment,
            // with no leading zero.
            return TryGet<List<T>>(string.Format("{0}/{1}/{2}/{3}/{4}", controller, method, month, year, kind), accessToken);
        }

        public Task<T> GetScorePerDay<T>(string controller, string method, string accessToken, string scorerId, string assistantId) where T : class
        {
            // UserItemViewModel passes the colleague as scorerId and the signed-in user as
            // assistantId; a failed call gives null, which it reads as no goal that day.
            return TryGet<T>(string.Format("{0}/{1}/{2}/{3}", controller, method, scorerId, assistantId), accessToken);
        }

        public Task<Response> PostScoreAdmin<T>(string controller, string method, string accessToken, T model)
        {
            // Same as Post but with a method segment after the controller.
            return SendModel(controller + "/" + method, accessToken, model);
        }

        #endregion
    }
}
