// Stand-in for the Live SDK (Microsoft.Live, Microsoft.Live.Controls): the client talks to SkyDrive's REST
// addresses through WebClient, completing on the UI thread after the call returns; the sign-in button is a plain
// stand-in for the sign-in service that connects when tapped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Live
{
    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected,
        NotConnected
    }

    public class LiveConnectSession
    {
        internal LiveConnectSession()
        {
            AccessToken = Guid.NewGuid().ToString("N");
        }

        public string AccessToken { get; private set; }
    }

    public class LiveConnectSessionChangedEventArgs : EventArgs
    {
        public LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus newStatus, LiveConnectSession session, Exception error)
        {
            Status = newStatus;
            Session = session;
            Error = error;
        }

        public LiveConnectSessionStatus Status { get; private set; }
        public LiveConnectSession Session { get; private set; }
        public Exception Error { get; private set; }
    }

    public class LiveOperationCompletedEventArgs : EventArgs
    {
        public LiveOperationCompletedEventArgs(IDictionary<string, object> result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public IDictionary<string, object> Result { get; private set; }
        public Exception Error { get; private set; }
    }

    public class LiveConnectClient
    {
        const string ApiRoot = "https://apis.live.net/v5.0/";
        readonly LiveConnectSession session;

        public LiveConnectClient(LiveConnectSession session)
        {
            this.session = session;
        }

        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;

        WebClient Client(Action<LiveOperationCompletedEventArgs> completed)
        {
            var client = new WebClient();
            client.Headers[HttpRequestHeader.Authorization] = "Bearer " + session.AccessToken;
            client.UploadDataCompleted += (s, e) => completed(Result(e.Error, () => e.Result));
            client.DownloadDataCompleted += (s, e) => completed(Result(e.Error, () => e.Result));
            return client;
        }

        static LiveOperationCompletedEventArgs Result(Exception error, Func<byte[]> body)
        {
            if (error != null)
                return new LiveOperationCompletedEventArgs(null, error);
            var json = JsonDocument.Parse(body()).RootElement;
            // Every top-level value comes back as its string text, numbers and nested objects
            // included, where the Live SDK gives numbers, lists and nested dictionaries.
            return new LiveOperationCompletedEventArgs(json.EnumerateObject().ToDictionary(p => p.Name, p => (object)p.Value.ToString()), null);
        }

        public void UploadAsync(string path, string filename, bool overwrite, Stream inputStream, object userState)
        {
            var body = new MemoryStream();
            inputStream.CopyTo(body);
            var uri = new Uri(ApiRoot + path + "/files/" + Uri.EscapeDataString(filename) + "?overwrite=" + overwrite.ToString().ToLowerInvariant());
            Client(e => { if (UploadCompleted != null) UploadCompleted(this, e); }).UploadDataAsync(uri, "PUT", body.ToArray());
        }

        public void GetAsync(string path)
        {
            Client(e => { if (GetCompleted != null) GetCompleted(this, e); }).DownloadDataAsync(new Uri(ApiRoot + path));
        }
    }
}

namespace Microsoft.Live.Controls
{
    public class SignInButton : Button
    {
        public SignInButton()
        {
            Content = "Sign in";
            Click += (sender, e) =>
            {
                // A tap connects with a new random token and shows no sign-in page, unlike the
                // real button, which can also report failure or cancellation.
                if (SessionChanged != null)
                    SessionChanged(this, new LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus.Connected, new LiveConnectSession(), null));
            };
        }

        public string ClientId { get; set; }
        public string Scopes { get; set; }

        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;
    }
}
