/*
 * Wraps HttpWebRequest in a fluent builder: callers add key/value data and headers, choose form or
 * JSON content, then send a GET or POST and read the stored status and body. Data and headers
 * collect in lists on the instance, and every later Exec call reuses them because nothing clears
 * them. Both Exec paths build the request in CreateRequest, which sets the method, timeouts,
 * certificate check and headers. They then send it through Execute, which resets the result,
 * writes any body and passes whichever response arrives to ReadResponse.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace WebUrl45
{
    /// <summary>
    /// HTTP 請求工具 (HttpWebRequest)。先以 WithData / WithHeader 準備參數, 再以 ExecGet / ExecPost 送出,
    /// 結果放在 ResponseCode / ResponseContent。
    /// 伺服器回錯誤狀態 (4xx/5xx) 時不丟例外, 照樣記下狀態碼與內容;
    /// 完全沒有回應 (連線失敗、逾時) 時 ResponseCode 為 0, ResponseContent 為錯誤訊息。
    /// </summary>
    public class HttpAgent
    {
        /// <summary>
        /// POST 內容的格式
        /// </summary>
        public enum EHttpContentType
        {
            FormUrlencoded,
            Json,
        }

        /// <summary>
        /// Used only by the parameterless ExecGet; ExecPost always takes its own URL.
        /// </summary>
        private readonly string _url;
        /// <summary>
        /// Multiplied by 1000 for both request timeouts, so 100 becomes 100000 ms.
        /// </summary>
        private readonly int _timeoutSeconds;
        /// <summary>
        /// Read only by ExecPost; GET always sends the data as a query string.
        /// </summary>
        private EHttpContentType _contentType;
        /// <summary>
        /// A list rather than a dictionary, so repeated keys are kept, in order, in form and query
        /// strings.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _data = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Applied in order through the header indexer, so a later duplicate header replaces an
        /// earlier value.
        /// </summary>
        private readonly List<KeyValuePair<HttpRequestHeader, string>> _headers = new List<KeyValuePair<HttpRequestHeader, string>>();

        /// <summary>
        /// POST 內容與回應內容所用的字元編碼
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        /// <summary>
        /// true 時不檢查伺服器憑證
        /// </summary>
        public bool IgnoreSSLErrors { get; set; }

        /// <summary>
        /// HTTP 狀態碼; 沒有回應時為 0
        /// </summary>
        public int ResponseCode { get; private set; }

        /// <summary>
        /// Empty until a request completes; after a transport failure it holds the exception
        /// message instead of a body.
        /// </summary>
        public string ResponseContent { get; private set; } = string.Empty;

        /// <summary>
        /// 狀態碼為 2xx
        /// </summary>
        public bool IsResponseSuccess => ResponseCode >= 200 && ResponseCode < 300;

        /// <summary>
        /// Empty URL and a 100-second timeout; a URL must then be passed to ExecGet or ExecPost.
        /// </summary>
        public HttpAgent()
            : this(string.Empty, 100)
        {
        }

        /// <param name="url">ExecGet() 不帶網址時所用的網址</param>
        /// <param name="timeoutSeconds">逾時秒數 (100 秒即 HttpWebRequest 的預設值)</param>
        public HttpAgent(string url, int timeoutSeconds)
            : this(url, timeoutSeconds, EHttpContentType.FormUrlencoded)
        {
        }

        public HttpAgent(string url, int timeoutSeconds, EHttpContentType contentType)
        {
            _url = url;
            _timeoutSeconds = timeoutSeconds;
            _contentType = contentType;
        }

        public HttpAgent AsFormUrlEncoded()
        {
            _contentType = EHttpContentType.FormUrlencoded;
            return this;
        }

        public HttpAgent AsJson()
        {
            _contentType = EHttpContentType.Json;
            return this;
        }

        public HttpAgent WithHeader(HttpRequestHeader header, string value)
        {
            _headers.Add(new KeyValuePair<HttpRequestHeader, string>(header, value));
            return this;
        }

        /// <summary>
        /// GET 時放在網址的查詢字串, POST 時放在內容 (表單欄位或 JSON 物件的屬性)
        /// </summary>
        public HttpAgent WithData(string key, string value)
        {
            _data.Add(new KeyValuePair<string, string>(key, value));
            return this;
        }

        /// <summary>
        /// 以建構時的網址送出 GET
        /// </summary>
        public void ExecGet()
        {
            ExecGet(_url);
        }

        public void ExecGet(string url)
        {
            string query = BuildFormString();
            if (query.Length > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + query;
            }

            // A null body means no request stream is opened.
            Execute(CreateRequest(url, "GET"), null);
        }

        public void ExecPost(string url)
        {
            HttpWebRequest request = CreateRequest(url, "POST");
            string content;
            if (_contentType == EHttpContentType.Json)
            {
                // The dictionary indexer keeps only the last value of a repeated key in the JSON,
                // unlike the form string, which keeps every pair.
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (var item in _data)
                {
                    fields[item.Key] = item.Value;
                }
                // Serialized as a flat object of string properties, e.g. {"k":"v"}.
                content = JsonConvert.SerializeObject(fields);
                // With the default UTF8 encoding this becomes application/json; charset=utf-8.
                request.ContentType = "application/json; charset=" + Encoding.WebName;
            }
            else
            {
                content = BuildFormString();
                // No charset is given here, although the body bytes below still come from the
                // Encoding property.
                request.ContentType = "application/x-www-form-urlencoded";
            }

            // Encoding turns the body text into bytes; the form string is already ASCII after
            // percent-encoding.
            Execute(request, Encoding.GetBytes(content));
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = _timeoutSeconds * 1000;
            request.ReadWriteTimeout = _timeoutSeconds * 1000;
            if (IgnoreSSLErrors)
            {
                // Accepts every certificate, but only for this request, because the callback is
                // set on the request object.
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            foreach (var header in _headers)
            {
                request.Headers[header.Key] = header.Value;
            }
            return request;
        }

        private void Execute(HttpWebRequest request, byte[] body)
        {
            // Reset first so a failed call never leaves the previous request's result behind.
            ResponseCode = 0;
            ResponseContent = string.Empty;
            try
            {
                if (body != null)
                {
                    // ContentLength has to be set before GetRequestStream opens the stream.
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    ReadResponse(response);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // HttpWebRequest throws WebException for 4xx and 5xx replies; the attached
                // response is read the same way as a success, so its code and body are kept.
                using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                {
                    ReadResponse(response);
                }
            }
            catch (WebException ex)
            {
                // No HTTP response exists here, so ResponseCode stays 0 from the reset above.
                ResponseContent = ex.Message;
            }
        }

        private void ReadResponse(HttpWebResponse response)
        {
            ResponseCode = (int)response.StatusCode;
            // Decodes with the Encoding property, not with any charset the server declares.
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding))
            {
                ResponseContent = reader.ReadToEnd();
            }
        }

        /// <summary>
        /// key1=value1&amp;key2=value2, 以 UTF8 做百分比編碼
        /// </summary>
        private string BuildFormString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in _data)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                // Keys and values are escaped separately; a null becomes an empty string, so
                // WithData("a", null) yields a=.
                sb.Append(UrlEncode(item.Key)).Append('=').Append(UrlEncode(item.Value));
            }
            return sb.ToString();
        }

        private static string UrlEncode(string text)
        {
            // EscapeDataString percent-encodes the UTF8 bytes, e.g. a space becomes %20, whatever
            // the Encoding property is set to.
            return System.Uri.EscapeDataString(text ?? string.Empty);
        }
    }
}
