/*
 * Uploads one isolated-storage file as a blob with an HTTP PUT, then reports the outcome through
 * callbacks the caller supplies. Upload builds the request, copies the file into it in chunks once
 * the request stream is ready, and then asks for the response, which ResponseCallback finishes.
 * The request and both callbacks are held in fields that these steps share, so an instance handles
 * one upload at a time, and a second Upload call replaces them. An exception in any stage goes to
 * the failure callback and ends the upload.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO.IsolatedStorage;
using System.IO;
using System.Globalization;

namespace Timelapse2.Infra
{
    public class AzureBlobUploader
    {
        private const string azureHost = "https://photo-storage.example";
        private const string azureContainer = "pictures";

        private const int bufferSize = 8192;

        private WebRequest request;

        private Action Success;
        private Action<Exception> Failure;

        string sharedAccessSignature;

        public AzureBlobUploader(string sas)
        {
            sharedAccessSignature = sas;
        }

        /// <summary>
        /// Joins host, container and blob name with slashes, then appends the shared access
        /// signature exactly as given, with no separator, so any query delimiter must already be
        /// part of that string.
        /// </summary>
        private Uri GetBlobUploadUri(string blobName)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(azureHost);
            sb.Append("/");
            sb.Append(azureContainer);
            sb.Append("/");
            sb.Append(blobName);

            sb.Append(sharedAccessSignature);

            Uri uploadUri = new Uri(sb.ToString(), UriKind.Absolute);
            return uploadUri;
        }

        /// <summary>
        /// The stream is read from its current position to its end, but Content-Length is taken
        /// from its full length, so the stream should be at its start. Success is called only from
        /// ResponseCallback. Exceptions thrown here or inside the request-stream callback go to
        /// failure instead.
        /// </summary>
        public void Upload(string blobName, string contentType, IsolatedStorageFileStream stream, Action success, Action<Exception> failure)
        {
            this.Success = success;
            this.Failure = failure;

            int bytesUploaded = 0;

            try
            {
                request = CreateRequest(blobName, stream.Length, contentType);

                request.BeginGetRequestStream(result =>
               {
                   try
                   {
                       using (Stream requestStream = request.EndGetRequestStream(result))
                       {
                           byte[] buffer = new byte[bufferSize];

                           int bytesRead = 0;
                           while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                           {
                               requestStream.Write(buffer, 0, bytesRead);
                               requestStream.Flush();

                               bytesUploaded += bytesRead;
                           }
                       }

                       // The response is requested only after the whole body has been written and
                       // the request stream disposed.
                       request.BeginGetResponse(ResponseCallback, null);
                   }
                   catch (Exception ex)
                   {
                       Failure(ex);
                   }

               }, null);
            }
            catch (Exception ex)
            {
                Failure(ex);
            }
        }

        void ResponseCallback(IAsyncResult result)
        {
            try
            {
                using (WebResponse response = request.EndGetResponse(result))
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    string responseString = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Failure(ex);
                return;
            }

            Success();
        }

        public delegate void ProgressCallback(double percent);

        /// <summary>
        /// The body length is declared here from the stream length, before any bytes are written,
        /// and Upload then writes the body.
        /// </summary>
        private WebRequest CreateRequest(string blobName, long contentLength, string contentType)
        {
            WebRequest request = WebRequest.Create(GetBlobUploadUri(blobName));

            request.Method = "PUT";
            request.ContentType = contentType;

            request.Headers[HttpRequestHeader.ContentLength] = contentLength.ToString(CultureInfo.InvariantCulture);

            return request;
        }
    }
}
