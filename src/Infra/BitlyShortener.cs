/*
 * Asks the Bitly v3 shorten endpoint for a short j.mp link in plain-text format, then passes the
 * response body or the error to one of two callbacks when the download completes.
 */
using System;
using System.Net;

namespace Timelapse2.Infra
{
	public class BitlyShortener
	{
		const string bitlyApiKey = "YOUR_BITLY_API_KEY";
		const string bitlyApiLogin = "YOUR_BITLY_LOGIN";        

		public void ShortenLink(string link, Action<string> success, Action<Exception> failure)
		{
			WebClient client = new WebClient();
			client.DownloadStringCompleted += (o, eventArgs) =>
			{
				if (eventArgs.Error != null)
				{
					failure(eventArgs.Error);
					return;
				}

				success(eventArgs.Result);
			};

			// The long link is escaped so that its own query characters can't break the request
			// URL.
			var requestUri = string.Format("https://api-ssl.bitly.com/v3/shorten?&format=txt&login={0}&apiKey={1}&domain=j.mp&longUrl={2}", bitlyApiLogin, bitlyApiKey, Uri.EscapeDataString(link));
			client.DownloadStringAsync(new Uri(requestUri));
		}
	}
}
