/*
 * Sends blocking HTTP requests over TLS 1.2 and returns the response body, read as UTF-8 text. It
 * can POST a JSON body, or GET with an optional Authorization header. Both methods build an
 * HttpWebRequest with a 20-second timeout, and both return an empty string when any step of the
 * exchange throws.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RemoteTool
{
    public class HttpsRequest
    {
        /// <summary>
        /// 以json格式提交网页请求
        /// </summary>
        /// <param name="strUrl">url</param>
        /// <param name="strJson">json字符串</param>
        /// <returns>返回与提交字符串对应的Json字符串</returns>
        public static string PostJson(string strUrl, string strJson)
        {
            string strRetJsonString = "";

            try
            {
                // SecurityProtocol is a process-wide setting, so this also fixes TLS 1.2 for every
                // connection the process opens afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //创建httpWebRequest请求
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                // Timeout is in milliseconds, so 20000 allows 20 seconds for GetRequestStream and
                // GetResponse.
                httpWebRequest.Timeout = 20000;
                httpWebRequest.Accept = "*/*";
                httpWebRequest.KeepAlive = true;

                // ContentLength must count bytes, not characters: one Chinese character in strJson
                // becomes three UTF-8 bytes.
                byte[] postBytes = Encoding.UTF8.GetBytes(strJson);
                httpWebRequest.ContentLength = postBytes.Length;

                // The body is written only after every header is set, because HttpWebRequest
                // rejects header changes once the request stream is open.
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                    requestStream.Close();
                }

                // GetResponse throws WebException for status codes such as 404 or 500, so those
                // end in the empty catch and return "" rather than the server's error body.
                using (StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    strRetJsonString = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception)
            {

            }

            // Holds "" unless the whole read succeeded, so a failed call and an empty reply look
            // the same to callers.
            return strRetJsonString;

        }

        /// <summary>
        /// 以GET方式获取网页Json数据
        /// </summary>
        /// <param name="strUrl">url</param>
        /// <param name="strAuthorization">Authorization请求头，可为空</param>
        /// <returns>返回网页响应的Json字符串</returns>
        public static string GetJson(string strUrl, string strAuthorization)
        {
            string strRetJsonString = "";

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //创建httpWebRequest请求
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(strUrl);
                httpWebRequest.Method = "GET";
                httpWebRequest.Timeout = 20000;
                httpWebRequest.Accept = "*/*";
                httpWebRequest.KeepAlive = true;

                // A null or empty value leaves the header out; any other value is sent exactly as
                // given, so a scheme prefix such as Bearer must already be part of it.
                if (!string.IsNullOrEmpty(strAuthorization))
                {
                    httpWebRequest.Headers.Add("Authorization", strAuthorization);
                }


                // GET sends no body, so the response is requested at once; timeouts and error
                // statuses fall into the empty catch, as in PostJson.
                using (StreamReader sr = new StreamReader(httpWebRequest.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    strRetJsonString = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception)
            {

            }

            return strRetJsonString;

        }

    }
}
