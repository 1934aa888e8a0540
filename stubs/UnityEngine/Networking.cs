// Stand-in for Unity's web requests, part of the Unity engine stand-in: a real HTTP POST of the
// form's fields through System.Net.Http, which a coroutine waits for by yielding SendWebRequest().
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Task task;

        internal override bool done => task.IsCompleted;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        private static readonly HttpClient client = new HttpClient();
        private string url;
        private WWWForm form;

        public Result result { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest { url = uri, form = formData };
        }

        public AsyncOperation SendWebRequest()
        {
            return new AsyncOperation { task = Send() };
        }

        /// <summary>
        /// ConnectionError when no answer came, ProtocolError on an HTTP error status.
        /// </summary>
        private async Task Send()
        {
            try
            {
                using var response = await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
