// Stands in for the HTTP client library with namespace HTTP (Request/Response): real requests over HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
    public class Response
    {
        public int status { get; private set; }
        public byte[] Bytes { get; private set; }

        internal Response(int status, byte[] bytes)
        {
            this.status = status;
            this.Bytes = bytes;
        }
    }

    public class Request
    {
        private static readonly HttpClient sClient = new HttpClient();

        private readonly string mMethod;
        private readonly string mUri;
        private volatile bool mIsDone;

        public Request(string method, string uri)
        {
            mMethod = method;
            mUri = uri;
        }

        public bool isDone
        {
            get { return mIsDone; }
        }

        public Exception exception { get; private set; }

        public Response response { get; private set; }

        /// <summary>Starts the request on a worker; isDone turns true when a response or an exception is in.</summary>
        public void Send()
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var message = new HttpRequestMessage(new HttpMethod(mMethod), mUri))
                    using (var answer = await sClient.SendAsync(message).ConfigureAwait(false))
                    {
                        byte[] bytes = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        response = new Response((int)answer.StatusCode, bytes);
                    }
                }
                catch (Exception e)
                {
                    exception = e;
                }
                mIsDone = true;
            });
        }
    }
}
