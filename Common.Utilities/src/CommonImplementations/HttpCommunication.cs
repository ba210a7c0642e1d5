/*
 * Sends HTTP POST and GET requests and downloads files, reporting results through booleans and out
 * strings instead of exceptions. The parameterless constructor builds its own logger and file
 * wrapper and leaves the web client and file info to be created on first use by GetWebClient and
 * GetFileInfo. The other constructor takes all four objects. Post and Get create a fresh
 * HttpWebRequest on each call, with a 60-second timeout and no keep-alive. DownloadFile goes
 * through the shared IWebClient.
 */
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Common.Utilities.CommonImplementations
{
    internal class HttpCommunication : IHttpCommunication
    {
        readonly GenericLogger _logger;
        readonly IFile _file;
        IFileInfo _fileInfo;
        string _fileInfoName;
        IWebClient _webClient;

        const int timeoutValue = 60000;
        const bool keepAlive = false;

        public HttpCommunication()
        {
            _logger = new GenericLogger();
            _file = new FileImp();
        }

        public HttpCommunication(GenericLogger logger, IFile file, IFileInfo fileInfo, IWebClient webClient)
        {
            _logger = logger;
            _file = file;
            _fileInfo = fileInfo;
            _webClient = webClient;
        }

        private IWebClient GetWebClient()
        {
            if (_webClient == null)
            {
                _webClient = new WebClientImp();
            }
            return _webClient;
        }
        private IFileInfo GetFileInfo(string fileName)
        {
            // A new FileInfoImp is made when none exists or the cached one was built for another
            // name. An instance passed to the constructor has no recorded name, so it is reused
            // for every file name.
            if (_fileInfo == null || (_fileInfoName != null && _fileInfoName != fileName))
            {
                _fileInfo = new FileInfoImp(fileName);
                _fileInfoName = fileName;
            }
            return _fileInfo;
        }

        public bool Post(string dataToSend, string endPointAddress, ContentType contentType, out string response)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(endPointAddress);
                request.KeepAlive = keepAlive;
                request.Timeout = timeoutValue;
                request.Method = "POST";

                // UTF-8 bytes, so ContentLength counts bytes rather than characters: "é" is one
                // character but two bytes.
                byte[] sendData = Encoding.UTF8.GetBytes(dataToSend);
                // The header is application/ plus the lowercased enum member name, so a member
                // named Json gives application/json. None sends no Content-Type header.
                request.ContentType = contentType != ContentType.None ? string.Format("application/{0}", contentType.ToString().ToLower()) : null;
                request.ContentLength = sendData.Length;

                var dataStream = request.GetRequestStream();
                dataStream.Write(sendData, 0, sendData.Length);
                dataStream.Close();

                // GetResponse throws WebException for non-success statuses and timeouts. The catch
                // reports those as false with a null response, the same as network failures.
                var original = request.GetResponse();
                dataStream = original.GetResponseStream();

                if (dataStream == null)
                {
                    response = null;
                    return false;
                }

                var characterSet = ((HttpWebResponse)original).CharacterSet;

                // Without a charset in the response header, the system default code page decodes
                // the body.
                var encoding = string.IsNullOrWhiteSpace(characterSet) ? Encoding.Default : Encoding.GetEncoding(characterSet);

                var reader = new StreamReader(dataStream, encoding);
                response = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                return true;
            }
            catch (Exception)
            {
                response = null;
                return false;
            }
        }

        public bool Get(string dataToSend, string endPointAddress, ContentType contentType, out string response)
        {
            try
            {
                // dataToSend is appended to the address as it is, with no separator and no
                // encoding, so it must already be a query string such as ?id=5.
                var request = (HttpWebRequest)WebRequest.Create(endPointAddress + dataToSend);
                request.KeepAlive = keepAlive;
                request.Timeout = timeoutValue;
                request.Method = "GET";


                var original = request.GetResponse();

                var dataStream = original.GetResponseStream();

                if (dataStream == null)
                {
                    response = null;
                    return false;
                }

                var characterSet = ((HttpWebResponse)original).CharacterSet;


                Encoding encoding = Encoding.Default;

                if (!string.IsNullOrWhiteSpace(characterSet))
                {
                    encoding = Encoding.GetEncoding(characterSet);
                }


                var reader = new StreamReader(dataStream, encoding);
                response = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                original.Close();
                original = null;
                dataStream = null;
                reader = null;
                return true;
            }
            catch (Exception)
            {
                response = null;
                return false;
            }
        }

        /// <summary>
        /// Strips a JSONP wrapper, so jsonpResponse({"a":1}); becomes {"a":1}. Every trailing
        /// semicolon is removed first, then every trailing parenthesis. Null gives an empty string.
        /// </summary>
        public string unwrapResponse(string response)
        {

            if (response == null)
            {
                return string.Empty;
            }
            return response.Replace("jsonpResponse(", "").TrimEnd(';').TrimEnd(')');

        }

        /// <summary>
        /// With shortcutDownload, an existing file of the same size as the remote one counts as
        /// downloaded. The using block disposes the client whenever the method returns.
        /// </summary>
        public bool DownloadFile(string url, string destination, bool shortcutDownload = true)
        {
            try
            {
                using (_webClient = GetWebClient())
                {
                    if (_file.Exists(destination))
                    {
                        if (shortcutDownload) //technically just mount Additional Files don't need this.
                        {
                            // Opening and closing the stream is what fills ResponseHeaders, and
                            // the body is not read. A missing Content-Length converts to 0, which
                            // matches only an empty local file.
                            _webClient.OpenRead(url).Close();
                            if (Convert.ToInt64(_webClient.ResponseHeaders["Content-Length"]) == GetFileInfo(destination).Length)
                            {
                                return true;
                            }
                        }

                        try
                        {
                            // A failed delete is only logged, and the download below is still
                            // attempted.
                            _file.Delete(destination);
                        }
                        catch (Exception de)
                        {
                            _logger.LogError(String.Concat("Could not delete file ", destination, ".\n", de.Message));
                        }
                    }

                    _webClient.DownloadFile(url, destination);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Network, URL and file errors all end here as false.
                _logger.LogError(String.Concat("DownloadFile failed\n", e.Message));
                return false;
            }
        }
    }
}
