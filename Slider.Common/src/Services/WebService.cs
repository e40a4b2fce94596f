/*
 * Sends a POST with the given headers and body using default credentials, and returns the response
 * body as text. The request stream is closed before GetResponse, which sends the body, and HTTP
 * errors surface as WebException.
 */
using System.IO;
using System.Net;

namespace Slider.Common.Services
{
	public class WebService : Singletone<WebService>
	{
		public string Post(string url, WebHeaderCollection headers, string body, string contentType = "application/json")
		{
			var webRequest = WebRequest.Create(url);
			webRequest.UseDefaultCredentials = true;
			webRequest.Headers = headers;
			webRequest.Method = "POST";
			webRequest.ContentType = contentType;
			using (var stream = new StreamWriter(webRequest.GetRequestStream()))
			{
				stream.Write(body);
			}
			var httpWebResponse = webRequest.GetResponse();

			using (var srData = new StreamReader(httpWebResponse.GetResponseStream()))
			{
				return srData.ReadToEnd();
			}
		}
	}
}
