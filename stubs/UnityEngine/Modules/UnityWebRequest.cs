// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers: a real HTTP request through HttpClient,
// completed on the frame loop once the response is in. A plain stand-in, not Unity's code.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";

        public enum Result
        {
            Success = 1,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient Client = new HttpClient();
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly string url;
        private readonly string method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation(this);
            Task<HttpResponseMessage> send = Send();
            void Poll()
            {
                if (!send.IsCompleted)
                {
                    return;
                }
                PlayerLoop.Tick -= Poll;
                Finish(send);
                operation.Complete();
            }
            PlayerLoop.Tick += Poll;
            return operation;
        }

        private async Task<HttpResponseMessage> Send()
        {
            using HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url.Contains("://") ? url : "http://" + url);
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            foreach (KeyValuePair<string, string> header in headers)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            HttpResponseMessage response = await Client.SendAsync(request, cancel.Token).ConfigureAwait(false);
            await response.Content.LoadIntoBufferAsync().ConfigureAwait(false);
            return response;
        }

        private void Finish(Task<HttpResponseMessage> send)
        {
            isDone = true;
            if (!send.IsCompletedSuccessfully)
            {
                result = Result.ConnectionError;
                error = send.IsCanceled ? "Request aborted" : send.Exception.GetBaseException().Message;
                return;
            }
            using HttpResponseMessage response = send.Result;
            responseCode = (long)response.StatusCode;
            downloadHandler?.ReceiveData(response.Content.ReadAsByteArrayAsync().Result);
            result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
            error = responseCode >= 400 ? $"HTTP/{response.Version} {responseCode} {response.ReasonPhrase}" : null;
        }

        public void Dispose() => cancel.Cancel();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            this.webRequest = webRequest;
        }

        public UnityWebRequest webRequest { get; }
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);

        internal void ReceiveData(byte[] received) => data = received;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
