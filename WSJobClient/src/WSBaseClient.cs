/*
 * Base for the service clients: holds the host URL and makes blocking JSON GET and POST calls,
 * building and disposing a new HttpClient for each request. A non-success status yields default(T)
 * rather than an exception, while transport errors surface as exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WSJobClient
{
    public class WSBaseClient
    {
        private string _hostUrl;

        public WSBaseClient()
        {
            SetHostUrl("http://localhost:38360/");
        }

        protected void SetHostUrl(string hostUrl)
        {
            _hostUrl = hostUrl.TrimEnd(" \\/".ToCharArray()) + @"/";
        }

        protected HttpClient GetClient()
        {
            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(_hostUrl);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }

        protected T POST<U, T>(string apiURL, U request)
        {
            using (HttpClient client = GetClient())
            {
                // .Result blocks until the response arrives, and failures come wrapped in an
                // AggregateException, which the callers' catch blocks handle.
                using (HttpResponseMessage response = client.PostAsJsonAsync(apiURL, request).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsAsync<T>().Result;
                    }
                    else
                    {
                        return default(T);
                    }
                }
            }
        }

        protected T GET<T>(string apiURL)
        {
            using (HttpClient client = GetClient())
            {
                using (HttpResponseMessage response = client.GetAsync(apiURL).Result)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsAsync<T>().Result;
                    }
                    else
                    {
                        return default(T);
                    }
                }
            }
        }
    }
}
